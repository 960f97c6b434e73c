/*
 * Reads save-game text to find the trailer that the active job delivers and what its accessories
 * resolve to. FindDelivery splits the text into lines and stores them in result, which the other
 * two methods then scan, so it must run first. It takes the delivered_trailer id from the first
 * company block and passes it to delivery_accessories. That method walks the trailer's block,
 * resolves accessory ids through accessories_back, recurses into the slave trailer for jeep,
 * wabash and dolly links, and looks up the paint job. OUTPUT and accessories are fields shared by
 * those recursive calls, and OUTPUT is never cleared, so its value carries over between calls on
 * one instance.
 */
using System;
using System.Linq;

namespace TB_Client
{
    class game_trailer_detect
    {
        /// <summary>
        /// Holds the lines of the last text given to FindDelivery, split on '\r' only, so most
        /// entries still begin with '\n'; every Contains test below tolerates that.
        /// </summary>
        string[] result;
        /// <summary>
        /// This field is never assigned in this class, so appending it to OUTPUT adds nothing.
        /// </summary>
        private string color = "";
        private string OUTPUT = "";
        private string[] accessories;

        /// <summary>
        /// Finds the block headed "vehicle_accessory : &lt;id&gt; {" and scans forward from it. It
        /// returns the first hit among lines that contain "_jeep", "box_wabash", "convertor_dolly"
        /// or "data_path: ". The forward scan does not stop at the block's closing brace, so it can
        /// run into later blocks. The outer loop does not stop after a match, so if a header
        /// repeats, the last one wins. Returns null when there is no header or no hit, and every
        /// call rescans result from the start.
        /// </summary>
        public string accessories_back(string _nameless)
        {
            string accessory = null;
            for (int i = 0; i < result.Count(); i++)
            {
                if (result[i].Contains("vehicle_accessory : " + _nameless + " {"))
                {
                    for (int j = i; j < result.Count(); j++)
                    {
                        // The tests run per line in this order, so a data_path line that contains
                        // "_jeep" yields "jeep" rather than the path.
                        if (result[j].Contains("_jeep"))
                        {
                            accessory = "jeep";
                            break;
                        }
                        if (result[j].Contains("box_wabash"))
                        {
                            accessory = "wabash";
                            break;
                        }
                        if (result[j].Contains("convertor_dolly"))
                        {
                            accessory = "convertor_dolly";
                            break;
                        }
                        if (result[j].Contains("data_path: "))
                        {
                            // Example: data_path: "/def/vehicle/trailer/abc/def.sii" loses its
                            // prefix and its closing .sii" to give "abc/def". The prefix must
                            // appear exactly as written, because spaces are removed only after it
                            // is matched.
                            accessory = result[j].Replace("data_path: \"/def/vehicle/trailer/",
                                "").Replace(Environment.NewLine, "")
                                .Replace(" ", "").Replace("\r", "").Replace("\n", "")
                                .Replace(".sii\"", "");
                            break;
                        }
                    }
                }

            }

            return accessory;
        }
        /// <summary>
        /// Walks the first block headed "trailer : &lt;id&gt; {" line by line until a line that is
        /// only "}". It records slave_trailer and accessories[0] to [5] and sets OUTPUT from the
        /// resolved accessories. Returns (OUTPUT, paint job), where the paint job comes from
        /// accessories[1]. An empty id skips the block search, so the result is the current OUTPUT
        /// with an empty paint job.
        /// </summary>
        public Tuple<string, string> delivery_accessories(string _nameless)
        {
            string returner_message = "tr_last: " + _nameless;
            // Reassigned on every call, including the recursive ones below, so after a recursive
            // call this field refers to the array that call created.
            accessories = new string[6];
            string slave = "";

            if (_nameless != "")
            {
                for (int i = 0; i < result.Count(); i++)
                {
                    if (result[i].Contains("trailer : " + _nameless + " {")) // finds the trailer
                    {
                        for(int j=i; j<result.Count();j++)
                        {
                            // Stripping all spaces and line breaks turns "  accessories[0]: x1"
                            // into "accessories[0]:x1", so the prefix replace below leaves just
                            // "x1" and the closing line becomes exactly "}".
                            string line = result[j];
                            line = line.Replace(Environment.NewLine, "");
                            line = line.Replace(" ", "");
                            line = line.Replace("\r", "");
                            line = line.Replace("\n", "");
                            // slave reaches the recursion below only if the slave_trailer line
                            // comes before accessories[0] in the block; otherwise slave is still
                            // empty and the recursive call skips its search.
                            if (line.Contains("slave_trailer"))
                            {
                                slave= line.Replace("slave_trailer:", "");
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
                                // When the first accessory resolves to a jeep, wabash or convertor
                                // dolly, the same lookup runs on the slave trailer. Its returned
                                // tuple is discarded, and only its changes to OUTPUT and
                                // accessories remain.
                                if (accessories_back(accessories[0]) == "jeep")
                                {
                                    returner_message += "\r\nJEEP";
                                    delivery_accessories(slave);
                                }
                                else if (accessories_back(accessories[0]) == "wabash")
                                {
                                    returner_message += "\r\nWABASH: " + slave;
                                    delivery_accessories(slave);
                                }
                                else if (accessories_back(accessories[0]) == "convertor_dolly")
                                {
                                    returner_message += "\r\nCONVERTOR";
                                    delivery_accessories(slave);
                                }
                                else
                                {
                                    returner_message += "\r\n";
                                    returner_message += "\r\n" + accessories_back(accessories[0]);
                                    // && binds tighter than ||, so OUTPUT is set when the
                                    // accessory resolves and either OUTPUT is still empty and the
                                    // path has no "spreader", or the path contains "schw". In the
                                    // "schw" case it replaces any earlier value.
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
                                // resolved one in block order wins; slots 1 and 2 never change it.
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

                        // Only the first block whose header matches is processed.
                        break;
                    }
                }
            }


            string paint_job = "";

            // The paint job is looked up only when a second accessory id was recorded. The search
            // takes the first matching header and stops at that block's closing brace.
            if (accessories[1] != "" && accessories[1] != null)
            {
                for (int i = 0; i < result.Count(); i++)
                {
                    if (result[i].Contains("vehicle_paint_job_accessory : " + accessories[1] + " {"))
                    {
                        for (int j = i; j < result.Count(); j++)
                        {

                            if (result[j].Contains("data_path: "))
                            {
                                paint_job = result[j].Replace("data_path: \"/def/vehicle/trailer/", "");
                                paint_job = paint_job.Replace(Environment.NewLine, "");
                                paint_job = paint_job.Replace(" ", "");
                                paint_job = paint_job.Replace("\r", "");
                                paint_job = paint_job.Replace("\n", "");
                                paint_job = paint_job.Replace("\"", "");
                                paint_job = paint_job.Replace(".sii", "");
                                // Example: "/def/vehicle/trailer/abc/company_paint_job/xyz.sii"
                                // becomes "abc/company_paint_job/xyz" after the replaces, and the
                                // split keeps "xyz". A path without "company_paint_job/" yields an
                                // empty string.
                                paint_job = paint_job.Split(new string[] { "company_paint_job/" }, StringSplitOptions.None).ElementAtOrDefault(1) ?? "";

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

            }

            return Tuple.Create(OUTPUT, paint_job);
        }

        /// <summary>
        /// Splits msg, then scans forward from the first line containing "company : company." for a
        /// delivered_trailer line that does not contain "null", stopping at the first line that
        /// trims to "}". Only that first company block is searched, and if no id is found, an empty
        /// id goes to delivery_accessories.
        /// </summary>
        public Tuple<string, string> FindDelivery(string msg)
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
                            // Removing the label, spaces and line breaks turns "\n
                            // delivered_trailer: x1" into the bare id "x1".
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
