using System;
using System.IO;

namespace TB_Client
{
    /// <summary>
    /// The client's log: each line, with its time, goes to log.txt in the client's folder and to
    /// standard output. Called from several threads; it never throws.
    /// </summary>
    class Log
    {
        private static readonly object locker = new object();

        public static void update(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text;
            lock (locker)
            {
                try
                {
                    Console.WriteLine(line);
                    File.AppendAllText(Nastaveni.documents + "log.txt", line + Environment.NewLine);
                }
                catch
                {
                }
            }
        }
    }
}
