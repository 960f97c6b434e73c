/*
 * Turns one shared-memory telemetry snapshot into a form-field collection and keeps running
 * per-game, per-profile records in the current user's registry. zpracovacTelemetrie reads the
 * snapshot and updates the static Nastaveni fields (odometer, fuel, pause flag, job fingerprint).
 * When it sees a new job, it writes a fresh set of registry baseline values. distanceCounter then
 * adds small odometer and fuel changes onto those baselines, and hlidacPodvodu writes a "stav"
 * code into the same registry keys from patterns found in the game's log file. Registry value
 * names are built as prefix + hra + "_" + profil, so each game/profile pair keeps its own values.
 */
using System;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;
using System.Web;

namespace TB_Client
{
    /// <summary>
    /// Trieda, ktora obsahuje hlavny chod fungovania programu
    /// </summary>
    class HlidacTelemetrie
    {
        /// <summary>
        /// Opens the subkey under HKEY_CURRENT_USER, creating it if absent, once for each instance
        /// of this class; every registry read and write below goes through this key.
        /// </summary>
        private Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\TalroDex");
        public SCSSdkClient.SCSSdkTelemetry Telemetry;
        const string DefaultSharedMemoryMap = @"Local\TBTelemetry";

        /// <summary>
        /// Reads one snapshot and derives display values from it. It refreshes Nastaveni, resets
        /// the registry baselines when the job fingerprint changes, raises the speed and scale
        /// records, and returns the filled field collection.
        /// </summary>
        public NameValueCollection zpracovacTelemetrie(string nickId, SCSSdkClient.SharedMemory SharedMemory)
        {
            var data = SharedMemory.Update<SCSSdkClient.Object.SCSTelemetry>();

            // x,y updatuj bez podminky, aby se do Logu neukladaly stare souradnice
            double playerX = data.TruckValues.Positioning.TruckPosition.Position.X;
            // ToString follows the current culture, so a comma decimal separator is swapped for a
            // dot, e.g. "1234,5" becomes "1234.5"; float_x and float_y further down send the
            // unconverted text.
            string cars_x = playerX.ToString().Replace(",", ".");
            // The coordinate sent as y comes from the position's Z component, not from its Y.
            double playerY = data.TruckValues.Positioning.TruckPosition.Position.Z;
            string cars_y = playerY.ToString().Replace(",", ".");

            string head = "";
            System.Single truck_y_f = 0.0f;
            int odometr = 0;
            int truck_damage_cabin = 0;
            int truck_damage_engine = 0;
            int truck_damage_chassis = 0;
            int truck_damage_transmission = 0;
            int truck_damage_wheels = 0;

            int fuel_warning_value = 0;
            int adblue_warning_value = 0;

            // Heading is scaled by 100 and rounded to the nearest integer, e.g. 0.257 gives "26".
            head = Convert.ToInt32(data.TruckValues.Positioning.TruckPosition.Orientation.Heading * 100).ToString();
            // prevod truck speed do kmp
            int ctn = 0;
            // Negative speeds are rounded to nearest by Convert.ToInt32 while positive ones are
            // floored, e.g. -3.6 gives -4 but 3.6 gives 3.
            if (data.TruckValues.CurrentValues.DashboardValues.Speed.Kph < 0)
            {
                ctn = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.Speed.Kph);
            }
            else
                ctn = Convert.ToInt32(Math.Floor(data.TruckValues.CurrentValues.DashboardValues.Speed.Kph));
            // The unrounded float speed is kept for the speed_f field.
            truck_y_f = data.TruckValues.CurrentValues.DashboardValues.Speed.Kph;
            odometr = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.Odometer);

