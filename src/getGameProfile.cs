/*
 * Finds the game profile in use by reading the game log chosen by Nastaveni.hra and scanning it
 * from the newest line backwards. Each scan looks for the latest load marker, then for the older
 * save-path and profile-name lines, and fills the shared gp object. It then asks getPathToSave,
 * which reads the registry, for the matching cloud or local save folder. check runs one such scan
 * and returns gp. threadStart repeats the scan about once a second on a worker thread, logs
 * changes and publishes them to Nastaveni.gp. It resets Nastaveni.gp when the game has exited.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;

namespace TB_Client
{
    class getGameProfile
    {
        /// <summary>
        /// Shared by check and the worker and reused on every pass, so values set by one scan stay
        /// until a later scan overwrites them. profileHex starts null, not empty.
        /// </summary>
        GameProfile gp = new GameProfile();
        public Thread threadGameLog;
        /// <summary>
        /// Set when a worker starts and checked on each loop. Setting it to false ends the loop
        /// after the current pass and its sleep.
        /// </summary>
        public bool alive;

        private string getPathToSave(int game, bool steam)
        {
            int steamId = 0;
            string localdir = "";
            string steamdir = "";
            // Creates the key if absent; the handle it returns is closed at once.
            Registry.CurrentUser.CreateSubKey("SOFTWARE\\TalroDex").Close();
            // Null when the key is absent. The reads below then throw and land in their catch
            // blocks, leaving steamdir empty and steamId zero.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Valve\\Steam");

            try
            {
                if (key.GetValue("SteamPath").ToString() != null)
                {
                    steamdir = (string)key.GetValue("SteamPath");
                    // Turns forward slashes into backslashes so the path matches the backslash
                    // parts appended below.
                    steamdir = steamdir.Replace(@"/", @"\");
                }
            }
            catch
            {
                Log.update("! Error with steam path");
            }
            try
            {
                using (RegistryKey activeProcess = key.OpenSubKey("ActiveProcess"))
                    steamId = Convert.ToInt32(activeProcess.GetValue("ActiveUser").ToString());
            }
            catch
            {
                Log.update("! Error with loading steam ID");
            }
            key?.Close();
            // Zero means no active user was read, so the last saved id is used instead. A fresh id
            // is saved so that later runs can fall back to it.
            if (steamId == 0)
            {
                steamId = Properties.Settings.Default.cl_last_steam;
            }
            else
            {
                Properties.Settings.Default.cl_last_steam = steamId;
                Properties.Settings.Default.Save();
            }
            // Any game value other than Ets2 takes the second branch.
            if (game == (int)_Game.Ets2)
            {
                // Numbers 227300 and 270880 pick the Steam cloud folder of each game.
                localdir = Nastaveni.homedirEts + "\\Euro Truck Simulator 2\\profiles\\" + gp.profileHex + "\\save\\";
                steamdir = steamdir + "\\userdata\\" + steamId.ToString() + "\\227300\\remote\\profiles\\" + gp.profileHex + "\\save\\";
            }
            else
            {
                localdir = Nastaveni.homedirAts + "\\American Truck Simulator\\profiles\\" + gp.profileHex + "\\save\\";
                steamdir = steamdir + "\\userdata\\" + steamId.ToString() + "\\270880\\remote\\profiles\\" + gp.profileHex + "\\save\\";
            }

            if (steam)
                return steamdir;
            else
                return localdir;
        }
        public GameProfile check()
        {
            string file = "";
            // With any other hra value, file stays empty and opening it throws, so the catch logs
            // the error and gp is returned unchanged.
            if (Nastaveni.hra == "ets")
            {
                file = Nastaveni.homedirEts + "\\Euro Truck Simulator 2\\game.log.txt";
            }
            if (Nastaveni.hra == "ats")
            {
                file = Nastaveni.homedirAts + "\\American Truck Simulator\\game.log.txt";
            }

            try
            {
                string allData = "";
                // FileShare.ReadWrite lets this read succeed while the running game still holds
                // the log open for writing.
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(stream))
                {
                    allData = reader.ReadToEnd();
                }
                // CRLF endings leave empty entries between lines; they match no marker and do no
                // harm.
                string[] allLines = allData.Split(new[] { '\r', '\n' });
                // Drops the full text so that only the line array stays referenced during the
                // scan.
                allData = null;

                var isItTime = false;
                // Newest lines are read first, so the first markers met belong to the latest
                // session. An exit line met before the sector marker ends the scan without finding
                // a profile.
                for (var i = allLines.Length - 1; i >= 0; i--)
                {
                    if (allLines[i].Contains("exceeded its limit size, truncated"))
                    {
                        Log.update(" ! Game log reached its size limit (which can cause issues), consider adding the -unlimitedlog launch parameter");
                    }

                    if (allLines[i].Contains("Sector force started"))
                    {
                    }
                    else if (allLines[i].Contains("Sector force finished."))
                    {
                        Thread.Sleep(10000);
                        // From here on, older lines are searched for the save and profile markers.
                        isItTime = true;
                    }
                    else if (allLines[i].Contains(": exit"))
                    {
                        isItTime = false;
                        break;
                    }

                    if (isItTime)
                    {
                        if (allLines[i].Contains("Loading save"))
                        {
                            // The path is the first single-quoted part. Splitting it on '/' puts
                            // the profile folder at index 3: '/home/profiles/P1/save/x' gives "",
                            // home, profiles, P1.
                            var words = allLines[i].Split('\'');
                            gp.profilePath = words[1];
                            words = words[1].Split('/');
                            gp.profileHex = words[3];
                        }
                        // Going backwards, this line comes before the Loading save line in the
                        // file, so profileHex is already set when it is reached.
                        if (allLines[i].Contains("New profile selected"))
                        {
                            if (gp.profileHex.Length > 0)
                            {
                                var game = (int)_Game.Ets2;
                                if (Nastaveni.hra == "ats")
                                {
                                    game = (int)_Game.Ats;
                                }
                                // A quoted path that starts with /steam selects the cloud save
                                // folder; anything else selects the local one.
                                if (gp.profilePath.Substring(0, 6) == "/steam")
                                {
                                    gp.savePath = getPathToSave(game, true);
                                }
                                else
                                {
                                    gp.savePath = getPathToSave(game, false);
                                }

                                var words = allLines[i].Split('\'');
                                // The profile name is the first single-quoted part of this line,
                                // and finding it ends the scan.
                                gp.profile = words[1];
                                break;
                            }
                        }
                    }
                }

                allLines = null;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file or a line without the expected quotes, is
                // logged, and gp is returned as far as it was filled.
                Console.WriteLine(" ! Error with load: " + ex.Message);
                Log.update(" ! Error with load: " + file);
            }
            return gp;
        }
        public void threadStart()
        {
            // Returns at once while a worker is running, so repeated calls start only one thread.
            if (alive) return;
            Console.WriteLine("Start checking profile");
            alive = true;
            // Each pass rereads the whole log, scans it again from the end, and then sleeps one
            // second.
            threadGameLog = new Thread(() =>
            {
                while (alive)
                {
                    string file = "";
                    if (Nastaveni.hra == "ets")
                    {
                        file = Nastaveni.homedirEts + "\\Euro Truck Simulator 2\\game.log.txt";
                    }
                    if (Nastaveni.hra == "ats")
                    {
                        file = Nastaveni.homedirAts + "\\American Truck Simulator\\game.log.txt";
                    }

                    try
                    {
                        string allData = "";
                        using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // Dividing bytes by 1048576 gives megabytes. At 60 or more a warning
                            // is logged once, because isInLogHuge stays set afterwards.
                            var mb = stream.Length / 1048576.0;
                            if (!Nastaveni.isInLogHuge && mb >= 60)
                            {
                                Log.update(String.Format(" ! Game log size is too large (which can cause issues), consider restarting the game ({0:F0} MB)", mb));
                                Nastaveni.isInLogHuge = true;
                            }
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                allData = reader.ReadToEnd();
                            }
                        }
                        string[] allLines = allData.Split(new[] { '\r', '\n' });
                        allData = null;

                        var isItTime = false;
                        for (var i = allLines.Length - 1; i >= 0; i--)
                        {
                            // Each flag makes its warning appear once, and none appears while hra
                            // is "nic".
                            if (allLines[i].Contains("exceeded its limit size, truncated") && !Nastaveni.isInLogLimited && Nastaveni.hra != "nic")
                            {
                                Log.update(" ! Game log reached its size limit (which can cause issues), consider adding the -unlimitedlog launch parameter");
                                Nastaveni.isInLogLimited = true;
                            }

                            // The newest garage-update line marks the latest load. Only lines
                            // older than it are then searched for the save and profile markers.
                            if (allLines[i].Contains("Garage update finished."))
                            {
                                isItTime = true;
                            }

                            if (isItTime)
                            {
                                if (allLines[i].Contains("Loading save"))
                                {
                                    var words = allLines[i].Split('\'');
                                    gp.profilePath = words[1];
                                    words = words[1].Split('/');
                                    gp.profileHex = words[3];
                                }
                                if (allLines[i].Contains("New profile selected"))
                                {
                                    if (gp.profileHex.Length > 0)
                                    {
                                        var game = (int)_Game.Ets2;
                                        if (Nastaveni.hra == "ats")
                                        {
                                            game = (int)_Game.Ats;
                                        }
                                        if (gp.profilePath.Substring(0, 6) == "/steam")
                                        {
                                            gp.savePath = getPathToSave(game, true);
                                        }
                                        else
                                        {
                                            gp.savePath = getPathToSave(game, false);
                                        }

                                        var words = allLines[i].Split('\'');
                                        gp.profile = words[1];
                                        // Only a change of profile name is logged and published;
                                        // an unchanged name leaves Nastaveni.gp as it is.
                                        if (Nastaveni.gp.profile != gp.profile)
                                        {
                                            Thread.Sleep(2000);
                                            Log.update("New profile selected (" + gp.profile + ")");
                                            Log.update(" - " + gp.savePath);
                                            // Publishes a copy, so a later pass that reads
                                            // another profile into gp still sees the change.
                                            Nastaveni.gp = new GameProfile { profile = gp.profile, profileHex = gp.profileHex, profilePath = gp.profilePath, savePath = gp.savePath };
                                        }
                                        // Ends the scan whether or not the name changed, so older
                                        // sessions are never read.
                                        break;
                                    }
                                }
                            }
                            else if (allLines[i].Contains(": exit"))
                            {
                                // Reached only before any garage-update line has been seen, so
                                // this exit is newer than the last load. A non-empty name is
                                // logged as left, and Nastaveni.gp is reset to an empty profile.
                                if (Nastaveni.gp.profile != "")
                                {
                                    Log.update("Leave profile (" + Nastaveni.gp.profile + ")");
                                }
                                Nastaveni.gp = new GameProfile();
                                break;
                            }
                        }
                        allLines = null;
                    }
                    catch (Exception ex)
                    {
                        Log.update(" ! Error with profile detection ");
                        Log.update(" ! " + ex.Message);
                    }
                    // Sets the polling interval; a failed pass also waits here before the next
                    // try.
                    Thread.Sleep(1000);
                }
                Console.WriteLine("Stop checking profile");
            });
            threadGameLog.Start();
        }
        private string[] readAllLines(string i_FileNameAndPath)
        {
            string[] lines = null;
            int filelines = 0;
            using (FileStream stream = File.Open(i_FileNameAndPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            while (reader.Peek() > -1)
            {
                string line = reader.ReadLine();
                filelines++;
            }
            return lines;
        }
    }
}
