/*
 * Entry point of the application: an optional first argument can switch the server addresses, and
 * then the main form runs on the UI thread.
 */
using System;
using System.Windows.Forms;

namespace TB_Client
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                // Only the exact first argument "http" switches both addresses; any other argument
                // is ignored.
                if (args[0] == "http")
                {
                    Nastaveni.url = "http://portal.example/prod";
                    Nastaveni.url_php = "http://sx3.portal.example/prod";
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(true));
        }
    }
}
