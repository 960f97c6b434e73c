/*
 * Finds the TruckersMP server the player last connected to by reading the newest chat log under
 * the Documents folder for the game chosen in Nastaveni.hra. Returns the server name, or "err"
 * when no log exists, when no "established" text follows the last connection attempt, or when
 * anything throws.
 */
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

                // Files are taken newest first by write time. A name shorter than four characters
                // makes Substring throw, and the catch turns that into "err".
                foreach (FileInfo file in dinfo.GetFiles().OrderByDescending(p => p.LastWriteTime).ToArray())
                {
                    if (file.Name.Substring(0, 4) == "chat")
                    {
                        fileLog = file.FullName;
                        break;
                    }
                }
                
                    if (File.Exists(fileLog))
                {

                    string server = "";
                    string allText = "";

                    // FileShare.ReadWrite lets the log be read while another process still has it
                    // open for writing. Lines are joined without separators, so the indexes below
                    // count across line ends.
                    using (var fs = new FileStream(fileLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs, Encoding.UTF8))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            allText += line;
                        }
                    }
                     
                    // The start is 14 characters after the last "Connecting"; with no "Connecting"
                    // at all, LastIndexOf gives -1 and the start is 13. If " server..." is not
                    // found after the start, the length is negative, Substring throws, and the
                    // method returns "err".
                    int startIndex = allText.LastIndexOf("Connecting") + 14;
                    if (allText.Substring(startIndex).Contains("established"))
                    {
                        int subStringLength = allText.IndexOf(" server...", startIndex) - startIndex;
                        server = allText.Substring(startIndex, subStringLength);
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
