/*
 * Turns game saves and game state into values for the client. Desifrator makes a readable copy of
 * a save with SII_Decrypt, first through its DLL and then through its EXE. game_dlcs reads
 * installed Steam apps from the current user's registry, matches them against known DLC IDs, and
 * posts changed lists to the server. game_plate_truck scans save text for truck and trailer
 * license plates. Game reads a game executable's product version. The classes share no state with
 * each other but use the static Log and Nastaveni members.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Diagnostics;

namespace TB_Client
{
    internal class Desifrator
    {
        [System.Runtime.InteropServices.DllImport("SII_Decrypt.dll", EntryPoint = "DecryptAndDecodeFile")]
        public static extern int DecryptAndDecodeFile(string input_file, string output_file);
        [System.Runtime.InteropServices.DllImport("SII_Decrypt.dll", EntryPoint = "GetFileFormat")]
        public static extern int GetFileFormat(string file);
        int obsahSavu;

        /// <summary>
        /// Returns 2 when the DLL decryption works, or the format code when no decryption is
        /// needed. When the EXE runs, it returns the number parsed from the EXE's output, and it
        /// returns -1 when every route fails. Only format code 2 goes to the DLL, and format code
        /// -1 goes straight to the EXE.
        /// </summary>
        public int desifruj(string input_file, string output_file)
        {
            int vysledek = GetFileFormat(input_file);
            if (vysledek == 2)
            {
                try
                {
                    Log.update("  - Decrypting... (" + vysledek + ")");
                    obsahSavu = DecryptAndDecodeFile(input_file, output_file);
                    // The DLL's return value is not checked; success is judged only by whether
                    // output_file exists afterwards.
                    if (!File.Exists(output_file))
                    {
                        Log.update("  ! Problem decrypted file not created!");
                        obsahSavu = -1;
                        vysledek = -1;
                    }
                }
                catch
                {
                    // A failed DLL call is handled as a missing output file: the EXE fallback
                    // below runs.
                    Log.update("  ! Problem with DLL");
                    obsahSavu = -1;
                    vysledek = -1;
                }
                // Reached only after the DLL attempt failed, so the EXE gets a second try with the
                // same files.
                if (vysledek == -1)
                {
                    Log.update("  - Problem with DLL, try EXE");
                    try
                    {
                        Process p = new Process();
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.RedirectStandardOutput = true;
                        p.StartInfo.FileName = "SII_Decrypt.exe";
                        // Both paths are quoted so paths with spaces reach the EXE as single
                        // arguments.
                        p.StartInfo.Arguments = "--sw_aes -i \"" + input_file + "\" -o \"" + output_file + "\"";
                        p.StartInfo.CreateNoWindow = true;
                        p.Start();
                        // All of stdout is read before WaitForExit, so the child cannot block on a
                        // full redirected output buffer while this thread waits for it.
                        string output = p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                        p.Dispose();
                        // For plain-text data the input is copied as the output, so later steps
                        // find an output file either way.
                        if (output.Contains("Data contain a plain-text SII"))
                        {
                            File.Copy(input_file, output_file, true);
                        }
                        // Takes the text between the first '(' and ')' after "Result:". For
                        // example, " ok (0)" gives "0", so 0 is returned. Output with no "Result:"
                        // or no parentheses throws here or in int.Parse, and the catch returns -1.
                        string[] navratovaHodnota = System.Text.RegularExpressions.Regex.Split(output, "Result:")[1].Split('(')[1].Split(')');
                        obsahSavu = 0;
                        vysledek = int.Parse(navratovaHodnota[0]);
                    }
                    catch
                    {
                        obsahSavu = -1;
                        vysledek = -1;
                        Log.update("  ! Problem with EXE");
                    }
                }
            }
            else if (vysledek == -1)
            {
                // Format detection itself failed, so the DLL is skipped and the same EXE route as
                // above is used.
                Log.update("  ! Problem with DLL, try EXE");
                try
                {
                    Process p = new Process();
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.FileName = "SII_Decrypt.exe";
                    p.StartInfo.Arguments = "--sw_aes -i \"" + input_file + "\" -o \"" + output_file + "\"";
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    p.Dispose();
                    if (output.Contains("Data contain a plain-text SII"))
                    {
                        File.Copy(input_file, output_file, true);
                    }
                    string[] navratovaHodnota = System.Text.RegularExpressions.Regex.Split(output, "Result:")[1].Split('(')[1].Split(')');
                    obsahSavu = 0;
                    vysledek = int.Parse(navratovaHodnota[0]);
                }
                catch
                {
                    obsahSavu = -1;
                    vysledek = -1;
                    Log.update("  ! Problem with EXE");
                }
            }
            else
            {
                // Any other format code means the save is already readable; it is copied as-is and
                // that code is returned.
                Log.update("  - Fine dont need decrypt...");
                obsahSavu = 0;
                try
                {
                    // A failed copy returns -1, as a failed decryption does.
                    File.Copy(input_file, output_file, true);
                }
                catch
                {
                    obsahSavu = -1;
                    vysledek = -1;
                }
            }
            return vysledek;
        }
    }

    internal class game_dlcs
    {
        /// <summary>
        /// Does its work on a new thread and returns at once, so the caller gets no result; the
        /// outcome goes only to the log and the server. dlc_ets and dlc_ats are the stored lists
        /// for each game, and dlcs_ets and dlcs_ats are the known DLC app IDs.
        /// </summary>
        public void get_dlc(List<int> dlc_ets, List<int> dlcs_ets, List<int> dlc_ats, List<int> dlcs_ats)
        {
            new Thread(() =>
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Valve\\Steam\\Apps", false);
                try
                {
                    // OpenSubKey returns null when the key is missing, so this call throws and the
                    // catch ends the thread; this is the only check for a missing key.
                    rk.GetSubKeyNames();
                }
                catch
                {
                    Log.update("DLC's not found in registry (folder)");
                    return;
                }
                List<int> dlc_vypis = new List<int>();
                foreach (string subKeyName in rk.GetSubKeyNames())
                {
                    // An app counts as installed only when its Installed value converts to true
                    // and its text is exactly "1". Subkeys that are in neither known-ID list are
                    // ignored.
                    using (RegistryKey rk2 = rk.OpenSubKey(subKeyName))
                    if ((Convert.ToBoolean(rk2.GetValue("Installed")) == true) && (rk2.GetValue("Installed").ToString() == "1"))
                    {
                        if (dlcs_ets.Contains(Convert.ToInt32(subKeyName)))
                        {
                            dlc_vypis.Add(Convert.ToInt32(subKeyName));
                        }
                        if (dlcs_ats.Contains(Convert.ToInt32(subKeyName)))
                        {
                            dlc_vypis.Add(Convert.ToInt32(subKeyName));
                        }
                    }
                }
                rk.Close();
                Log.update("DLC's loaded (" + dlc_vypis.Count + "):");

                // With nothing installed, nothing is compared or uploaded.
                if (dlc_vypis.Count == 0)
                {
                    return;
                }
                // The per-game lists are rebuilt in the order of the known-ID lists, so the
                // comparison below depends on that order matching the stored lists.
                List<int> dlc_ets_vypis = new List<int>();
                for (int i = 0; i < dlcs_ets.Count; i++)
                {
                    if (dlc_vypis.Contains(dlcs_ets[i]))
                    {
                        dlc_ets_vypis.Add(dlcs_ets[i]);
                    }
                }
                List<int> dlc_ats_vypis = new List<int>();
                for (int i = 0; i < dlcs_ats.Count; i++)
                {
                    if (dlc_vypis.Contains(dlcs_ats[i]))
                    {
                        dlc_ats_vypis.Add(dlcs_ats[i]);
                    }
                }

                // Lists are compared by the hash of their IDs joined with no separator. For
                // example, [1,23] and [12,3] both join to "123" and compare equal.
                int foundEts = String.Join("", dlc_ets_vypis.ToArray()).GetHashCode();
                int userEts = String.Join("", dlc_ets.ToArray()).GetHashCode();
                int foundAts = String.Join("", dlc_ats_vypis.ToArray()).GetHashCode();
                int userAts = String.Join("", dlc_ats.ToArray()).GetHashCode();
                if (foundEts == userEts)
                {
                    Log.update(" - Is actual (ets)");
                }
                else
                {
                    Log.update(" - Not actual (ets)");
                }
                if (foundAts == userAts)
                {
                    Log.update(" - Is actual (ats)"); 
                }
                else
                {
                    Log.update(" - Not actual (ats)");
                }
                // If either game's list differs, both lists are sent together in one request.
                if ((foundEts != userEts) || (foundAts != userAts))
                {
                    Log.update("  - Try update");
                    try
                    {
                        // Drops parameters left from earlier requests on the shared WebClient
                        // before id and the two JSON arrays are added.
                        Nastaveni.wc_login.QueryString = null;
                        Nastaveni.wc_login.QueryString.Add("id", Nastaveni.userId.ToString());
                        Nastaveni.wc_login.QueryString.Add("dlc_ets", JsonConvert.SerializeObject(dlc_ets_vypis));
                        Nastaveni.wc_login.QueryString.Add("dlc_ats", JsonConvert.SerializeObject(dlc_ats_vypis));
                        WebHeaderCollection headers = new WebHeaderCollection();
                        headers[HttpRequestHeader.UserAgent] = "TalroDexClient/" + Nastaveni.verze;
                        Nastaveni.wc_login.Headers = headers;
                        // The parameter collection is sent as the POST form body to url_php +
                        // verze + "/dlc"; only a response of exactly "ok" counts as updated.
                        byte[] responseArray = Nastaveni.wc_login.UploadValues(Nastaveni.url_php + Nastaveni.verze + "/dlc", "POST", Nastaveni.wc_login.QueryString);
                        string data = System.Text.Encoding.UTF8.GetString(responseArray);
                        Console.WriteLine("dlc:\r" + data);
                        if (data == "ok")
                        {
                            Log.update("   - Is updated");
                        }
                        else {
                            Log.update("   - Not updated");
                        }

                    }
                    catch (Exception ex)
                    {
                        // Network and server errors are only logged; nothing is retried.
                        Log.update("   - Not updated (server connection)");
                        Log.update(" ! " + ex.Message);
                    }
                }
            }).Start();
        }
    }

    /// <summary>
    /// truck and trailer both refill result from the save, and trailer_spz reads that field, so
    /// trailer_spz sees whichever save was split last on this instance.
    /// </summary>
    internal class game_plate_truck
    {
        string[] result;
        /// <summary>
        /// Splits on '\r', so lines may still hold '\n', which is stripped. It finds the first
        /// assigned_truck line, then that vehicle's block, and returns its plate with spaces and
        /// quotes removed. For example, license_plate: "AB 123" becomes AB123. It returns "null"
        /// when the truck or plate is not found.
        /// </summary>
        public string truck(string save)
        {
            string truck = "null";
            result = save.Split('\r');
            for (int i = 0; i < result.Count(); i++)
            {
                if (result[i].Contains("assigned_truck:"))
                {
                    truck = result[i];
                    truck = truck.Replace("assigned_truck:", "");
                    truck = truck.Replace(Environment.NewLine, "");
                    truck = truck.Replace(" ", "");
                    truck = truck.Replace("\r", "");
                    truck = truck.Replace("\n", "");
                    break;
                }
            }
            string spz = "null";
            // A save line "assigned_truck: null" also yields "null", which skips the search.
            if (truck != "null")
            {
                for (int i = 0; i < result.Count(); i++)
                {
                    if (result[i].Contains("vehicle : " + truck))
                    {
                        for (int a = i; a < result.Count(); a++)
                        {
                            // A closing brace before any plate ends the vehicle block, and the
                            // result stays "null".
                            if (result[a].Contains("}"))
                            {
                                spz = "null";
                                break;
                            }
                            else if (result[a].Contains("license_plate:"))
                            {
                                spz = result[a];
                                spz = spz.Replace("license_plate:", "");
                                spz = spz.Replace(Environment.NewLine, "");
                                spz = spz.Replace(" ", "");
                                spz = spz.Replace("\r", "");
                                spz = spz.Replace("\n", "");
                                spz = spz.Replace("\"", "");
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            return spz;
        }
        /// <summary>
        /// Returns an empty string, not "null", when no trailer is found. A found trailer's plate
        /// comes from trailer_spz, which follows attached trailers.
        /// </summary>
        public string trailer(string save)
        {
            string trailer = "null";
            result = save.Split('\r');
            for (int i = 0; i < result.Count(); i++)
            {
                // This pattern needs a space after the colon, unlike the truck search.
                if (result[i].Contains("assigned_trailer: "))
                {
                    trailer = result[i];
                    trailer = trailer.Replace("assigned_trailer:", "");
                    trailer = trailer.Replace(Environment.NewLine, "");
                    trailer = trailer.Replace(" ", "");
                    trailer = trailer.Replace("\r", "");
                    trailer = trailer.Replace("\n", "");
                    break;
                }
            }
            // Falls back to delivered_trailer only when its value starts with _nameless.
            if (trailer == "null")
            {
                for (int i = 0; i < result.Count(); i++)
                {
                    if (result[i].Contains("delivered_trailer: _nameless"))
                    {
                        trailer = result[i];
                        trailer = trailer.Replace("delivered_trailer:", "");
                        trailer = trailer.Replace(Environment.NewLine, "");
                        trailer = trailer.Replace(" ", "");
                        trailer = trailer.Replace("\r", "");
                        trailer = trailer.Replace("\n", "");
                        break;
                    }
                }
            }
            string spz = "";
            if (trailer != "null")
            {
                spz = trailer_spz(trailer);
            }
            return spz;
        }
        /// <summary>
        /// Recursive. A slave_trailer line seen before the block's own plate adds the slave chain's
        /// plates first, each followed by '|'. For example, trailer A lists slave_trailer: B, then
        /// license_plate: "A1", and B's plate is "B2", so the result is B2|A1. If the plate comes
        /// before the slave line, the loop stops at the plate and the slave is never followed.
        /// </summary>
        private string trailer_spz(string trailer)
        {
            string spz = "null";
            string spz2 = "";
            for (int i = 0; i < result.Count(); i++)
            {
                if (result[i].Contains("trailer : " + trailer))
                {
                    for (int a = i; a < result.Count(); a++)
                    {
                        if (result[a].Contains("}"))
                        {
                            break;
                        }
                        else
                        {
                            if (result[a].Contains("slave_trailer:"))
                            {
                                spz = result[a];
                                spz = spz.Replace("slave_trailer:", "");
                                spz = spz.Replace(Environment.NewLine, "");
                                spz = spz.Replace(" ", "");
                                spz = spz.Replace("\r", "");
                                spz = spz.Replace("\n", "");
                                if (spz != "null")
                                {
                                    // Replaces rather than appends, so the chain's plates are kept
                                    // only through the recursive call's own result.
                                    spz2 = trailer_spz(spz) + "|";
                                }
                            }
                            else if (result[a].Contains("license_plate:"))
                            {
                                // The cleanup runs over the whole accumulated string, so it also
                                // strips spaces and quotes again from plates already collected.
                                spz2 = spz2 + result[a];
                                spz2 = spz2.Replace("license_plate:", "");
                                spz2 = spz2.Replace(Environment.NewLine, "");
                                spz2 = spz2.Replace(" ", "");
                                spz2 = spz2.Replace("\r", "");
                                spz2 = spz2.Replace("\n", "");
                                spz2 = spz2.Replace("\"", "");
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            return spz2;
        }
    }

    internal class Game
    {
        /// <summary>
        /// Starts from the stored version for Ets2 or Ats, then replaces it with the file's
        /// ProductVersion. For any other game code, a failed read returns an empty string.
        /// </summary>
        public string getGameVersion(int game, string path)
        {
            string verze = "";
            // The stored versions apply for the two games only and are kept only when reading
            // the file fails.
            if (game == (int)_Game.Ets2 && Nastaveni.verzeEts != null)
            {
                verze = Nastaveni.verzeEts;
            }
            else if (game == (int)_Game.Ats && Nastaveni.verzeAts != null)
            {
                verze = Nastaveni.verzeAts;
            }
            try
            {
                // A missing or unreadable path throws and ends up in the catch, which leaves the
                // earlier value in place.
                verze = FileVersionInfo.GetVersionInfo(path).ProductVersion;
                Log.update(" - Game version " + verze);
            }
            catch
            {
                Log.update(" - Error with detection game version");
            }
            return verze;
        }
    }
}
