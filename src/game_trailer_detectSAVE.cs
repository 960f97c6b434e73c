/*
 * Resolves the trailer that the active job delivers into one string, built from an accessory's
 * data path plus a colour suffix. FindDelivery splits the save-game text into the shared result
 * field and passes the delivered_trailer id from the first company block to delivery_accessories.
 * That method walks the trailer's block and resolves each accessory id through accessories_back,
 * recursing into the slave trailer only for a jeep link. OUTPUT, color and accessories are fields
 * shared across calls and recursion, and neither OUTPUT nor color is ever reset.
 */
using System;
using System.Linq;

namespace TB_Client
{
    class game_trailer_detectSAVE
    {
        string[] result;
        /// <summary>
        /// Set only by accessories_back from the data path's file suffix, and kept until a later
        /// path sets another, so a path without a colour suffix inherits the previous colour.
        /// </summary>
        private string color = "";
        private string OUTPUT = "";
        private string[] accessories;

        /// <summary>
        /// Finds the block headed "vehicle_accessory : &lt;id&gt; {" and scans forward, without
        /// stopping at the closing brace, for a line with "_jeep" (returns "jeep") or "data_path:
        /// ". A data path is rewritten into a flat name and may set color. Returns null when
        /// nothing matches. The outer loop does not stop after a match, so if a header repeats, the
        /// last one wins.
        /// </summary>
        public string accessories_back(string _nameless)
        {
            string accessory = null;
            for (int i = 0; i < result.Count(); i++)
            {
                if (result[i].Contains("vehicle_accessory : " + _nameless + " {"))
                {
                    for(int j = i;  j < result.Count(); j++)
                    {
                        if (result[j].Contains("_jeep"))
                        {
                            accessory = "jeep";
                            break;
                        }
                        if (result[j].Contains("data_path: "))
                        {
                            // Example: data_path: "/def/vehicle/trailer/abc/cargo/box_y.sii"
                            // becomes abc/cargo/box_y.sii", then abc/box_y.sii once the quote and
                            // "/cargo" go, then abc_box_y.sii. Because "/" turns into "_" before
                            // the "_d" replace, a segment such as "/d" ends up as "_double".
                            string hodnota = result[j].Replace("data_path: \"/def/vehicle/trailer/",
                                "").Replace(Environment.NewLine, "").Replace("/chassis", "")
                                .Replace(" ", "").Replace("\r", "").Replace("\n", "")
                                .Replace("\"", "").Replace("/cargo", "").Replace("/", "_")
                                .Replace("_d", "_double").Replace("_short", "");
                            // Only these three suffixes on the raw line change color; any other
                            // suffix leaves the previous value in place.
                            if (result[j].Contains("_y.sii"))
                                color = "_yellow";
                            if (result[j].Contains("_b.sii"))
                                color = "_blue";
                            if (result[j].Contains("_r.sii"))
                                color = "_red";
                            // Keeps the text before the first dot, so the example gives
                            // "abc_box_y". If the rewritten path has no dot, the loop breaks and
                            // the accessory stays null.
                            var split = hodnota.Split('.');
                            if (split.Length == 1) break;
                            accessory = split[0];

                            break;
                        }
                    }
                }

            }

            return accessory;
        }
        /// <summary>
        /// Walks the first block headed "trailer : &lt;id&gt; {" until a line that is only "}",
        /// recording slave_trailer and accessories[0] to [5], and returns OUTPUT. An empty id skips
        /// the search and returns OUTPUT as it stands.
        /// </summary>
        public string delivery_accessories(string _nameless)
        {
            string returner_message = "tr_last: " + _nameless;
            accessories = new string[6];
            string slave="";

            if (_nameless != "")
            {
                for (int i = 0; i < result.Count(); i++)
                {
                    if (result[i].Contains("trailer : " + _nameless + " {")) // finds the trailer
                    {
                        for (int j = i; j < result.Count(); j++)
                        {
                            // All spaces and line breaks are stripped so that the slot prefixes
                            // match and the closing line compares equal to "}".
                            string line = result[j];
                            line = line.Replace(Environment.NewLine, "");
                            line = line.Replace(" ", "");
                            line = line.Replace("\r", "");
                            line = line.Replace("\n", "");
                            if (line.Contains("slave_trailer"))
                            {
                                slave = line.Replace("slave_trailer:", "");
                                slave = slave.Replace(Environment.NewLine, "");
                                slave = slave.Replace(" ", "");
                                slave = slave.Replace("\r", "");
                                slave = slave.Replace("\n", "");
                                returner_message += "\r\nslave: " + slave;

                            }
                            else if (line.Contains("accessories[0]"))
                            {
                                accessories[0] = line.Replace("accessories[0]:", "");
                                accessories[0] = accessories[0].Replace(Environment.NewLine, "");
                                accessories[0] = accessories[0].Replace(" ", "");
                                accessories[0] = accessories[0].Replace("\r", "");
                                accessories[0] = accessories[0].Replace("\n", "");
                                returner_message += "\r\naccessory[1]: " + accessories[0];
                                // A jeep as the first accessory sends the lookup on to the slave
                                // trailer, whose line must come earlier in the block. The
                                // recursive call's return value is dropped; only its effect on
                                // OUTPUT, color and accessories remains.
                                if (accessories_back(accessories[0]) == "jeep")
                                {
                                    returner_message += "\r\nJEEP";
                                    delivery_accessories(slave);
                                }
                                else
                                {
                                    returner_message += "\r\n";
                                    returner_message += "\r\n" + accessories_back(accessories[0]);
                                    // C# evaluates operands left to right, so color is read after
                                    // accessories_back has run and reflects any suffix from this
                                    // accessory's path. OUTPUT is set when the accessory resolves
                                    // and either OUTPUT is empty and the name has no "spreader",
                                    // or the name contains "schw".
                                    if (accessories_back(accessories[0]) != null && (OUTPUT == "" && !accessories_back(accessories[0]).Contains("spreader") || accessories_back(accessories[0]).Contains("schw")))
                                        OUTPUT = accessories_back(accessories[0]) + color;
                                }
                            }
                            else if (line.Contains("accessories[1]"))
                            {
                                accessories[1] = line.Replace("accessories[1]:", "");
                                accessories[1] = accessories[1].Replace(Environment.NewLine, "");
                                accessories[1] = accessories[1].Replace(" ", "");
                                accessories[1] = accessories[1].Replace("\r", "");
                                accessories[1] = accessories[1].Replace("\n", "");
                                returner_message += "\r\naccessory[2]: " + accessories[1];
                                returner_message += "\r\n" + accessories_back(accessories[1]);

                            }
                            else if (line.Contains("accessories[2]"))
                            {
                                accessories[2] = line.Replace("accessories[2]:", "");
                                accessories[2] = accessories[2].Replace(Environment.NewLine, "");
                                accessories[2] = accessories[2].Replace(" ", "");
                                accessories[2] = accessories[2].Replace("\r", "");
                                accessories[2] = accessories[2].Replace("\n", "");
                                returner_message += "\r\naccessory[3]: " + accessories[2];
                                returner_message += "\r\n" + accessories_back(accessories[2]);

                            }
                            else if (line.Contains("accessories[3]"))
                            {
                                accessories[3] = line.Replace("accessories[3]:", "");
                                accessories[3] = accessories[3].Replace(Environment.NewLine, "");
                                accessories[3] = accessories[3].Replace(" ", "");
                                accessories[3] = accessories[3].Replace("\r", "");
                                accessories[3] = accessories[3].Replace("\n", "");
                                returner_message += "\r\naccessory[4]: " + accessories[3];
                                returner_message += "\r\n" + accessories_back(accessories[3]);
                                // Slots 3 to 5 overwrite OUTPUT whenever they resolve, so the last
                                // resolved one among them wins. Slots 1 and 2 are resolved too,
                                // which can change color, but they never set OUTPUT.
                                if (accessories_back(accessories[3]) != null)
                                    OUTPUT = accessories_back(accessories[3]) + color;
                            }
                            else if (line.Contains("accessories[4]"))
                            {
                                accessories[4] = line.Replace("accessories[4]:", "");
                                accessories[4] = accessories[4].Replace(Environment.NewLine, "");
                                accessories[4] = accessories[4].Replace(" ", "");
                                accessories[4] = accessories[4].Replace("\r", "");
                                accessories[4] = accessories[4].Replace("\n", "");
                                returner_message += "\r\naccessory[5]: " + accessories[4];
                                returner_message += "\r\n" + accessories_back(accessories[4]);
                                if (accessories_back(accessories[4]) != null)
                                    OUTPUT = accessories_back(accessories[4]) + color;
                            }
                            else if (line.Contains("accessories[5]"))
                            {
                                accessories[5] = line.Replace("accessories[5]:", "");
                                accessories[5] = accessories[5].Replace(Environment.NewLine, "");
                                accessories[5] = accessories[5].Replace(" ", "");
                                accessories[5] = accessories[5].Replace("\r", "");
                                accessories[5] = accessories[5].Replace("\n", "");
                                returner_message += "\r\naccessory[6]: " + accessories[5];
                                returner_message += "\r\n" + accessories_back(accessories[5]);
                                if (accessories_back(accessories[5]) != null)
                                    OUTPUT = accessories_back(accessories[5]) + color;
                            }
                            else if (line == "}")
                            {
                                returner_message += "\r\n____";
                                break;
                            }

                        }

                        // Only the first matching trailer block is processed.
                        break;
                    }
                }
            }

            return OUTPUT;
        }

        /// <summary>
        /// Splits msg on '\r' into result, which both other methods depend on, so this must run
        /// before either. From the first "company : company." line it takes the first
        /// delivered_trailer value not containing "null", stopping at a line that trims to "}". It
        /// passes that value on, or an empty id if none was found.
        /// </summary>
        public string FindDelivery(string msg)
        {
            string trailerVin = "";
            result = msg.Split('\r');
            for (int i = 0; i < result.Count(); i++)
            {

                if (result[i].Contains("company : company.")) // finds the first mention of the active job
                {
                    for (int j = i; j < result.Count(); j++)
                    {
                        if (result[j].Contains("delivered_trailer: ") && !result[j].Contains("null"))
                        {
                            trailerVin = result[j].Replace("delivered_trailer:", "");
                            trailerVin = trailerVin.Replace(Environment.NewLine, "");
                            trailerVin = trailerVin.Replace(" ", "");
                            trailerVin = trailerVin.Replace("\r", "");
                            trailerVin = trailerVin.Replace("\n", "");
                            break;
                        }
                        else if (result[j].Trim() == "}")
                        {
                            break;
                        }

                    }
                    break;
                }
            }
            return delivery_accessories(trailerVin);
        }
    }
}
