/*
 * Reads the current game's game.log.txt, with the path chosen from Nastaveni.hra and the matching
 * home directory, and scans its lines from the newest back. checkSessionGame reports whether the
 * latest multiplayer marker, reached before any profile change, says a session is running.
 * checkFaul looks for console changes to warp, t_locked_fps and the two averaging-window settings
 * and returns a CheckProcess for a flagged one, or null. Both methods open the log with shared
 * read-write access and swallow read or parse errors, which leaves false or null.
 */
using System;
using System.IO;

namespace TB_Client.classes
{
    class readGameConfig
    {
        /// <summary>
        /// Returns true only if, walking backwards, "[MP] Session running." comes before both "[MP]
        /// Session closed." and "New profile selected". An unknown game value, a missing file or
        /// any read error gives false.
        /// </summary>
        public bool checkSessionGame()
        {
            bool st = false;

            String path = "";

            if (Nastaveni.hra == "ats")
            {
                path = Nastaveni.homedirAts + "\\American Truck Simulator\\game.log.txt";
            }
            else if (Nastaveni.hra == "ets")
            {
                path = Nastaveni.homedirEts + "\\Euro Truck Simulator 2\\game.log.txt";
            }
            else
                return st;

            string allFile = "";
            try
            {
                // FileShare.ReadWrite lets the log be opened while another process still holds it
                // open for writing.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                    allFile = sr.ReadToEnd();

                // Splitting on both characters leaves empty entries between \r and \n. They match
                // no marker, so the loop passes over them.
                String[] content = allFile.Split(new[] { '\r', '\n' });

                // Scanning from the end lets the most recent marker decide. An older running line
                // is never reached once a later close line stops the loop.
                for (int i = content.Length - 1; i >= 0; i--)
                {
                    if (content[i].Contains("New profile selected")) // When the profile with which the log was written is changed, we end the loop
                        break;

                    if (content[i].Contains("[MP] Session running.")) // This message means that the game is running on the multiplayer server
                    {
                        st = true;
                        break;
                    }

                    if (content[i].Contains("[MP] Session closed.")) // This message means that we have left the server
                        break;

                }

            }
            catch { }
            return st;
            
            

        }

        /// <summary>
        /// Returns null when the game value is unknown, the profile is empty, reading fails, or no
        /// setting is flagged.
        /// </summary>
        public CheckProcess checkFaul()
        {
            CheckProcess cp = null;

            String path = "";

            if (Nastaveni.hra == "ats")
            {
                path = Nastaveni.homedirAts + "\\American Truck Simulator\\game.log.txt";
            }
            else if (Nastaveni.hra == "ets")
            {
                path = Nastaveni.homedirEts + "\\Euro Truck Simulator 2\\game.log.txt";
            }
            else
                return cp;

            try
            {
                string allFile = "";
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                    allFile = sr.ReadToEnd();

                // This check comes after the file is read, so an empty profile returns null
                // without scanning.
                if (Nastaveni.gp.profile == "" || Nastaveni.hra == "nic")
                    return cp;

                String[] content = allFile.Split(new[] { '\r', '\n' });


                // A match does not end the loop, so older lines reached later overwrite cp. The
                // result comes from the flagged entry furthest back, and when one line matches
                // several checks, the last check wins.
                for (int i = content.Length - 1; i >= 0; i--)
                {

                    if (content[i].Contains(" : warp "))
                    {
                        // parametry[3] is the text after the third colon. For a made-up line
                        // "a:b:c : warp '2'" it is " warp '2'", and stripping the quotes and
                        // "warp" leaves " 2", which parses as 2. A line with fewer than three
                        // colons throws, and the catch returns cp as it stands.
                        String[] parametry = content[i].Split(':');
                        // The log writes a dot as the decimal separator, so the value is read
                        // the same whatever the culture: "1.5" is 1.5.
                        float warp = float.Parse(parametry[3].Replace("\"", "").Replace("'", "").Replace("warp", ""), System.Globalization.CultureInfo.InvariantCulture);
                        // Only a warp greater than 1 is flagged. Its value is kept as text in
                        // path.
                        if (warp > 1)
                        {
                            cp = new CheckProcess()
                            {
                                name = "3-warp",
                                title = "3",
                                path = warp.ToString()
                            };
                        }
                    }
                    // Both the plain form and the uset form match. Removing "uset" as well as the
                    // name leaves only the number to parse.
                    if (content[i].Contains(" : t_locked_fps ") || content[i].Contains(" : uset t_locked_fps "))
                    {
                        // t_locked_fps changed through the console
                        String[] parametry = content[i].Split(':');
                        float t_locked_fps = float.Parse(parametry[3].Replace("\"", "").Replace("'", "").Replace("t_locked_fps", "").Replace("uset", ""), System.Globalization.CultureInfo.InvariantCulture);
                        // Any positive value is flagged, while 0 passes.
                        if (t_locked_fps > 0)
                        {
                            cp = new CheckProcess()
                            {
                                name = "11-t_locked_fps",
                                title = "11",
                                path = t_locked_fps.ToString()
                            };
                        }
                    }
                    if (content[i].Contains(" : t_averaging_window_length ") || content[i].Contains(" : uset t_averaging_window_length "))
                    {

                        String[] parametry = content[i].Split(':');
                        float t_averaging_window_length = float.Parse(parametry[3].Replace("\"", "").Replace("'", "").Replace("t_averaging_window_length", "").Replace("uset", ""), System.Globalization.CultureInfo.InvariantCulture);
                        // !(x > 0) is true for zero, negative values and NaN, so all three are
                        // flagged.
                        if (!(t_averaging_window_length > 0))
                        {
                            cp = new CheckProcess()
                            {
                                name = "12-t_averaging_window_length",
                                title = "12",
                                path = t_averaging_window_length.ToString()
                            };
                        }
                    }
                    if (content[i].Contains(" : t_averaging_window_duration ") || content[i].Contains(" : uset t_averaging_window_duration "))
                    {
                        String[] parametry = content[i].Split(':');
                        float t_averaging_window_duration = float.Parse(parametry[3].Replace("\"", "").Replace("'", "").Replace("t_averaging_window_duration", "").Replace("uset", ""), System.Globalization.CultureInfo.InvariantCulture);
                        // Uses the same test as the window length, so zero, negative values and
                        // NaN are flagged.
                        if (!(t_averaging_window_duration > 0))
                        {
                            cp = new CheckProcess()
                            {
                                name = "13-t_averaging_window_duration",
                                title = "13",
                                path = t_averaging_window_duration.ToString()
                            };
                        }
                    }
                }

            }
            catch (Exception) { }

            // Returns null, or the last CheckProcess assigned before the scan ended or an
            // exception stopped it.
            return cp;
        }

    }
}
