/*
 * Keeps saved orders in one encrypted text file, zasilky.txt under the shared Documents folder,
 * and replays them later. UlozZakazku decrypts the whole file, appends new plain text and encrypts
 * the result again. rebuild rewrites the same text with a blank line before each later "Save"
 * header. NactiZakazku parses the entries line by line, sends the recent ones and then empties the
 * file. All three methods start by opening the file for reading, so it must already exist, and
 * each one reads and rewrites the full content rather than editing it in place.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace TB_Client
{
    class SpravceUlozenychZakazek
    {
        public void UlozZakazku(string dataKUlozeni)
        {
            Sifrovac s = new Sifrovac();
            DateTime today = DateTime.Today;
            // CreateSubKey opens the key under HKEY_CURRENT_USER, or creates it if it is missing,
            // and the handle is closed at once, so the only lasting effect is that the key exists.
            RegistryKey mykey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\TalroDex");
            mykey.Close();
            

            // načtu soubor a zjistím, jestli už je nějaká zakázka uložená.
            string stareDataBase64 = "";
            // StreamReader throws if the folder or the file is missing, and nothing is saved in
            // that case.
            using (StreamReader sr = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\SELREREX Client\\zasilky.txt"))
            {
                stareDataBase64 = sr.ReadToEnd();
            }

            string stareData = s.Decrypt(stareDataBase64);
            // The new text goes after the old plain text, and the whole result is encrypted again
            // as one block. For example, old "Save…A" plus new "Save…B" gives "Save…ASave…B". The
            // caller's text must therefore bring its own line breaks and header.
            dataKUlozeni = stareData + dataKUlozeni;

            string novaDataBase64 = s.Encrypt(dataKUlozeni);

            // This StreamWriter constructor overwrites the file, so the single encrypted string
            // replaces the previous content instead of being added to it.
            using (StreamWriter sw = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\SELREREX Client\\zasilky.txt"))
            {
                sw.Write(novaDataBase64);
            }
            Log.update("Zakázka byla uložena");
        }

        public void rebuild()
        {
            Sifrovac s = new Sifrovac();
            Zakazka z = new Zakazka();

            // načtu soubor a zjistím, jestli už je nějaká zakázka uložená.
            string stareDataBase64 = "";
            using (StreamReader sr = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\SELREREX Client\\zasilky.txt"))
            {
                stareDataBase64 = sr.ReadToEnd();
            }

            string stareData = s.Decrypt(stareDataBase64);
            // The split uses the exact Environment.NewLine sequence. If the text ends with a line
            // break, the last element is an empty string, which the loop still writes back
            // followed by a line break.
            string[] radky = stareData.Split(new string[] { Environment.NewLine }, StringSplitOptions.None); ;
            string novaData = "";
            for (int i = 0; i < radky.Length; i++)
            {
                // Every "Save" line except one at index 0 gets an extra empty line in front. For
                // example, "Save","X","Save","Y" becomes "Save\nX\n\nSave\nY\n".
                if (radky[i] == "Save" && i > 0)
                {
                    novaData +=   Environment.NewLine;
                }
                novaData += radky[i] + Environment.NewLine;
            }
            

            string novaDataBase64 = s.Encrypt(novaData);

            using (StreamWriter sw = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\SELREREX Client\\zasilky.txt"))
            {
                sw.Write(novaDataBase64);
            }
        }

        public void NactiZakazku()
        {
			
            Sifrovac s = new Sifrovac();
            Zakazka z = new Zakazka();

            // načtu soubor a zjistím, jestli už je nějaká zakázka uložená.
            string stareDataBase64 = "";
            using (StreamReader sr = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\SELREREX Client\\zasilky.txt"))
            {
                stareDataBase64 = sr.ReadToEnd();
            }
			 System.Threading.Thread.Sleep(400);
			
			
            // The loop ends through a break, or when a conversion below throws.
            bool naposled = true;
            string stareData = s.Decrypt(stareDataBase64);
            using (StringReader reader = new StringReader(stareData))
            {
                // radek tracks how the next pass starts. At 0 it reads and checks a "Save" header
                // first. At 1 the header was already taken from the hash slot, so the fields are
                // read straight away. At 2 the previous entry was the last, so the pass stops.
                int radek = 0;
                while (naposled)
                {  
                    if (radek == 0)
                    {
                        // On empty text ReadLine returns null, which is not "Save", so the loop
                        // stops and the file is still emptied below.
                        string startOfInput = reader.ReadLine();
                        if (startOfInput != "Save")
                        {
                            Log.update("Žádná uložená zakázka");
                            naposled = false;
                            break;
                        }
                    }
                    else
                    {
                        if (radek == 2)
                        {
                            Log.update("Uložena jedna zakázka ze staré verze.");
                            naposled = false;
                            break;
                        }
                        else
                        {
                            Log.update("Uloženo více zakázek ze staré verze, načítám další.");
                        }
                    }
                    Log.update("Načítám starou zakázku");

                    // Fields are read in a fixed order, one per line, so this order has to match
                    // the order in which the saved text was written. A line out of place shifts
                    // every field after it.
                    z.mestozacatek = reader.ReadLine();
                    z.mestokonec = reader.ReadLine();
                    z.naklad = reader.ReadLine();
                    z.naklad_origo = reader.ReadLine();
                    // Convert.ToInt32 returns 0 for a null line at end of input but throws on
                    // non-numeric text, which ends loading and leaves the file as it was.
                    z.zisk = Convert.ToInt32(reader.ReadLine());
                    z.vzdalenost = Convert.ToInt32(reader.ReadLine());
                    z.firmazacatek = reader.ReadLine();
                    z.firmakonec = reader.ReadLine();
                    z.pocetlitru_rozdil = Convert.ToInt32(reader.ReadLine());
                    z.pocetlitrucena_rozdil = Convert.ToInt32(reader.ReadLine());
                    z.pokuty = Convert.ToInt32(reader.ReadLine());
                    z.xp = Convert.ToInt32(reader.ReadLine());
                    z.poskozeniprivesu = Convert.ToInt32(reader.ReadLine());
                    z.zbyvajicicas = Convert.ToInt32(reader.ReadLine());
                    z.nalehavost = Convert.ToInt32(reader.ReadLine());
                    z.autopark = Convert.ToInt32(reader.ReadLine());
                    z.obtiznostvykladky = Convert.ToInt32(reader.ReadLine());
                    z.rychlazakazka = Convert.ToInt32(reader.ReadLine());
                    z.celkovyzisk = Convert.ToInt32(reader.ReadLine());
                    z.odecty = Convert.ToInt32(reader.ReadLine());
                    z.starttime = Convert.ToInt32(reader.ReadLine());
                    z.zakazkacas = Convert.ToInt32(reader.ReadLine());
                    z.truck = reader.ReadLine();
                    z.planovanavzdalenost = Convert.ToInt32(reader.ReadLine());
                    z.timestamp = Convert.ToInt32(reader.ReadLine());
                    z.ok = Convert.ToInt32(reader.ReadLine());
                    z.hra = reader.ReadLine();

                    // Convert.ToDateTime returns DateTime.MinValue for a null line, which makes
                    // the entry count as too old below.
                    DateTime time = Convert.ToDateTime(reader.ReadLine()); // čas kdy byla uložena

                    z.delivery_id = Convert.ToInt32(reader.ReadLine());
                    z.verze = reader.ReadLine();
                    z.maxSpeed = Convert.ToInt32(reader.ReadLine());
                    z.spotrebovanePalivo = Convert.ToInt32(reader.ReadLine());
                    z.verzeHry = reader.ReadLine();
                    z.vaha = reader.ReadLine();
                    z.spz_truck = reader.ReadLine();
                    z.spz_trailer = reader.ReadLine();
                    z.game_profile = reader.ReadLine();
                    z.user_id = reader.ReadLine();
                    z.planovanavzdalenostnav = Convert.ToInt32(reader.ReadLine());
                    z.startDate = Convert.ToInt32(reader.ReadLine());
                    z.scale = reader.ReadLine();

                    z.deliveryHash = reader.ReadLine();

                    if (z.deliveryHash == "Save")
                    {
                        // A "Save" header in the hash slot means another entry follows without a
                        // token line, so the loop continues with the next header already consumed.
                        radek = 1;
                    }
                    else if (string.IsNullOrEmpty(z.deliveryHash))
                    {
                        // An empty line or the end of the text after the scale means the file
                        // ended with this entry, so the next pass stops the loop.
                        radek = 2;
                    }
                    else
                    {
                        // The token is only read here, so when an entry has no token line, z keeps
                        // the token from the previous entry. The same Zakazka object is reused for
                        // every entry in the loop.
                        z.token = reader.ReadLine();
                    }
                    z.online = 2;
                    // Only whole days are compared, because the difference is taken from today's
                    // midnight. For example, an entry saved yesterday at 18:00 is 0.25 days old
                    // and is sent, while one saved two days ago at 00:00 is exactly 2.0 days old
                    // and is skipped.
                    TimeSpan time1 = DateTime.Today - time;
                    if (time1.TotalDays < 2)
                    {

                        Log.update("Zakázka je aktuální");
                        // Any return value other than 1 puts the entry into pridatDoTabulky as
                        // well.
                        int a = z.odeslat();

                        if (a != 1)
                            z.pridatDoTabulky();

                        Log.update("Z: " + z.mestozacatek + " DO: " + z.mestokonec);
                    }
                    else
                    {
                        Log.update("Zakázka je příliš stará: " + time1.TotalDays + " dny");
                        Log.update("Z: " + z.mestozacatek + " DO: " + z.mestokonec);
                    }
                    // Every entry processed adds at least half a second, so ten entries take more
                    // than five seconds.
                    System.Threading.Thread.Sleep(500);
                }
           
            }
            // The file is emptied only once every entry was read, so a failure above keeps it.
            // vymažu daný soubor
            using (StreamWriter sw = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\SELREREX Client\\zasilky.txt"))
            {
                // Writing an empty string through an overwriting StreamWriter leaves a zero-length
                // file behind.
                sw.Write("");
            }
            
            
            
        }

        /// <summary>
        /// This resolves to the same zasilky.txt path that each method builds inline.
        /// </summary>
        string addressDelivery = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\SELREREX Client\\zasilky.txt";

        
    }
}
