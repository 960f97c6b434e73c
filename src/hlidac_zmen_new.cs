/*
 * Watches a game profile save for changes and turns each new save into a delivery that is sent and
 * recorded, while also keeping per-game, per-profile binary trace files of driving telemetry.
 * HlidacZmenyNew compares the save's last-write time with Nastaveni.change_old and, on a change,
 * loads the save and runs the delivery through send, table and reset steps. Telemeterie appends
 * fixed-size records to tracker_<game>_<profile>.bin, renames that file to upl_<id>.bin for a
 * finished delivery, then moves it into the upload folder and posts it with its MD5 hash. Bridge
 * is a small helper that posts form fields to a PHP endpoint and returns the text reply.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace TB_Client {
    class Bridge {
        /// <summary>
        /// Parses the query-style string into form fields and posts them to url_php + "/" + typ +
        /// ".php". For example, "a=1&amp;b=2" with typ "save" posts fields a and b to
        /// ".../save.php". Any exception, network or decoding, returns the literal "error", so a
        /// caller cannot tell that apart from a server that replies with that text.
        /// </summary>
        public string pripoj(string datakodeslani, string typ)
        {
            try
            {
                using (var wb = new WebClient())
                {
                    var data = HttpUtility.ParseQueryString(datakodeslani);
                    var response = wb.UploadValues(Nastaveni.url_php + "/" + typ + ".php", "POST", data);
                    string responseInString = Encoding.UTF8.GetString(response);
                    return responseInString;
                }
            }
            catch
            {
                return "error";
            }
            
        }
    }

    class HlidacZmenyNew {
        /// <summary>
        /// Each construction does one check of the save. The first one, while change_old still
        /// holds the MinValue sentinel, only records the current write time and returns, so a save
        /// that already exists when watching starts is never processed.
        /// </summary>
        public HlidacZmenyNew() {
            Telemeterie telMetri = new Telemeterie();
            DateTime now2 = File.GetLastWriteTime(Nastaveni.cestaKProfilu);
            if (Nastaveni.change_old == DateTime.MinValue) {
                Nastaveni.change_old = now2;
                return;
            }
            if(now2 != Nastaveni.change_old) { //Pokud je zapsáný nový čas
                Nastaveni.change_old = now2;
                this.startCheckSave();
            }
            

        }

        public void startCheckSave() {
            Log.update("Byl uložen autosave!");
            Save save = new Save();
           
            Log.update("Spouštím načtení savu");
            // The loaded copy is written next to the profile file, so the profile's folder must be
            // writable.
            string aVykopirovanySave = Path.GetDirectoryName(Nastaveni.cestaKProfilu) + "\\game_TB_decrypted.sii";
            save.nacti(Nastaveni.cestaKProfilu, aVykopirovanySave);

            Log.update("Save načten. Dosazuji informace.");

            string game = Nastaveni.hra;
            string profil = Nastaveni.profil;
            string verze = "";
            // Only "ets" and "ats" get a version lookup, with ids 1 and 2 and their own install
            // paths. Any other game value leaves verze empty and still goes on to zpracuj.
            if(game == "ets") {
                Nastaveni.verzeEts = new Game().getGameVersion(1, Nastaveni.cestaEts2);
                verze = Nastaveni.verzeEts;
            }
            else if(game == "ats") {
                Nastaveni.verzeAts = new Game().getGameVersion(2, Nastaveni.cestaAts);
                verze = Nastaveni.verzeAts;
            }

            Log.update("Detekovaná hra: " + game);

            
            Zakazka ret2 = save.zpracuj(game, profil, verze);
            
            // A null result from zpracuj means there is no delivery in this save, so nothing is
            // sent or recorded.
            if (ret2 != null) {
                Log.update("Hledám staré zakázky");
                SpravceUlozenychZakazek mSpravceUlZak = new SpravceUlozenychZakazek();
                mSpravceUlZak.NactiZakazku();

                Log.update("Zakázka není prázdná");
                // The delivery is sent before it is added to the table, and its data is reset only
                // when odeslat returns something other than 3. With a result of 3 the data is kept
                // on the object.
                int returned = ret2.odeslat();
                ret2.pridatDoTabulky();
                if(returned != 3) {
                    ret2.vynulujData();
                }
                
                
            }
        }
    }

    class Telemeterie {
        /// <summary>
        /// Ends with a backslash, so file names are appended directly. The folder itself is never
        /// created here.
        /// </summary>
        string fileAdress = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\SELREREX Client\\tracking\\";
        string urlClientFile = Nastaveni.url_php + "/";
        /// <summary>
        /// Shared writer reused by every method. Each method opens it and closes it again within
        /// the same call.
        /// </summary>
        BinaryWriter bw;

        public void vytvorTelemetrii(string hra, string profil) {
            string nazev_souboru = "tracker_" + hra + "_" + profil + ".bin";
            try {
                if (File.Exists(fileAdress + nazev_souboru)) {
                    // Truncate empties an existing trace so a new delivery starts from zero
                    // records. If the tracking folder is missing, the FileStream throws and the
                    // catch only logs.
                    bw = new BinaryWriter(new FileStream(fileAdress + nazev_souboru, FileMode.Truncate));
                    Log.update("Tracker si vymazal soubor bin: " + nazev_souboru);
                }
                else {
                    bw = new BinaryWriter(new FileStream(fileAdress + nazev_souboru, FileMode.Create));
                    Log.update("Tracker si vytvořil soubor bin: " + nazev_souboru);
                }
                bw.Close();
                Log.update("Soubor je vytvořený");
            }
            catch {
                Log.update("Tracker si nedokázal vytvořit soubor bin!");
            }
        }

        /// <summary>
        /// Values are read by position in the collection, so the caller must keep its field order
        /// fixed. A field that fails to parse, including a short above 32767, is logged and written
        /// as 0 rather than dropping the record.
        /// </summary>
        public void pridejHodnotyTelemetrie(string hra, string profil, NameValueCollection data) {
            float x = 0;
            float y = 0;
            short heading = 0;
            short speed = 0;
            short damage = 0;
            try {
                x = float.Parse(data[38]); //get coords
            }
            catch {
                Log.update("Cannot parse x");
            }
            try {
                y = float.Parse(data[39]);
            }
            catch {
                Log.update("Cannot parse y");
            }           

            try {
                heading = short.Parse(data[34]);
            }
            catch {
                Log.update("Cannot parse heading");
            }
            try {
                speed = short.Parse(data[4]);
            }
            catch {
                Log.update("Cannot parse speed");
            }
            try {
                damage = short.Parse(data[26]);
            }
            catch {
                Log.update("Cannot parse damage");
            }            

            try {
                string nazev_souboru = "tracker_" + hra + "_" + profil + ".bin";
                // Seconds since the Unix epoch in UTC, stored as a 4-byte int.
                int bintime = Convert.ToInt32(new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds()); //10s unix timestamp

                if (!File.Exists(fileAdress + nazev_souboru)) {
                    Log.update("Dodatečně vytváří soubor pro telemetrii... (hra: " + hra + ", profil: " + profil + ")");
                    Telemeterie tel = new Telemeterie();
                    tel.vytvorTelemetrii(hra, profil);
                }

                // Unlike the fields above, the paused time is not guarded: a missing or
                // non-numeric value throws and the outer empty catch drops the whole record. It is
                // read before the file is opened, so the file never holds a partial record.
                int pausedTime = Convert.ToInt32(data[60]);

                bw = new BinaryWriter(new FileStream(fileAdress + nazev_souboru, FileMode.Append));

                // Each record is 22 bytes: x and y at 4 bytes each, heading, speed and damage at 2
                // each, then two 4-byte ints for the time and the paused time. Readers must use
                // this same order.
                bw.Write(x);
                bw.Write(y);
                bw.Write(heading);
                bw.Write(speed);
                bw.Write(damage);
                bw.Write(bintime);
                bw.Write(pausedTime); //paused time 
               

                bw.Close();
            }
            catch { }

        }

        public void ulozTelemetriiOffline(string hra, string profil, int delivery_id) {
            try {
                string nazev_souboru = "tracker_" + hra + "_" + profil + ".bin";

                // The rename happens only when no upl_ file exists yet for this delivery id and a
                // tracker file is present. Otherwise nothing changes and the tracker file keeps
                // growing. After a rename, the next record written recreates the tracker file.
                if (!File.Exists(fileAdress + "upl_" + delivery_id + ".bin")) {
                    if (File.Exists(fileAdress + nazev_souboru)) {
                        File.Move(fileAdress + nazev_souboru, fileAdress + "upl_" + delivery_id + ".bin");
                        Log.update("Tracker přejmenoval bin soubor na: upl_" + delivery_id);
                    }
                    
                }
            }
            catch (Exception ex) {
                Log.update(ex.Message);
            }

        }

        public string uploadTelemetrie(string fileName_id, string db_id) { //db_id
            Log.update("Uploaduji tracking: " + db_id + "...");
            
            // An empty id means the file is already in the upload folder under db_id, so no move
            // is needed. An exception from the move or the synchronous upload escapes to the
            // caller, because those calls come before the try.
            if(fileName_id != "") { //pokud to není update - free roam
                File.Move(fileAdress + "upl_" + fileName_id + ".bin", fileAdress + "upload\\" + db_id + ".bin");
                
            }
            string hash = getHash(fileAdress + "upload\\" + db_id + ".bin"); //vypočítá hash
            Log.update("hash file: " + hash);
            byte[] response = Nastaveni.wc_upl_telemetry.UploadFile(urlClientFile + Nastaveni.verze + "/data_upload.php?hash=" + hash, fileAdress + "upload\\" + db_id + ".bin"); //provede upload
            Nastaveni.wc_upl_telemetry.Dispose();
            try {
                string responseInString = Encoding.UTF8.GetString(response);
                // "Success" is checked first. Both success and an "already exists" reply delete
                // the local file, so it is not sent again. Any other reply keeps the file and
                // starts a second, asynchronous upload.
                if (responseInString.Contains("Success")) {
                    Log.update("Tracker uploadl tracking: " + db_id);
                    //smazat soubor
                    if (File.Exists(fileAdress + "upload\\" + db_id + ".bin")) {
                        File.Delete(fileAdress + "upload\\" + db_id + ".bin");
                        Log.update("Tracker smazal tracking: " + db_id);
                    }
                }
                else if (responseInString.Contains("Error: Already exists")) {
                    Log.update("Tracker chyba s uploadem - v DB již existuje (" + db_id + ")");
                    //smazat soubor
                    if (File.Exists(fileAdress + "upload\\" + db_id + ".bin")) {
                        File.Delete(fileAdress + "upload\\" + db_id + ".bin");
                        Log.update("Tracker smazal tracking: " + db_id);
                    }
                }
                else {
                    Log.update("Tracker chyba s uploadem: " + db_id + ".bin : " + responseInString);
                    Nastaveni.wc_upl_telemetry.UploadFileAsync(new Uri(urlClientFile + Nastaveni.verze + "/data_upload.php?hash=" + hash), fileAdress + "upload\\" + db_id + ".bin");
                }

                Nastaveni.wc_upl_telemetry.Dispose();
                return responseInString;
            }
            catch (Exception ex){
                Log.update(ex.Message);
                Nastaveni.wc_upl_telemetry.Dispose();
                return ex.ToString();
            }
        }
        
        public void rebuilTraces() {
            Log.update("Změna tras na nový formát");
            // Only files directly in the tracking folder are touched, not those in the upload
            // subfolder. Each call appends 18 zero bytes once to every such file, so running it
            // twice appends 36.
            string[] arr = Directory.GetFiles(fileAdress); //Načte všechny soubory v daném adresáři
            foreach(var file in arr) {
                Console.WriteLine(file);
                byte zero = 0;
                bw = new BinaryWriter(new FileStream(file, FileMode.Append));
                for(int i = 0; i < 18; i++) {
                    bw.Write(zero);
                }
                bw.Close();
            }
        }

        /// <summary>
        /// Returns the MD5 as uppercase hex byte pairs joined by hyphens, for example "0A-1B-…".
        /// For 16 bytes that is 32 hex digits plus 15 hyphens, 47 characters, and it is sent
        /// unencoded as the hash query value.
        /// </summary>
        public string getHash(string file) {
            using (var md5 = System.Security.Cryptography.MD5.Create()) {
                using (var stream = File.OpenRead(file)) {
                    return BitConverter.ToString(md5.ComputeHash(stream));
                }
            }
        }

        
    }
}
