using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TB_Client
{
    class truckersMPserver
    {
        string fileLog = "";
        string line;
        string game;
        List<string> list = new List<string>();
        public string checkServer()
        {
            if (Nastaveni.hra=="ets")
            {
                game = "ETS2";
            }
            else if (Nastaveni.hra == "ats")
            {
                game = "ATS";
            }
            try
            {
                DirectoryInfo dinfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + game + "MP\\logs");

                foreach (FileInfo Files in dinfo.GetFiles().OrderByDescending(p => p.LastWriteTime).ToArray())
                {
                    if (Files.Name.Substring(0, 4) == "chat")
                    {
                        fileLog = Files.FullName;
                        break;
                    }
                }
                
                    if (File.Exists(fileLog))
                {

                    string server = "";
                    string ALL = "";

                    using (var fs = new FileStream(fileLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs, Encoding.UTF8))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            ALL += line;
                        }
                    }
                     
                    int StartIndex = ALL.LastIndexOf("Connecting") + 14;
                    if (ALL.Substring(StartIndex).Contains("established"))
                    {
                        int subStringLength = ALL.IndexOf(" server...", StartIndex) - StartIndex;
                        server = ALL.Substring(StartIndex, subStringLength);
                        Log.update("TMP server: " + server);
                    }
                    else
                    {
                        server = "err";
                    }
                    return server;
                }
                
                else
                {
                    return "err";
                }
            }
            catch
            {
                return "err";
            }
        }
    }
}