            adblue_warning_value = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.WarningValues.AdBlue);
            fuel_warning_value = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.WarningValues.FuelW);

            string cruiseControlSpeed = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.CruiseControlSpeed.Kph).ToString();
            string weight = "";
            // Convert.ToInt32 throws when the mass does not fit an int; weight is then empty,
            // which the OVERSIZE check below treats like no cargo.
            try
            {
                weight = Convert.ToInt32(data.JobValues.CargoValues.Mass).ToString();
            }
            catch
            {
                weight = "";
            }
            // Damage fractions become floored percentages, e.g. 0.237 gives 23.
            truck_damage_cabin = Convert.ToInt32(Math.Floor(data.TruckValues.CurrentValues.DamageValues.Cabin * 100));
            truck_damage_engine = Convert.ToInt32(Math.Floor(data.TruckValues.CurrentValues.DamageValues.Engine * 100));
            truck_damage_chassis = Convert.ToInt32(Math.Floor(data.TruckValues.CurrentValues.DamageValues.Chassis * 100));
            truck_damage_transmission = Convert.ToInt32(Math.Floor(data.TruckValues.CurrentValues.DamageValues.Transmission * 100));
            truck_damage_wheels = Convert.ToInt32(Math.Floor(data.TruckValues.CurrentValues.DamageValues.WheelsAvg * 100));
            // Falls back to "0" if the cargo damage cannot be converted.
            string cargoDamage = "0";
            try
            {
                cargoDamage = Convert.ToInt32(Math.Floor(data.JobValues.CargoValues.CargoDamage * 100)).ToString();
            }
            catch
            {
                cargoDamage = "0";
            }

            float metric = data.CommonValues.Scale;

            //*********ULOZENI AKTUALNIHO TACHO DO GLOBALNI PROMENNE***********
            Nastaveni.tachometr = odometr;

            // Fuel amount is rounded to a whole number; distanceCounter compares these integers
            // between calls.
            int actualfuel = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount);
            Nastaveni.fuelactual = actualfuel;
            //****************************************************************

            string source_city = data.JobValues.CitySource;
            string source_city_origo = data.JobValues.CitySourceId;
            string source_company = data.JobValues.CompanySource;
            string source_company_origo = data.JobValues.CompanySourceId;
            string destination_city = data.JobValues.CityDestination;
            string destination_city_origo = data.JobValues.CityDestinationId;
            string destination_company = data.JobValues.CompanyDestination;
            string destination_company_origo = data.JobValues.CompanyDestinationId;
            string cargo_origo = data.JobValues.CargoValues.Id;
            string cargo_origo_name = data.JobValues.CargoValues.Name;
            string driven = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.Odometer).ToString();
            // When a mass is reported but no destination city, all four place fields become
            // "OVERSIZE", and that text also goes into the job fingerprint and the request.
            if (destination_city == "" && (weight != "0" && weight != ""))
            {
                source_city = "OVERSIZE";
                source_company = "OVERSIZE";
                destination_city = "OVERSIZE";
                destination_company = "OVERSIZE";
            }
            // Keeps the last non-empty cargo name and its weight in Nastaveni, so they survive
            // once the job data is cleared.
            if (data.JobValues.CargoValues.Name != "")
            {
                Nastaveni.naklad_origo = data.JobValues.CargoValues.Name;
                Nastaveni.vaha = weight;
            }
            string truck_brand = data.TruckValues.ConstantsValues.Brand;
            string nav = Convert.ToInt32(data.NavigationValues.NavigationDistance).ToString();

            Sifrovac sif = new Sifrovac();// inicializace šifrovacu

            // Job fingerprint, e.g. "A~B~20000~id~brand"; a change against the stored
            // delivery_info is what marks a new job.
            Nastaveni.infoOZakazce = source_city + "~" + destination_city + "~" + weight + "~" + cargo_origo + "~" + truck_brand;
            // Requires a known profile, a non-zero odometer, a source city and no pause; pauza
            // still holds the previous call's value because it is only updated further down.
            if (Nastaveni.profil != "" && Nastaveni.tachometr != 0 && source_city != "" && Nastaveni.pauza == 0)
            {
                //*******************ZAPSANI INFO O ZAKAZCE DO REGSITRU**********************
                string delivery_info = (string)reg.GetValue("delivery_info_" + Nastaveni.hra + "_" + Nastaveni.profil);
                // A new job is recorded only if the fingerprint differs, navigation distance is
                // not "0", the first trailer slot is attached and cargo is loaded; indexing slot 0
                // assumes the trailer array is not empty.
                if (Nastaveni.infoOZakazce != delivery_info && nav != "0" && data.TrailerValues[0].Attached && data.JobValues.CargoLoaded)
                {
                    Log.update("Zapisuji delivery info");
                    string plate_truck = data.TruckValues.ConstantsValues.LicensePlateCountryId + ":" + data.TruckValues.ConstantsValues.LicensePlate;
                    string plate_trailer = "";
                    // Joins the plates of every trailer with a non-empty plate as
                    // "country:plate;"; the trailing semicolon is then cut, e.g. "A:1;B:2" for two
                    // trailers.
                    for (int i = 0; i < data.TrailerValues.Length; i++)
                    {
                        if (data.TrailerValues[i].LicensePlate != "")
                            plate_trailer = plate_trailer + data.TrailerValues[i].LicensePlateCountryId + ":" + data.TrailerValues[i].LicensePlate + ";";
                    }
                    if (plate_trailer.Length > 0)
                    {
                        plate_trailer = plate_trailer.Remove(plate_trailer.Length - 1, 1);
                    }

                    HlidacZmenyNew kontrola = new HlidacZmenyNew();
                    kontrola.startCheckSave(); // pri zmene zakazky zkontroluj, jestli se neco nezmenilo

                    // 16 bytes from a cryptographic random generator, rendered by BitConverter as
                    // hyphen-separated hex pairs ("0A-1B-..."), give each job its own hash value.
                    byte[] randomBytes = new byte[16];
                    using (var csprng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                    {
                        csprng.GetBytes(randomBytes);
                    }
                    string hash = BitConverter.ToString(randomBytes);

                    // Resets every per-job baseline: the speed record starts at the current speed,
                    // scale at "0", distance at "1", used fuel and stav at zero, and the start
                    // odometer and fuel are taken from Nastaveni.
                    reg.SetValue("speed_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(ctn.ToString()));
                    reg.SetValue("scale_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt("0"));
                    reg.SetValue("delivery_info_" + Nastaveni.hra + "_" + Nastaveni.profil, Nastaveni.infoOZakazce);
                    reg.SetValue("delivery_hash_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt(hash));
                    reg.SetValue("delivery_odo_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(Nastaveni.tachometr.ToString()));
                    reg.SetValue("delivery_startfuel_" + Nastaveni.hra + "_" + Nastaveni.profil, Nastaveni.fuelactual);
                    reg.SetValue("distance_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num("1"));
                    reg.SetValue("usedfuel_" + Nastaveni.hra + "_" + Nastaveni.profil, 0);
                    reg.SetValue("stav_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num("0"));
                    reg.SetValue("plate_truck_" + Nastaveni.hra + "_" + Nastaveni.profil, plate_truck);
                    reg.SetValue("plate_trailer_" + Nastaveni.hra + "_" + Nastaveni.profil, plate_trailer);
                    Console.WriteLine("Navigace: " + nav);
                    Log.update("Hráčova pozice: " + cars_x + " | " + cars_y);
                    Log.update("Zakázka: " + Nastaveni.infoOZakazce);
                    Log.update("Předchozí známá zakázka: " + delivery_info);
                    // Matches the distance baseline of "1"; the request sends driven - 1, so a
                    // fresh job reports 0.
                    Nastaveni.driven = 1;
                    reg.SetValue("nav_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(nav));
                    Nastaveni.wait = 0; // bez tohoto v pripade rychle zmenene zakazky by se server_date neulozil

                    // je třeba vytvořit soubor pro telemetrii
                    Log.update("Vytváří soubor pro telemetrii... (hra: " + Nastaveni.hra + ", profil: " + Nastaveni.profil + ")");
                    Telemeterie dataTel = new Telemeterie();
                    dataTel.vytvorTelemetrii(Nastaveni.hra, Nastaveni.profil);

                    // ziskani serverove casove znacky
                    try
                    {
                        // Whichever branch runs, the specific server_date gets the fetched
                        // timestamp, and the global value is also rewritten when it differs or
                        // cannot be read. If fetching fails, the last global value is copied
                        // instead, and if that also fails the specific value is left as it was.
                        classes.Server server = new classes.Server();
                        int server_date = Convert.ToInt32(server.getServerTimestamp());
                        try
                        {
                            // v registru je v poradku nastaven globalni zaznam server_date_global
                            int actual_server_date = Convert.ToInt32(sif.Decrypt_num((string)reg.GetValue("server_date_global")));
                            if (server_date != actual_server_date)
                            {
                                // casova znacka je aktualní, zapis do specificke promene
                                reg.SetValue("server_date_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(server_date.ToString()));
                                // musi se zmenit rovnez v globalni promene
                                reg.SetValue("server_date_global", sif.Encrypt_num(server_date.ToString()));
                            }
                            else
                            {
                                // jsou stejne
                                reg.SetValue("server_date_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(server_date.ToString()));
                            }
                        }
                        catch
                        {
                            // globalni promena je nenastavena nebo kodovana nespravne; zapiseme do ni a zapiseme rovnez do specificke promene
                            reg.SetValue("server_date_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(server_date.ToString()));
                            reg.SetValue("server_date_global", sif.Encrypt_num(server_date.ToString()));
                        }
                    }
                    catch
                    {
                        // nemuzeme se pripojit k serveru, zkusime zapsat minulou znamou hodnotu server_date_global do specificke
                        try
                        {
                            int actual_server_date = Convert.ToInt32(sif.Decrypt_num((string)reg.GetValue("server_date_global")));
                            reg.SetValue("server_date_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(actual_server_date.ToString()));
                        }
                        catch
                        {
                            // do specificke promene nezapisun nic
                        }

                    }
                }
            }

            // Updated on every call, whether or not a new job was recorded.
            Nastaveni.planned_nav_actual = nav;

            // svetla
            bool truck_level = data.TruckValues.CurrentValues.LightsValues.Parking;
            bool truck_light = data.TruckValues.CurrentValues.LightsValues.BeamLow;
            bool truck_light_high = data.TruckValues.CurrentValues.LightsValues.BeamHigh;
            bool truck_engine = data.TruckValues.CurrentValues.ElectricEnabled;
            bool truck_handbrake = data.TruckValues.CurrentValues.MotorValues.BrakeValues.ParkingBrake;
            bool wipers = data.TruckValues.CurrentValues.DashboardValues.Wipers;

            int[] array_damages = { truck_damage_cabin, truck_damage_engine, truck_damage_chassis, truck_damage_transmission, truck_damage_wheels };
            // Overall truck damage is the largest of the five component percentages, e.g.
            // {3,12,0,5,7} gives "12".
            string truck_damage = array_damages.Max().ToString();


            //tilt
            string trailer_tilt = "0";
            var roll = data.TruckValues.Positioning.TruckPosition.Orientation.Roll;
            // Any roll whose magnitude exceeds 0.2 sets the tilt flag.
            if (roll < -0.2 || roll > 0.2)
            {
                trailer_tilt = "1";
            }

            //fuel
            string fuel_state = "0";
            // Fuel state is 0 with no warning, 1 for a fuel warning and 2 for an AdBlue warning;
            // AdBlue is checked second, so it wins when both are on.
            if (fuel_warning_value == 1)
            {
                fuel_state = "1";
            }

            if (adblue_warning_value == 1)
            {
                fuel_state = "2";
            }

            bool isPaused = data.Paused;
            // Raises the stored speed and scale records only for a known profile and a game other
            // than "nic". Any exception while reading or decoding a record lands in the catch and
            // only gets printed.
            if (Nastaveni.profil != "" && Nastaveni.hra != "nic")
            {
                try
                {
                    //********* REKORD V RYCHLOSTI ************
                    if (Math.Abs(Convert.ToInt32(sif.Decrypt_num((string)reg.GetValue("speed_" + Nastaveni.hra + "_" + Nastaveni.profil)))) < ctn)
                    { // je vyssi
                        reg.SetValue("speed_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(ctn.ToString()));
                    }
                    //********* REKORD V METRICITE
                    if ((string)reg.GetValue("scale_" + Nastaveni.hra + "_" + Nastaveni.profil) != "")
                    {
                        // The stored scale is replaced only by a larger one; an empty stored value
                        // is reset to "0" instead.
                        if (Convert.ToDouble(sif.Decrypt((string)reg.GetValue("scale_" + Nastaveni.hra + "_" + Nastaveni.profil))) < metric) // je vysi
                            reg.SetValue("scale_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt(metric.ToString()));
                    }
                    else
                        reg.SetValue("scale_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt("0"));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    // This decode runs outside the try, so an exception thrown here leaves the
                    // method.
                    Console.WriteLine(sif.Decrypt((string)reg.GetValue("scale_" + Nastaveni.hra + "_" + Nastaveni.profil)));
                }
            }

            int pausedint = 0;
            if (isPaused)
                pausedint = 1;

            // Each boolean becomes "1" or "0" text; truck_light_off is "1" when the low beam is on
            // and is sent as lights_low.
            string truck_light_off = "0";
            if (truck_light)
                truck_light_off = "1";

            string truck_level_active = "0";
            if (truck_level)
                truck_level_active = "1";

            string truck_light_high_active = "0";
            if (truck_light_high)
                truck_light_high_active = "1";

            string truck_handbrake_active = "0";
            if (truck_handbrake)
                truck_handbrake_active = "1";

            string truck_engine_enabled = "0";
            if (truck_engine)
                truck_engine_enabled = "1";

            string trailer_wipers = "0";
            if (wipers)
                trailer_wipers = "1";

            string beacon_enabled = "0";
            bool beacon = data.TruckValues.CurrentValues.LightsValues.Beacon;
            if (beacon)
                beacon_enabled = "1";

            // ingame is "1" and game is set only when hra is "ets" or "ats"; for any other value
            // game stays empty.
            string ingame = "0";
            if (Nastaveni.hra == "ets" || Nastaveni.hra == "ats")
            {
                ingame = "1";
            }
            string game = "";
            if (Nastaveni.hra == "ets")
            {
                game = "ets";
            }
            if (Nastaveni.hra == "ats")
            {
                game = "ats";
            }

            // Stores the pause flag for the next call's job gate and for distanceCounter's skip
            // check.
            Nastaveni.pauza = pausedint;
            // Field names are the keys the request carries; values are strings taken from the
            // figures above.
            NameValueCollection reqparm = new NameValueCollection();
            reqparm["n"] = nickId;
            reqparm["id"] = Nastaveni.id;
            reqparm["x"] = cars_x;
            reqparm["y"] = cars_y;
            reqparm["speed"] = ctn.ToString();
            reqparm["odkud"] = source_city;
            reqparm["odkudF"] = source_company;
            reqparm["kam"] = destination_city;
            reqparm["kamF"] = destination_company;
            reqparm["naklad"] = cargo_origo;
            reqparm["naklad_origo"] = cargo_origo_name;
            reqparm["paused"] = pausedint.ToString();
            reqparm["truck"] = truck_brand;
            reqparm["lights_low"] = truck_light_off;
            reqparm["lights_day"] = truck_level_active;
            reqparm["lights_high"] = truck_light_high_active;
            reqparm["handbrake"] = truck_handbrake_active;
            reqparm["cruise"] = cruiseControlSpeed;
            reqparm["weight"] = weight;
            reqparm["engine"] = truck_engine_enabled;
            reqparm["damage_truck"] = truck_damage;
            reqparm["damage_truck_cabin"] = truck_damage_cabin.ToString();
            reqparm["damage_truck_engine"] = truck_damage_engine.ToString();
            reqparm["damage_truck_chassis"] = truck_damage_chassis.ToString();
            reqparm["damage_truck_transmission"] = truck_damage_transmission.ToString();
            reqparm["damage_truck_wheels"] = truck_damage_wheels.ToString();
            reqparm["damage_cargo"] = cargoDamage;
            reqparm["ingame"] = ingame;
            reqparm["game"] = game;
            reqparm["fuel"] = fuel_state;
            reqparm["distance"] = driven;
            reqparm["tilt"] = trailer_tilt;
            reqparm["beacon"] = beacon_enabled;
            reqparm["wipers"] = trailer_wipers;
            reqparm["heading"] = head.ToString();
            reqparm["truckOdometer"] = odometr.ToString();
            reqparm["spORmp"] = Nastaveni.spORmp;
            // The "test" field carries the game version.
            reqparm["test"] = data.GameVersion.ToString();
            reqparm["float_x"] = playerX.ToString();
            reqparm["float_y"] = playerY.ToString();
            reqparm["reaming_distance"] = nav;
            reqparm["speed_f"] = truck_y_f.ToString();
            reqparm["odkud_origo"] = source_city_origo;
            reqparm["kam_origo"] = destination_city_origo;
            reqparm["odkudFirma_origo"] = source_company_origo;
            reqparm["kamFirma_origo"] = destination_company_origo;
            reqparm["scale"] = metric.ToString();
            int pocet_nv = 0;
            int nv_body = 0;
            int nv_chassis = 0;
            int nv_wheels = 0;
            // Trailer damage is averaged over the trailers that have a plate, with integer
            // division, e.g. body 10 and 25 over two trailers gives 17; with no such trailers all
            // three stay 0.
            for (int i = 0; i < data.TrailerValues.Length; i++)
            {
                if (data.TrailerValues[i].LicensePlate != "")
                {
                    pocet_nv++;
                    nv_body = nv_body + Convert.ToInt32(Math.Floor(data.TrailerValues[i].DamageValues.Body * 100));
                    nv_chassis = nv_chassis + Convert.ToInt32(Math.Floor(data.TrailerValues[i].DamageValues.Chassis * 100));
                    nv_wheels = nv_wheels + Convert.ToInt32(Math.Floor(data.TrailerValues[i].DamageValues.Wheels * 100));
                }
            }
            if (pocet_nv > 0) // priradit prumer toho za navesy
            {
                nv_body = nv_body / pocet_nv;
                nv_chassis = nv_chassis / pocet_nv;
                nv_wheels = nv_wheels / pocet_nv;
            }
            int[] array_trailer = { nv_body, nv_chassis, nv_wheels };
            // Overall trailer damage is the largest of the three averages.
            string nv_all = array_trailer.Max().ToString();
            reqparm["damage_trailer"] = nv_all.ToString();
            reqparm["damage_trailer_body"] = nv_body.ToString();
            reqparm["damage_trailer_chassis"] = nv_chassis.ToString();
            reqparm["damage_trailer_wheels"] = nv_wheels.ToString();
            reqparm["adblue_max"] = data.TruckValues.ConstantsValues.CapacityValues.AdBlue.ToString();
            reqparm["adblue_actual"] = data.TruckValues.CurrentValues.DashboardValues.AdBlue.ToString();
            reqparm["fuel_max"] = data.TruckValues.ConstantsValues.CapacityValues.Fuel.ToString();
            reqparm["fuel_actual"] = data.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount.ToString();
            // Divided by 1000 and rounded, so 12400 gives "12".
            reqparm["navigation_distance"] = Math.Round(data.NavigationValues.NavigationDistance / 1000).ToString();
            reqparm["gear"] = data.TruckValues.CurrentValues.DashboardValues.GearDashboards.ToString();
            reqparm["trailer"] = pocet_nv.ToString();
            reqparm["truck_model"] = data.TruckValues.ConstantsValues.Name;
            reqparm["shifter"] = data.TruckValues.ConstantsValues.MotorValues.ShifterTypeValue.ToString();
            // Subtracts the 1 that the distance baseline starts at.
            reqparm["driven"] = (Nastaveni.driven - 1).ToString();


            return reqparm;
        }
        /// <summary>
        /// Uploads the log file with the shared client in Nastaveni.wc_upl_log. The handler logs
        /// success only when the response text contains "Success", and a separate message when the
        /// upload itself reports an error. Each call attaches a further handler to that client.
        /// </summary>
        private void sendLog()
        {
            // The upload is attempted only if the file exists at this path under the common
            // documents folder.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\SELREREX Client\log.txt";
            if (File.Exists(path))
            {
                try
                {
                    Nastaveni.wc_upl_log.UploadFileCompleted += new UploadFileCompletedEventHandler(
                    (object o, UploadFileCompletedEventArgs ea) =>
                    {
                        if (ea.Error == null) // zadna chyba
                        {
                            String response = System.Text.Encoding.UTF8.GetString(ea.Result);
                            if (response.Contains("Success"))
                            { // soubor byl ulozen
                                Log.update("Client uploadl LOG");
                            }
                            else // neco se nepovedlo
                            {
                                Log.update("Client uchyba s uploadem LOG: " + response);
                            }
                        }
                        else
                        { // nastala chyba pri uploadu
                            Log.update("Client uchyba s uploadem LOG");
                        }
                    });
                    string url = Nastaveni.url_php + "/";
                    // The URL is url_php + "/" + verze + "/data_upload.php?i=" + verze + "_" + id.
                    Nastaveni.wc_upl_log.UploadFileAsync(new Uri(url + Nastaveni.verze + "/data_upload.php?i=" + Nastaveni.verze + "_" + Nastaveni.id), path);
                    Nastaveni.wc_upl_log.Dispose();
                }
                catch (Exception ex)
                {
                    Log.update(ex.Message);
                    Nastaveni.wc_upl_log.Dispose();
                }
            }
        }



        //******** BUBEN PODVODU *************
        public void hlidacPodvodu()
        {
            // Picks the game log from the home directory for "ats" or "ets"; for any other hra it
            // returns without doing anything.
            string path = "";
            if (Nastaveni.hra == "ats")
            {
                path = Nastaveni.homedirAts + "\\American Truck Simulator\\game.log.txt";
            }
            else if (Nastaveni.hra == "ets")
            {
                path = Nastaveni.homedirEts + "\\Euro Truck Simulator 2\\game.log.txt";
            }
            else
            {
                return;
            }
            try
            {
                string content = "";
                // FileShare.ReadWrite allows reading while another process still has the log open
                // for writing.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var ts = new StreamReader(fs))
                content = ts.ReadToEnd();

                // Takes the first "warp <number>" in the log; any match other than exactly "warp
                // 1" (e.g. "warp 2" or "warp 1.5") sets stav to "3" for a known profile.
                var warp = Regex.Match(content, @"warp (\d+[.,]?\d*)");
                if (warp.Success)
                {
                    if(Nastaveni.profil != "" && Nastaveni.hra != "nic")
                    {
                        if(warp.Value != "warp 1")
                        {
                            Sifrovac sif = new Sifrovac();
                            reg.SetValue("stav_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num("3")); // jizda na warp
                        }
                    }
                }

                // Matches a locked_fps value starting with 1 to 9, so "locked_fps 0" does not
                // match. It sets stav to "11" without the profile check the warp branch has, and
                // since it runs after the warp branch it overwrites "3" when both are found.
                var lockfps = Regex.Match(content, @"locked_fps ([1-9]\d*)");
                if (lockfps.Success)
                {
                    Sifrovac sif = new Sifrovac();
                    reg.SetValue("stav_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num("11")); // FPS omezeno
                }
            }
            catch (Exception e)
            {
                Log.update(e.ToString());
            }

        }

        /// <summary>
        /// Adds small odometer increases to the per-job distance and small fuel drops to the
        /// used-fuel total. It returns early when the game or profile is unknown, when paused, or
        /// when the odometer is zero.
        /// </summary>
        public void distanceCounter()
        {
            if (Nastaveni.hra == "nic" || Nastaveni.profil == "" || Nastaveni.pauza == 1 || Nastaveni.hra == "" || Nastaveni.tachometr == 0)
            {
                return; // nejede se
            } else
            {
                try
                {
                    //*********** SPOLECNY ODOMETR ***********
                    Sifrovac sif = new Sifrovac();
                    int current_odo = Nastaveni.tachometr;
                    int last_odo = 0;
                    int compare = 0;
                    try
                    {
                        // A missing or undecodable stored odometer makes last_odo equal the
                        // current one, so the first run adds nothing.
                        last_odo = Convert.ToInt32(sif.Decrypt_num((string)reg.GetValue("odometer_last_" + Nastaveni.hra + "_" + Nastaveni.profil)));
                    } catch
                    {
                        last_odo = current_odo; // zachrana pri prvnim startu posledniho stavu (tzn. kdyz neexistuje posledni stav)
                    }
                    // Only increases of 1 to 4 units count, e.g. last 1000 and current 1003 adds
                    // 3, while 1010 is ignored; last_odo is overwritten either way.
                    if(last_odo + 5 > current_odo && current_odo > last_odo)
                    {
                        compare = (current_odo - last_odo); // odecet mezi minulym a aktualnim
                        // If the distance baseline cannot be decoded, the outer catch is reached
                        // and the odometer_last write and the fuel section are skipped.
                        int distance = Convert.ToInt32(sif.Decrypt_num((string)reg.GetValue("distance_" + Nastaveni.hra + "_" + Nastaveni.profil)));
                        compare = compare + distance;

                        reg.SetValue("distance_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(compare.ToString())); // reálný ujetý odometr
                        // Holds the running total, which the request sends minus one.
                        Nastaveni.driven = compare; // pomocí této proměnné se to pošle do telemetrie.
                    }
                    reg.SetValue("odometer_last_" + Nastaveni.hra + "_" + Nastaveni.profil, sif.Encrypt_num(current_odo.ToString())); // pro porovnavani je stale treba udavat na zacatku minuly session

                    //*********** MNOZSTVI SPOTREBOVANE NAFTY ***********
                    int actual_fuel = Nastaveni.fuelactual;
                    int fuel_last = 0; int fuel_difference = 0;
                    try
                    {
                        // A missing fuel_last value makes the cast throw, so the current fuel is
                        // used and nothing is counted this time.
                        fuel_last = (int)reg.GetValue("fuel_last_" + Nastaveni.hra + "_" + Nastaveni.profil);
                    } catch
                    {
                        fuel_last = actual_fuel; // zachrana pri prvnim nacteni dat
                    }
                    // Only drops of 1 to 4 units count, e.g. last 300 and actual 298 adds 2;
                    // refuelling or larger drops add 0.
                    if (fuel_last < actual_fuel + 5 && actual_fuel < fuel_last)
                    {
                        fuel_difference = fuel_last - actual_fuel;
                    }
                    // A missing usedfuel value throws here and reaches the outer catch before
                    // fuel_last is written.
                    int actualusedfuel = (int)reg.GetValue("usedfuel_" + Nastaveni.hra + "_" + Nastaveni.profil);
                    fuel_difference = fuel_difference + actualusedfuel;
                    reg.SetValue("usedfuel_" + Nastaveni.hra + "_" + Nastaveni.profil, fuel_difference);
                    reg.SetValue("fuel_last_" + Nastaveni.hra + "_" + Nastaveni.profil, actual_fuel);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Error: " + exc.ToString());
                }
            }
        }


    }
}
