/*
 * Tracks deliveries in a trucking game from SCS telemetry and keeps each one in a saved delivery
 * file. startTelemetry subscribes the handlers. TelemetryData stores every frame in `data` and,
 * once cargo is loaded and a trailer attached, fills in the starting values of the delivery held
 * in `actualDeliveryData`. TelemetryJobStarted either resumes a matching saved delivery through
 * JobExist or builds a new one. The public callTick reads the stored frame to add distance, fuel,
 * speed, damage and a trace to the delivery and save it, and TelemetryJobDelivered finishes and
 * files it. A remainingDeliveryTime of zero marks a delivery that has not started yet, and
 * lastDelivery stops a job that was just delivered or cancelled from starting again.
 */
using SCSSdkClient;
using SCSSdkClient.Object;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using TB_Client.classes;

namespace TB_Client
{
    class Telemetry
    {
        /// <summary>
        /// Created in startTelemetry and disposed in stopTelemetry. Every telemetry event handler
        /// in this class is attached to this instance.
        /// </summary>
        public SCSSdkTelemetry sdkTelemetry;
        /// <summary>
        /// Most recent frame, written at the end of TelemetryData. It is null from startTelemetry
        /// until the next active frame arrives. The job, fine, toll, ferry, train and delivered
        /// handlers read game values from here, not from their event arguments.
        /// </summary>
        public SCSTelemetry data;
        /// <summary>
        /// Delivery being tracked, or null when there is none. JobExist and TelemetryJobStarted
        /// replace it. It is cleared on cancel, on delivery, on a profile change, on a profile
        /// mismatch and on an odometer that Convert.ToInt32 rejects.
        /// </summary>
        public DeliveryData actualDeliveryData;
        /// <summary>
        /// Key of the last delivered or cancelled job. It joins the source and destination city and
        /// company ids, the cargo id and the delivery time into one string, and TelemetryJobStarted
        /// ignores a start whose key equals it.
        /// </summary>
        private string lastDelivery = "";
        public bool isRunning = false;
        /// <summary>
        /// Watcher started by callTick while the game is paused. It is stopped by setting alive to
        /// false on unpaused ticks and in stopTelemetry.
        /// </summary>
        private getGameProfile profileWatcher;
        /// <summary>
        /// Profile seen on the previous paused tick. When it differs from Nastaveni.gp.profile,
        /// callTick runs its profile-change branch once and then updates it.
        /// </summary>
        private string oldProfile = "";
        /// <summary>
        /// Baseline refuel amount. callTick counts a refuel only when the game's current refuel
        /// amount differs from this value, and resets it on movement, on a backward odometer and on
        /// an older save.
        /// </summary>
        private float refuelAmount;
        /// <summary>
        /// Fuel level seen on the previous tick. Zero means there is no baseline yet, so the next
        /// tick adds no consumption.
        /// </summary>
        private float fuelUsedLast;
        /// <summary>
        /// Game time of the last tick that was faster than 5 km/h. It is 0 after construction or
        /// after an older save is detected, and the refuel check needs it above 0.
        /// </summary>
        private uint lastMovingTime = 0;

        /// <summary>
        /// Clears data so that callTick returns until a fresh frame arrives, attaches every
        /// handler, reloads the delivery file list and creates a new profile watcher. The processes
        /// checker thread is resumed if it is suspended, or started if it is not running. Any error
        /// there is only logged, so telemetry still starts.
        /// </summary>
        public void startTelemetry()
        {
            Log.update("Connected to telemetry");
            data = null;
            sdkTelemetry = new SCSSdkTelemetry();
            sdkTelemetry.Data += TelemetryData;
            sdkTelemetry.JobStarted += TelemetryJobStarted;
            sdkTelemetry.JobCancelled += TelemetryJobCancelled;
            sdkTelemetry.JobDelivered += TelemetryJobDelivered;
            sdkTelemetry.RefuelStart += TelemetryRefuel;
            sdkTelemetry.RefuelEnd += TelemetryRefuelEnd;
            sdkTelemetry.RefuelPayed += TelemetryRefuelPayed;
            sdkTelemetry.Fined += TelemetryFined;
            sdkTelemetry.Tollgate += TelemetryTollgate;
            sdkTelemetry.Ferry += TelemetryFerry;
            sdkTelemetry.Train += TelemetryTrain;

            Globals.form.LoadDeliveriesFiles();
            // Cleared so that a delivery from an earlier session is not ticked until a job start
            // or a resume sets a new one.
            actualDeliveryData = null;
            profileWatcher = new getGameProfile();

            // Cleared so that callTick records a faul only from a commandForbidden value that is
            // set after this start.
            Nastaveni.commandForbidden = null;
            try
            {
                // A suspended checker (as left by stopTelemetry) is resumed rather than started,
                // because Start can only be called once on a thread.
                if (Globals.form.panelLogged.processesChecker.ThreadState == System.Threading.ThreadState.Suspended)
                {
                    Globals.form.panelLogged.processesChecker.Resume();
                    Console.WriteLine("Restume THREAD processesChecker");
                }
                else if (Globals.form.panelLogged.processesChecker.ThreadState != System.Threading.ThreadState.Running)
                {
                    Globals.form.panelLogged.processesChecker.Start();
                    Console.WriteLine("Start THREAD processesChecker");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("! Problem THREAD processesChecker");
                Log.update(" ! Problem with processes thread (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Disposes the SDK and clears commandForbidden. It suspends the processes checker only
        /// when that thread is sleeping or running, and stops the profile watcher.
        /// actualDeliveryData and data are left as they are.
        /// </summary>
        public void stopTelemetry()
        {
            Log.update("Disconnected from telemetry");
            sdkTelemetry.Dispose();
            Nastaveni.commandForbidden = null;
            if (Globals.form.panelLogged.processesChecker.ThreadState == System.Threading.ThreadState.WaitSleepJoin ||
                Globals.form.panelLogged.processesChecker.ThreadState == System.Threading.ThreadState.Running)
            {
                Globals.form.panelLogged.processesChecker.Suspend();
                Console.WriteLine("Stop THREAD processesChecker");
            }
            profileWatcher.alive = false;
        }

        public bool InvokeRequired { get; private set; }

        /// <summary>
        /// Handler for each SDK frame. When the SDK is active and not paused, a delivery is
        /// tracked, cargo is loaded, trailer 0 is attached and the delivery has not started, it
        /// captures the starting navigation distance, fuel, scale, remaining time, odometer,
        /// trailers and any missing truck or job fields. It then adds a StartDelivery event. The
        /// frame is stored in data only at the end, so reads of data inside this method see the
        /// previous frame.
        /// </summary>
        private void TelemetryData(SCSTelemetry _data, bool updated)
        {
            try
            {
                try
                {
                    // An inactive SDK returns before data is assigned, so callTick keeps working
                    // from the last active frame.
                    if (!_data.SdkActive)
                        return;
                    if (!_data.Paused && actualDeliveryData != null && _data.JobValues.CargoLoaded && _data.TrailerValues[0].Attached)
                    {
                        // Zero remaining time is the not-started marker set by
                        // TelemetryJobStarted. Once the game's remaining time is copied in below,
                        // this block no longer runs for the delivery.
                        if (actualDeliveryData.dataDecrypted.remainingDeliveryTime == 0)
                        {
                            // While distanceFromNavigation is negative and the navigation distance
                            // divided by 1000 rounds up to 0, each frame adds one to it and
                            // returns without starting. Any positive distance rounds up to at
                            // least 1. A value of −3 therefore waits at most three such frames.
                            // External contract and external market jobs skip the wait.
                            if (Math.Ceiling((double)(_data.NavigationValues.NavigationDistance / 1000)) == 0 && actualDeliveryData.dataDecrypted.distanceFromNavigation < 0 && actualDeliveryData.dataDecrypted.market != "external_contracts" && actualDeliveryData.dataDecrypted.market != "external_market")
                            {
                                actualDeliveryData.dataDecrypted.distanceFromNavigation++;
                                return;
                            }

                            // Same wait, but tested on the previous frame held in data, which must
                            // also show a zero navigation distance before the start is captured.
                            if (data.NavigationValues.NavigationDistance == 0 && actualDeliveryData.dataDecrypted.distanceFromNavigation < 0 && actualDeliveryData.dataDecrypted.market != "external_contracts" && actualDeliveryData.dataDecrypted.market != "external_market")
                            {
                                actualDeliveryData.dataDecrypted.distanceFromNavigation++;
                                return;
                            }


                            // If a StartDelivery event is already recorded, nothing is captured
                            // again and the frame is still stored below.
                            foreach (Event ev in actualDeliveryData.dataDecrypted.events)
                            {
                                if (ev.id == (int)_Event.StartDelivery)
                                {
                                    return;
                                }
                            }

                            Log.update(" - Data loaded after take delivery and connect trailer");

                            // The navigation distance is divided by 1000. A result between 0 and 1
                            // is raised to 1: a distance of 400 gives 0.4 and is stored as 1,
                            // while exactly 0 stays 0.
                            actualDeliveryData.dataDecrypted.distanceFromNavigation = _data.NavigationValues.NavigationDistance / 1000;
                            if (actualDeliveryData.dataDecrypted.distanceFromNavigation < 1 && actualDeliveryData.dataDecrypted.distanceFromNavigation > 0)
                            {
                                actualDeliveryData.dataDecrypted.distanceFromNavigation = 1;
                            }
                            // External contract and external market jobs always store 0 here,
                            // whatever the navigation reports.
                            if (actualDeliveryData.dataDecrypted.market == "external_contracts" || actualDeliveryData.dataDecrypted.market == "external_market")
                            {
                                actualDeliveryData.dataDecrypted.distanceFromNavigation = 0;
                            }
                            // Starting fuel is capped at tank capacity: a reading of 410 with a
                            // capacity of 400 stores 400.
                            actualDeliveryData.dataDecrypted.fuel = _data.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount;
                            if (_data.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount > _data.TruckValues.ConstantsValues.CapacityValues.Fuel)
                                actualDeliveryData.dataDecrypted.fuel = _data.TruckValues.ConstantsValues.CapacityValues.Fuel;
                            actualDeliveryData.dataDecrypted.scale = _data.CommonValues.Scale;
                            // From here on remainingDeliveryTime is nonzero. That marks the
                            // delivery as started for callTick and for the fine, toll, ferry and
                            // train handlers.
                            actualDeliveryData.dataDecrypted.remainingDeliveryTime = _data.JobValues.RemainingDeliveryTime.Value;
                            actualDeliveryData.dataDecrypted.odometerLast = _data.TruckValues.CurrentValues.DashboardValues.Odometer;

                            // Iterates the trailers of the previous frame in data. It stops at the
                            // first trailer whose plate and country id are both empty, so only the
                            // leading trailers with plate data are added.
                            foreach (SCSTelemetry.Trailer _trailer in data.TrailerValues)
                            {
                                if (_trailer.LicensePlateCountryId == "" && _trailer.LicensePlate == "")
                                    break;
                                Trailer trailer = new Trailer();
                                trailer.Id = _trailer.Id;
                                trailer.LicensePlate = _trailer.LicensePlate;
                                trailer.LicensePlateCountry = _trailer.LicensePlateCountry;
                                trailer.LicensePlateCountryId = _trailer.LicensePlateCountryId;
                                actualDeliveryData.trailers.Add(trailer);
                            }

                            //############
                            if (actualDeliveryData.truck.Id == null || actualDeliveryData.truck.Id == "")
                                actualDeliveryData.truck.Id = data.TruckValues.ConstantsValues.Id;

                            // Each truck, job and public field is filled from the game only while
                            // it is null or empty, so values captured at job start are kept.
                            // callTick repeats the same backfill on every started tick.
                            if (actualDeliveryData.truck.BrandId == null || actualDeliveryData.truck.BrandId == "")
                                actualDeliveryData.truck.BrandId = data.TruckValues.ConstantsValues.BrandId;

                            if (actualDeliveryData.truck.Brand == null || actualDeliveryData.truck.Brand == "")
                                actualDeliveryData.truck.Brand = data.TruckValues.ConstantsValues.Brand;

                            if (actualDeliveryData.truck.Name == null || actualDeliveryData.truck.Name == "")
                                actualDeliveryData.truck.Name = data.TruckValues.ConstantsValues.Name;

                            if (actualDeliveryData.truck.LicensePlate == null || actualDeliveryData.truck.LicensePlate == "")
                                actualDeliveryData.truck.LicensePlate = data.TruckValues.ConstantsValues.LicensePlate;

                            if (actualDeliveryData.truck.LicensePlateCountry == null || actualDeliveryData.truck.LicensePlateCountry == "")
                                actualDeliveryData.truck.LicensePlateCountry = data.TruckValues.ConstantsValues.LicensePlateCountry;

                            if (actualDeliveryData.truck.LicensePlateCountryId == null || actualDeliveryData.truck.LicensePlateCountryId == "")
                                actualDeliveryData.truck.LicensePlateCountryId = data.TruckValues.ConstantsValues.LicensePlateCountryId;

                            if (actualDeliveryData.dataDecrypted.citySource == null || actualDeliveryData.dataDecrypted.citySource == "")
                                actualDeliveryData.dataDecrypted.citySource = data.JobValues.CitySource;

                            if (actualDeliveryData.dataDecrypted.citySourceId == null || actualDeliveryData.dataDecrypted.citySourceId == "")
                                actualDeliveryData.dataDecrypted.citySourceId = data.JobValues.CitySourceId;

                            if (actualDeliveryData.dataDecrypted.companySource == null || actualDeliveryData.dataDecrypted.companySource == "")
                                actualDeliveryData.dataDecrypted.companySource = data.JobValues.CompanySource;

                            if (actualDeliveryData.dataDecrypted.companySourceId == null || actualDeliveryData.dataDecrypted.companySourceId == "")
                                actualDeliveryData.dataDecrypted.companySourceId = data.JobValues.CompanySourceId;

                            if (actualDeliveryData.dataDecrypted.cityDestination == null || actualDeliveryData.dataDecrypted.cityDestination == "")
                                actualDeliveryData.dataDecrypted.cityDestination = data.JobValues.CityDestination;

                            if (actualDeliveryData.dataDecrypted.cityDestinationId == null || actualDeliveryData.dataDecrypted.cityDestinationId == "")
                                actualDeliveryData.dataDecrypted.cityDestinationId = data.JobValues.CityDestinationId;

                            if (actualDeliveryData.dataDecrypted.companyDestination == null || actualDeliveryData.dataDecrypted.companyDestination == "")
                                actualDeliveryData.dataDecrypted.companyDestination = data.JobValues.CompanyDestination;

                            if (actualDeliveryData.dataDecrypted.companyDestinationId == null || actualDeliveryData.dataDecrypted.companyDestinationId == "")
                                actualDeliveryData.dataDecrypted.companyDestinationId = data.JobValues.CompanyDestinationId;

                            if (actualDeliveryData.dataDecrypted.cargo == null || actualDeliveryData.dataDecrypted.cargo == "")
                                actualDeliveryData.dataDecrypted.cargo = data.JobValues.CargoValues.Name;

                            if (actualDeliveryData.dataDecrypted.cargoId == null || actualDeliveryData.dataDecrypted.cargoId == "")
                                actualDeliveryData.dataDecrypted.cargoId = data.JobValues.CargoValues.Id;

                            if (actualDeliveryData.dataDecrypted.market == null || actualDeliveryData.dataDecrypted.market == "")
                                actualDeliveryData.dataDecrypted.market = data.JobValues.Market.ToString();

                            if (actualDeliveryData.delivery.cargo == null || actualDeliveryData.delivery.cargo == "")
                                actualDeliveryData.delivery.cargo = data.JobValues.CargoValues.Name;

                            if (actualDeliveryData.delivery.citySource == null || actualDeliveryData.delivery.citySource == "")
                                actualDeliveryData.delivery.citySource = data.JobValues.CitySource;

                            if (actualDeliveryData.delivery.companySource == null || actualDeliveryData.delivery.companySource == "")
                                actualDeliveryData.delivery.companySource = data.JobValues.CompanySource;

                            if (actualDeliveryData.delivery.cityDestination == null || actualDeliveryData.delivery.cityDestination == "")
                                actualDeliveryData.delivery.cityDestination = data.JobValues.CityDestination;

                            if (actualDeliveryData.delivery.companyDestination == null || actualDeliveryData.delivery.companyDestination == "")
                                actualDeliveryData.delivery.companyDestination = data.JobValues.CompanyDestination;
                            //#############

                            Console.WriteLine(" -- started -- ");
                            Console.WriteLine("  - Planned nav: " + actualDeliveryData.dataDecrypted.distanceFromNavigation);
                            Console.WriteLine("  - Planned sav: " + actualDeliveryData.dataDecrypted.distanceFromPlanned);
                            Console.WriteLine("  - Odometer: " + actualDeliveryData.dataDecrypted.odometerLast);
                            Console.WriteLine("  - Fuel: " + actualDeliveryData.dataDecrypted.fuel);
                            Console.WriteLine("  - Reaming time: " + actualDeliveryData.dataDecrypted.remainingDeliveryTime);
                            Console.WriteLine("  - Scale: " + actualDeliveryData.dataDecrypted.scale);

                            // The StartDelivery event takes the truck's X into x and Z into y.
                            // callTick later ignores refuels made within 10 units of this
                            // position.
                            Event startEvent = new Event();
                            startEvent.id = (int)_Event.StartDelivery;
                            // Unix time in seconds, rounded to the nearest whole second by
                            // Convert.ToInt32. The same formula stamps every event and trace point
                            // in this class.
                            startEvent.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
                            startEvent.x = _data.TruckValues.Positioning.TruckPosition.Position.X;
                            startEvent.y = _data.TruckValues.Positioning.TruckPosition.Position.Z;

                            // Shows the delivery as in work in the form, together with the
                            // navigation distance captured above.
                            Globals.form.SetInWork(actualDeliveryData.dataDecrypted.deliveryId, true);
                            Globals.form.SetPlannedNav(actualDeliveryData.dataDecrypted.deliveryId, actualDeliveryData.dataDecrypted.distanceFromNavigation);

                            actualDeliveryData.dataDecrypted.events.Add(startEvent);
                            // TelemetryJobStarted resets Nastaveni.serveDate to 0, and callTick
                            // copies it into startDate once it becomes nonzero.
                            new Server().getServerDate();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any error during the start capture is logged, and the frame is still stored
                    // below.
                    Log.update(ex.Message);
                }

                // Assigned after the capture, so every read of data above saw the previous frame.
                data = _data;
            }
            catch (Exception)
            {
                // Reached only by an exception outside the inner try/catch; the SDK is then told
                // to resume.
                sdkTelemetry.resume();
            }
        }

        /// <summary>
        /// Looks for a saved delivery file that matches the current job on profile, user, delivery
        /// time, source and destination city and company ids, cargo id, truck id and market. Each
        /// file is loaded into actualDeliveryData in turn. On a match the delivery stays there, the
        /// fuel baseline is reset, the form shows it as saving and the method returns true. With no
        /// match, actualDeliveryData ends up null. A file that fails to load is deleted.
        /// </summary>
        private bool JobExist()
        {
            int jobExist = 0;
            // Takes the current refuel amount as the baseline, so a refuel made before the resume
            // is not counted by callTick.
            refuelAmount = data.GamePlay.RefuelEvent.Amount;
            foreach (string file in Globals.form.filesDeliveriesMe)
            {
                try
                {
                    string textFile = File.ReadAllText(file);
                    // Overwrites actualDeliveryData for each file examined, so during the scan it
                    // never holds the delivery that was tracked before.
                    actualDeliveryData = new DeliveryFunctions().LoadFile(Path.GetFileNameWithoutExtension(file), textFile);
                    if (actualDeliveryData.dataDecrypted.profile == Nastaveni.gp.profile && 
                        actualDeliveryData.dataDecrypted.userId == Nastaveni.userId &&
                        actualDeliveryData.dataDecrypted.deliveryUint == data.JobValues.DeliveryTime.Value &&
                        actualDeliveryData.dataDecrypted.citySourceId == data.JobValues.CitySourceId &&
                        actualDeliveryData.dataDecrypted.cityDestinationId == data.JobValues.CityDestinationId &&
                        actualDeliveryData.dataDecrypted.companySourceId == data.JobValues.CompanySourceId &&
                        actualDeliveryData.dataDecrypted.companyDestinationId == data.JobValues.CompanyDestinationId &&
                        actualDeliveryData.dataDecrypted.cargoId == data.JobValues.CargoValues.Id &&
                        actualDeliveryData.truck.Id == data.TruckValues.ConstantsValues.Id)
                    {
                        // The market is compared only after all other fields match. A job with the
                        // same ids but a different market is not treated as a match, and the scan
                        // moves on to the next file.
                        if(actualDeliveryData.dataDecrypted.market == data.JobValues.Market.ToString())
                        {
                            // A deliveryId is Unix seconds and so positive. The check below
                            // therefore treats 0 as not found.
                            jobExist = actualDeliveryData.dataDecrypted.deliveryId;
                            break;
                        }       
                    }
                }
                catch (Exception ex)
                {
                    // A file that cannot be read or parsed, or that throws during the comparison,
                    // is deleted so it does not fail again on every later scan. If the delete also
                    // fails, the path and the error are logged for manual removal.
                    Log.update(" - Loading delivery file failed");
                    Log.update("  - Error: " + ex.ToString());
                    try
                    {
                        Log.update("  - Remove " + Path.GetFileNameWithoutExtension(file));
                        File.Delete(file);
                    }
                    catch (Exception deleteError)
                    {
                        Log.update("   - Removing delivery file failed. Try to remove it manually.");
                        Log.update("Path: " + file);
                        Log.update("Error: " + deleteError.ToString());
                    }
                }
            }

            if (jobExist > 0)
            {
                try
                {
                    // The console update has its own catch, so a failure in the UI does not stop
                    // the resume.
                    Globals.form.panelLogged.admin.txtConsole.Text += " - CONTINUE " + actualDeliveryData.dataDecrypted.deliveryId.ToString() + Environment.NewLine;
                }
                catch { }

                // Zero makes callTick skip consumption on the first tick after a resume, since
                // there is no earlier fuel level for this session.
                fuelUsedLast = 0;
                Globals.form.SetStatusDelivery(actualDeliveryData.dataDecrypted.deliveryId, (int)_StatusDelivery.StartSavingFile, (int)_DeliveryReturnable.Default);
                return true;
            }
            else
            {
                actualDeliveryData = null;
                return false;
            }
        }

        /// <summary>
        /// Handler for the SDK job start. It first checks that a game and a profile are set, that
        /// the job does not equal lastDelivery and that Convert.ToInt32 accepts the odometer. It
        /// then resumes a matching saved delivery through JobExist, or builds a new DeliveryData
        /// from the frame in data. A new delivery gets a random hash, a Unix-time id and the
        /// not-started marker, reads its fuel totals from a decrypted copy of the autosave, and is
        /// saved and listed in the form.
        /// </summary>
        private void TelemetryJobStarted(object sender, EventArgs e)
        {
            // The values "nic" and empty string are treated as no game, and the event is ignored.
            if (Nastaveni.hra == "nic" || Nastaveni.hra == "")
            {
                Log.update("! Telemetry job started event fired, but game is not running.");
                return;
            }

            if (Nastaveni.gp.profile == "")
            {
                return;
            }

            // Rebuilds the lastDelivery key from the current job. With ids a, b, c, d, cargo e and
            // delivery time 100 the key is "abcde100". An equal key means this job was just
            // delivered or cancelled and must not start again.
            if (lastDelivery == (data.JobValues.CitySourceId + data.JobValues.CityDestinationId + data.JobValues.CompanySourceId + data.JobValues.CompanyDestinationId + data.JobValues.CargoValues.Id + data.JobValues.DeliveryTime.Value.ToString()))
            {
                Log.update("! Telemetry job started event fired, but delivery finished before.");
                return;
            }

            try
            {
                // Convert.ToInt32 throws OverflowException for NaN or for a value outside the
                // Int32 range, and such an odometer aborts the start. The converted value itself
                // is discarded.
                Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.Odometer);
            }
            catch (Exception)
            {
                Log.update("! Telemetry job started event fired, but abnormal odometer value, delivery not start/continue");
                return;
            }

            // Resetting to "-" makes callTick query the multiplayer server again on its next
            // unpaused tick when multiplayer is enabled.
            Nastaveni.serverConnected = "-";
            if (JobExist())
            {
                Log.update("- Delivery exist, continue " + actualDeliveryData.dataDecrypted.timestamp + " (" + actualDeliveryData.dataDecrypted.citySourceId + " > " + actualDeliveryData.dataDecrypted.cityDestinationId + ")");
                return;
            }

            // Unix seconds serve as the delivery id, the file name and the timestamp. Two starts
            // in the same second get the same id, which is why an existing file with that id is
            // deleted next.
            int deliveryId = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);

            Log.update("- Starting delivery " + deliveryId + " (" + data.JobValues.Market.ToString() + " : " + data.JobValues.CitySourceId + " > " + data.JobValues.CityDestinationId + ")");

            if (File.Exists(Nastaveni.folderDeliveries + @"\" + deliveryId + ".tb"))
            {
                Log.update(" - Delivery started, but exist - delete old file - " + deliveryId);
                File.Delete(Nastaveni.folderDeliveries + @"\" + deliveryId + ".tb");
            }

            // New baselines: the current refuel amount is not counted as a refuel, and zero means
            // there is no previous fuel level yet.
            refuelAmount = data.GamePlay.RefuelEvent.Amount;
            fuelUsedLast = 0;

            actualDeliveryData = new DeliveryData();

            actualDeliveryData.userId = Nastaveni.userId;

            //Truck
            actualDeliveryData.truck = new Truck();
            actualDeliveryData.truck.Id = data.TruckValues.ConstantsValues.Id;
            actualDeliveryData.truck.BrandId = data.TruckValues.ConstantsValues.BrandId;
            actualDeliveryData.truck.Brand = data.TruckValues.ConstantsValues.Brand;
            actualDeliveryData.truck.Name = data.TruckValues.ConstantsValues.Name;
            actualDeliveryData.truck.LicensePlate = data.TruckValues.ConstantsValues.LicensePlate;
            actualDeliveryData.truck.LicensePlateCountry = data.TruckValues.ConstantsValues.LicensePlateCountry;
            actualDeliveryData.truck.LicensePlateCountryId = data.TruckValues.ConstantsValues.LicensePlateCountryId;


            //Delivery public
            actualDeliveryData.delivery = new DeliveryPublic();
            actualDeliveryData.delivery.cargo = data.JobValues.CargoValues.Name;
            actualDeliveryData.delivery.citySource = data.JobValues.CitySource;
            actualDeliveryData.delivery.companySource = data.JobValues.CompanySource;
            actualDeliveryData.delivery.cityDestination = data.JobValues.CityDestination;
            actualDeliveryData.delivery.companyDestination = data.JobValues.CompanyDestination;

            // token
            var byteArray = new byte[16];
            // Sixteen random bytes become the delivery hash. BitConverter.ToString writes them as
            // 32 hex digits in pairs joined by 15 hyphens, 47 characters in all, such as
            // "0A-FF-…".
            using (var randomNumberGenerator = new RNGCryptoServiceProvider())
            {
                randomNumberGenerator.GetBytes(byteArray);
            }

            // Detail
            actualDeliveryData.dataDecrypted = new DeliveryDetail();
            actualDeliveryData.dataDecrypted.profile = Nastaveni.gp.profile;
            actualDeliveryData.delivery.profile = Nastaveni.gp.profile;
            actualDeliveryData.dataDecrypted.hash = BitConverter.ToString(byteArray);
            // Cleared so that startDate is taken only from a server date that is set after this
            // start.
            Nastaveni.serveDate = 0;
            actualDeliveryData.dataDecrypted.deliveryId = deliveryId;
            actualDeliveryData.dataDecrypted.deliveryUint = data.JobValues.DeliveryTime.Value;
            actualDeliveryData.dataDecrypted.timestamp = deliveryId;
            actualDeliveryData.dataDecrypted.userId = Nastaveni.userId;
            // The frame's game sets both Nastaveni.hra and gameId. Any other game is logged and
            // returns before anything is saved or shown in the form.
            if (data.Game == SCSGame.Ets2)
            {
                Nastaveni.hra = "ets";
                actualDeliveryData.dataDecrypted.gameId = (int)_Game.Ets2;
            }
            else if (data.Game == SCSGame.Ats)
            {
                Nastaveni.hra = "ats";
                actualDeliveryData.dataDecrypted.gameId = (int)_Game.Ats;
            }
            else
            {
                Log.update("! Telemetry not detect game right");
                return;
            }

            // Scale 0 lets the first tick's value replace it as the maximum. clean stays true
            // until callTick records the first speed violation.
            actualDeliveryData.dataDecrypted.scale = 0;
            actualDeliveryData.dataDecrypted.clean = true;
            // The planned distance has a minimum of 1: a planned distance of 0 or 0.5 is stored as
            // 1.
            actualDeliveryData.dataDecrypted.distanceFromPlanned = data.JobValues.PlannedDistanceKm;
            if (actualDeliveryData.dataDecrypted.distanceFromPlanned < 1)
            {
                actualDeliveryData.dataDecrypted.distanceFromPlanned = 1;
            }

            actualDeliveryData.dataDecrypted.odometerLast = data.TruckValues.CurrentValues.DashboardValues.Odometer;
            // remains starts at 0, and callTick overwrites it with the navigation distance on
            // every started tick.
            actualDeliveryData.dataDecrypted.remains = 0;
            actualDeliveryData.dataDecrypted.versionCL = Nastaveni.verze + "." + Nastaveni.verzeBuild;
            if (Nastaveni.hra == "ets")
            {
                actualDeliveryData.dataDecrypted.versionGame = Nastaveni.verzeEts;
            }
            if (Nastaveni.hra == "ats")
            {
                actualDeliveryData.dataDecrypted.versionGame = Nastaveni.verzeAts;
            }
            actualDeliveryData.dataDecrypted.citySource = data.JobValues.CitySource;
            actualDeliveryData.dataDecrypted.citySourceId = data.JobValues.CitySourceId;
            actualDeliveryData.dataDecrypted.companySource = data.JobValues.CompanySource;
            actualDeliveryData.dataDecrypted.companySourceId = data.JobValues.CompanySourceId;
            actualDeliveryData.dataDecrypted.cityDestination = data.JobValues.CityDestination;
            actualDeliveryData.dataDecrypted.cityDestinationId = data.JobValues.CityDestinationId;
            actualDeliveryData.dataDecrypted.companyDestination = data.JobValues.CompanyDestination;
            actualDeliveryData.dataDecrypted.companyDestinationId = data.JobValues.CompanyDestinationId;
            actualDeliveryData.dataDecrypted.cargo = data.JobValues.CargoValues.Name;
            actualDeliveryData.dataDecrypted.cargoId = data.JobValues.CargoValues.Id;
            actualDeliveryData.dataDecrypted.cargoDamage = 0;
            actualDeliveryData.dataDecrypted.cargoMass = data.JobValues.CargoValues.Mass;
            actualDeliveryData.dataDecrypted.market = data.JobValues.Market.ToString();
            actualDeliveryData.dataDecrypted.specialJob = data.JobValues.SpecialJob;
            // Zero is the not-started marker. TelemetryData replaces it with the game's remaining
            // time once cargo is loaded and the trailer attached.
            actualDeliveryData.dataDecrypted.remainingDeliveryTime = 0;
            actualDeliveryData.dataDecrypted.deliveryTime = (int)data.JobValues.DeliveryTime.Value;
            // Stays null until TelemetryJobDelivered fills it in.
            actualDeliveryData.dataDecrypted.delivered = null;

            // The first event is ActualDelivery, stamped with the delivery id as its timestamp.
            Event ev = new Event();
            ev.id = (int)_Event.ActualDelivery;
            ev.timestamp = deliveryId;
            actualDeliveryData.dataDecrypted.events.Add(ev);
            actualDeliveryData.trace = new List<Trace>();

            // Uses the default autosave under the profile save path. For the profile that matches
            // the hex constant marked VTC.World, the method waits one second, copies the newest
            // file in the tpa folder under local application data and uses that copy instead.
            string autoSavePath = Nastaveni.gp.savePath + @"autosave\game.sii";
            if (Nastaveni.gp.profileHex == "5654432E576F726C64") //VTC.World
            {
                Log.update("  - Load VTC.World profile: " + autoSavePath);
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\VTCWorld\tpa";
                Thread.Sleep(1000);
                if (Directory.Exists(path))
                {
                    DirectoryInfo info = new DirectoryInfo(path);
                    // Sorted by last write time in ascending order, so the last element is the
                    // newest file.
                    var files = info.GetFiles().OrderBy(p => p.LastWriteTime).ToArray();
                    if (files.Length > 0)
                    {
                        try
                        {
                            autoSavePath = files[files.Length - 1].FullName;
                            Log.update("   - Use last file: " + autoSavePath);
                            File.Copy(autoSavePath, Nastaveni.documents + "game_start_vtc.world.sii", true);
                            autoSavePath = Nastaveni.documents + "game_start_vtc.world.sii";
                        }
                        catch
                        {
                            Log.update("    - Error with copy VTC.World end file");
                        }
                    }
                }
                else
                {
                    Log.update("  - VTC.World tpa folder not exist");
                }
            }

            if (File.Exists(autoSavePath))
            {
                try
                {
                    // The old output is removed first, so a stale copy from an earlier delivery is
                    // not left in place of this one.
                    if (File.Exists(Nastaveni.documents + "game_start.sii"))
                    {
                        File.Delete(Nastaveni.documents + "game_start.sii");
                    }
                }
                catch { }
                try
                {
                    // desifruj writes the decrypted save to game_start.sii. A return of -1 is
                    // treated as failure and any other value as success.
                    int i = new Desifrator().desifruj(autoSavePath, Nastaveni.documents + "game_start.sii");
                    if (i != -1)
                    {
                        Log.update("   - Decrypt start ok");
                        string[] readText = File.ReadAllLines(Nastaveni.documents + "game_start.sii");
                        // Scans for total_fuel_litres and total_fuel_price, and stops at the first
                        // total_fuel_price line.
                        for (int iRow = 0; iRow < readText.Length; iRow++)
                        {
                            if (readText[iRow].Contains("total_fuel_litres:"))
                            {
                                // The regex takes the first run of digits, which may include a dot
                                // and more digits. A line ending in 1234 stores 1234. A match such
                                // as "12.5" makes Convert.ToInt32 throw a FormatException, which
                                // the catch below logs.
                                actualDeliveryData.dataDecrypted.total_fuel_litres = Convert.ToInt32(Regex.Match(readText[iRow], @"\d+\.*\d*").Value);
                            }
                            else if (readText[iRow].Contains("total_fuel_price:"))
                            {
                                actualDeliveryData.dataDecrypted.total_fuel_price = Convert.ToInt32(Regex.Match(readText[iRow], @"\d+\.*\d*").Value);
                                break;
                            }
                        }
                    }
                    else
                    {
                        Log.update("   - Decrypt start error. (" + i + ")");
                    }
                }
                catch
                {
                    Log.update("   - Error with start decrypting file game.sii");
                }
            }
            else
            {
                Log.update("  - File for start decrypt not exist");
            }

            // Only a successful save adds the delivery to the form, with distance 0 and the
            // planned distance. It also marks the delivery as saving and reloads the file list.
            if (new DeliveryFunctions().SaveFile(actualDeliveryData))
            {
                Globals.form.AddDelivery(actualDeliveryData.dataDecrypted.deliveryId, actualDeliveryData.dataDecrypted.gameId, actualDeliveryData.dataDecrypted.profile, actualDeliveryData.dataDecrypted.cargo, actualDeliveryData.dataDecrypted.citySource, actualDeliveryData.dataDecrypted.cityDestination, 0, actualDeliveryData.dataDecrypted.distanceFromPlanned, actualDeliveryData.dataDecrypted.maxSpeedKph, actualDeliveryData.dataDecrypted.market);

                Globals.form.SetPlannedSave(actualDeliveryData.dataDecrypted.deliveryId, actualDeliveryData.dataDecrypted.distanceFromPlanned);
                Globals.form.SetStatusDelivery(actualDeliveryData.dataDecrypted.deliveryId, (int)_StatusDelivery.StartSavingFile, (int)_DeliveryReturnable.Default);
                Globals.form.LoadDeliveriesFiles();
            }
        }

        /// <summary>
        /// Handler for a cancelled job. It does nothing when no delivery is tracked. Otherwise it
        /// marks the delivery cancelled, deletes its file, reports the job to the server, stores
        /// its key in lastDelivery so a start event for the same job is ignored, clears the
        /// delivery and reloads the list.
        /// </summary>
        private void TelemetryJobCancelled(object sender, EventArgs e)
        {
            if (actualDeliveryData == null)
            {
                return;
            }
            Log.update("- Cancelled " + actualDeliveryData.dataDecrypted.deliveryId);
            Globals.form.SetStatusDelivery(actualDeliveryData.dataDecrypted.deliveryId, (int)_StatusDelivery.Canceled, (int)_DeliveryReturnable.Default);

            if (File.Exists(Nastaveni.folderDeliveries + @"\" + actualDeliveryData.dataDecrypted.deliveryId + ".tb"))
            {
                File.Delete(Nastaveni.folderDeliveries + @"\" + actualDeliveryData.dataDecrypted.deliveryId + ".tb");
            }

            new Server().cancelJob(actualDeliveryData.dataDecrypted.userId, actualDeliveryData.dataDecrypted.citySourceId,
                actualDeliveryData.dataDecrypted.cityDestinationId, actualDeliveryData.dataDecrypted.companySourceId,
                actualDeliveryData.dataDecrypted.companyDestinationId, actualDeliveryData.dataDecrypted.cargoId,
                actualDeliveryData.truck.Id, actualDeliveryData.dataDecrypted.cargoMass);
            // The key uses the stored deliveryTime, which TelemetryJobStarted copied from
            // DeliveryTime.Value. For the same job this gives the same string that
            // TelemetryJobStarted builds.
            lastDelivery = (actualDeliveryData.dataDecrypted.citySourceId + actualDeliveryData.dataDecrypted.cityDestinationId + actualDeliveryData.dataDecrypted.companySourceId + actualDeliveryData.dataDecrypted.companyDestinationId + actualDeliveryData.dataDecrypted.cargoId + actualDeliveryData.dataDecrypted.deliveryTime.ToString());
            actualDeliveryData = null;
            Globals.form.LoadDeliveriesFiles();
        }

        /// <summary>
        /// Handler for a delivered job. It detaches the delivery from actualDeliveryData at once so
        /// callTick stops picking it up, and guards against a second run through
        /// Nastaveni.delivering. It fills a Delivered record from the frame, adds a FinishDelivery
        /// event and saves. It then waits for a new autosave, decrypts it to read the fuel totals
        /// and the delivery log entry, and saves again. Finally it moves the file to the errors
        /// folder when no distance was driven, or to the delivered folder otherwise, and uploads
        /// when online.
        /// </summary>
        private void TelemetryJobDelivered(object sender, EventArgs e)
        {
            // A delivery id already in Nastaveni.delivering is being finished, so a repeated event
            // returns here. A null data also returns, because every value below comes from the
            // frame.
            if (actualDeliveryData == null || Nastaveni.delivering.Contains(actualDeliveryData.dataDecrypted.deliveryId) ||  data == null)
            {
                return;
            }

            // Local copies keep this delivery and this frame for the whole method.
            // actualDeliveryData is cleared and data may be replaced while the method waits below.
            DeliveryData deliveredData = actualDeliveryData;
            actualDeliveryData = null;
            SCSTelemetry deliveredDataSCS = data;
            // Entering the id here makes a repeated delivered event return early, and stops
            // callTick from saving this delivery until it is removed at the end.
            Nastaveni.delivering.Add(deliveredData.dataDecrypted.deliveryId);

            Log.update("- Delivered " + deliveredData.dataDecrypted.deliveryId);
            Globals.form.SetStatusDelivery(deliveredData.dataDecrypted.deliveryId, (int)_StatusDelivery.Delivered, (int)_DeliveryReturnable.Default);
            deliveredData.dataDecrypted.delivered = new Delivered();
            deliveredData.dataDecrypted.delivered.timestamp =
                Convert.ToInt32(
                    (DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
            deliveredData.dataDecrypted.delivered.versionCL = Nastaveni.verze + "." + Nastaveni.verzeBuild;
            deliveredData.dataDecrypted.delivered.fuel = deliveredDataSCS.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount;

            deliveredData.dataDecrypted.delivered.distanceKmInGame = deliveredDataSCS.GamePlay.JobDelivered.DistanceKm;
            deliveredData.dataDecrypted.delivered.distanceKmInClient = deliveredData.dataDecrypted.drivenKm;
            deliveredData.dataDecrypted.delivered.earnedXp = deliveredDataSCS.GamePlay.JobDelivered.EarnedXp;
            deliveredData.dataDecrypted.delivered.autoLoaded = deliveredDataSCS.GamePlay.JobDelivered.AutoLoaded;
            deliveredData.dataDecrypted.delivered.autoParked =  deliveredDataSCS.GamePlay.JobDelivered.AutoParked;
            // The damage fraction becomes a floored whole percent: 0.127 gives 12.
            deliveredData.dataDecrypted.delivered.cargoDamage = Convert.ToInt32(Math.Floor(deliveredDataSCS.GamePlay.JobDelivered.CargoDamage * 100));
            deliveredData.dataDecrypted.delivered.revenue = deliveredDataSCS.GamePlay.JobDelivered.Revenue;
            deliveredData.dataDecrypted.delivered.started = deliveredDataSCS.GamePlay.JobDelivered.Started;
            deliveredData.dataDecrypted.delivered.startedBackup = deliveredDataSCS.GamePlay.JobDelivered.StartedBackup;
            deliveredData.dataDecrypted.delivered.finished = deliveredDataSCS.GamePlay.JobDelivered.Finished;
            deliveredData.dataDecrypted.delivered.deliveryTime = deliveredDataSCS.GamePlay.JobDelivered.DeliveryTime;



            // Stored so that a start event for the same job, which may follow the delivery, is
            // ignored.
            lastDelivery = (deliveredData.dataDecrypted.citySourceId + deliveredData.dataDecrypted.cityDestinationId +
                             deliveredData.dataDecrypted.companySourceId + deliveredData.dataDecrypted.companyDestinationId + deliveredData.dataDecrypted.cargoId + deliveredData.dataDecrypted.deliveryTime.ToString());

            if (Nastaveni.hra == "ets")
            {
                deliveredData.dataDecrypted.delivered.versionGame = Nastaveni.verzeEts;
            }
            if (Nastaveni.hra == "ats")
            {
                deliveredData.dataDecrypted.delivered.versionGame = Nastaveni.verzeAts;
            }

            // Records the profile save path used for this delivery.
            deliveredData.dataDecrypted.saveFile = Nastaveni.gp.savePath;
            Event finishEvent = new Event();
            finishEvent.id = (int)_Event.FinishDelivery;
            finishEvent.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
            finishEvent.x = deliveredDataSCS.TruckValues.Positioning.TruckPosition.Position.X;
            finishEvent.y = deliveredDataSCS.TruckValues.Positioning.TruckPosition.Position.Z;
            deliveredData.dataDecrypted.events.Add(finishEvent);

            // A delivery finished while the form is offline is flagged offline. Any error reading
            // the status leaves the flag unchanged.
            try
            {
                if (Globals.form.statusOnline == false)
                {
                    deliveredData.dataDecrypted.offline = true;
                }
            }
            catch { }

            // The first save stores the delivered record and the finish event before the wait for
            // the autosave below, which can be long.
            new DeliveryFunctions().SaveFile(deliveredData);

            Log.update(" - Trying load data from save file");
            string autoSavePath = Nastaveni.gp.savePath + @"autosave\game.sii";
            if (Nastaveni.gp.profileHex == "5654432E576F726C64") //VTC.World
            {
                Log.update("  - Load VTC.World profile: " + autoSavePath);
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\VTCWorld\tpa";
                Thread.Sleep(1000);
                if (Directory.Exists(path))
                {
                    DirectoryInfo info = new DirectoryInfo(path);
                    var files = info.GetFiles().OrderBy(p => p.LastWriteTime).ToArray();
                    if (files.Length > 0)
                    {
                        try
                        {
                            autoSavePath = files[files.Length - 1].FullName;
                            Log.update("   - Use last file: " + autoSavePath);
                            File.Copy(autoSavePath, Nastaveni.documents + "game_end_vtc.world.sii", true);
                            autoSavePath = Nastaveni.documents + "game_end_vtc.world.sii";
                        }
                        catch
                        {
                            Log.update("    - Error with copy VTC.World start file");
                        }
                    }
                }
                else
                {
                    Log.update("  - VTC.World tpa folder not exist");
                }
            }

            // For the normal autosave, the method waits until the file's MD5 hash changes,
            // checking every 500 ms, so the save written after the delivery is the one read. The
            // loop also ends if Nastaveni.hra becomes "nic". The copied VTC file is not waited on.
            // The wait blocks the calling thread for as long as the file stays unchanged.
            if (autoSavePath != Nastaveni.documents + "game_end_vtc.world.sii")
            {
                try //Need wait new file
                {
                    var hashValue = Crypt.getHashFileMD5(autoSavePath);
                    while (hashValue == Crypt.getHashFileMD5(autoSavePath) && Nastaveni.hra != "nic")
                    {
                        Thread.Sleep(500);
                    }
                }
                catch (Exception ex)
                {
                    Log.update("  - Error with hash: " + ex.Message);
                }
            }

            if (File.Exists(autoSavePath))
            {
                try
                {
                    if (File.Exists(Nastaveni.documents + "game_end.sii"))
                    {
                        File.Delete(Nastaveni.documents + "game_end.sii");
                    }
                }
                catch { }
                try
                {
                    int i = new Desifrator().desifruj(autoSavePath, Nastaveni.documents + "game_end.sii");
                    if (i != -1)
                    {
                        Log.update("   - Decrypt delivered ok");
                        string[] readText = File.ReadAllLines(Nastaveni.documents + "game_end.sii");
                        for (int iRow = 0; iRow < readText.Length; iRow++)
                        {
                            if (readText[iRow].Contains("total_fuel_litres:"))
                            {
                                deliveredData.dataDecrypted.delivered.total_fuel_litres = Convert.ToInt32(Regex.Match(readText[iRow], @"\d+\.*\d*").Value);
                            }
                            else if (readText[iRow].Contains("total_fuel_price:"))
                            {
                                deliveredData.dataDecrypted.delivered.total_fuel_price = Convert.ToInt32(Regex.Match(readText[iRow], @"\d+\.*\d*").Value);
                            }
                            // Every line containing "delivery_log_entry :" clears saveData and
                            // copies lines from there up to and including the first line that
                            // contains "}", so the last such entry in the file is the one kept.
                            // Unlike the start scan, this loop does not stop at total_fuel_price.
                            if (readText[iRow].Contains("delivery_log_entry :"))
                            {
                                deliveredData.dataDecrypted.saveData.Clear();
                                for (int iData = iRow; iData < readText.Length; iData++)
                                {
                                    deliveredData.dataDecrypted.saveData.Add(readText[iData]);
                                    if (readText[iData].Contains("}"))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.update("   - Decrypt delivered error. (" + i + ")");
                    }
                }
                catch (Exception ex)
                {
                    Log.update("   ! Error delivered with decrypting file game.sii");
                    Log.update("    - " + Nastaveni.documents + "game_end.sii");
                    Log.update("    ! " + ex.Message);
                }
            }
            else
            {
                Log.update("  - File for decrypt delivered not exist");
            }

            try
            {
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + " - FINISH" + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Driven" + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "   - with CLIENT: " + deliveredData.dataDecrypted.drivenKm + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "   - without CLIENT: " + deliveredData.dataDecrypted.drivenKmWithoutCL + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Fuel: " + deliveredData.dataDecrypted.delivered.fuel + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Scale: " + deliveredData.dataDecrypted.scale + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Odometer: " + deliveredData.dataDecrypted.odometerLast + Environment.NewLine;
            }
            catch { }

            try
            {
                Console.WriteLine(" -- finish -- ");
                Console.WriteLine("  - Driven cli: " + deliveredData.dataDecrypted.drivenKm);
                Console.WriteLine("  - Driven out: " + deliveredData.dataDecrypted.drivenKmWithoutCL);
                Console.WriteLine("  - Fuel: " + deliveredData.dataDecrypted.delivered.fuel);
                Console.WriteLine("  - Scale: " + deliveredData.dataDecrypted.scale);
                Console.WriteLine("  - Reaming time: " + deliveredData.dataDecrypted.remainingDeliveryTime);
                Console.WriteLine("  - Odometer: " + deliveredData.dataDecrypted.odometerLast);
                Console.WriteLine("");
            }
            catch { }


            if (new DeliveryFunctions().SaveFile(deliveredData))
            {
                // Zero drivenKm means callTick never counted any distance. The file goes to the
                // errors folder and the status becomes Error.
                if (deliveredData.dataDecrypted.drivenKm == 0)
                {
                    Log.update(" ! No trace in delivery.");
                    if (File.Exists(Nastaveni.folderDeliveries + @"\" + deliveredData.dataDecrypted.deliveryId + ".tb"))
                    {
                        File.Move(Nastaveni.folderDeliveries + @"\" + deliveredData.dataDecrypted.deliveryId + ".tb", Nastaveni.folderErrors + @"\" + deliveredData.dataDecrypted.deliveryId + ".tb");
                    }
                    Globals.form.SetStatusDelivery(deliveredData.dataDecrypted.deliveryId, (int)_StatusDelivery.Error, (int)_DeliveryReturnable.Default);
                }
                else
                {
                    // A delivery with distance is moved to the delivered folder. Only an online
                    // form then runs the upload check on that folder.
                    if (File.Exists(Nastaveni.folderDeliveries + @"\" + deliveredData.dataDecrypted.deliveryId + ".tb"))
                    {
                        File.Move(Nastaveni.folderDeliveries + @"\" + deliveredData.dataDecrypted.deliveryId + ".tb", Nastaveni.folderDelivered + @"\" + deliveredData.dataDecrypted.deliveryId + ".tb");
                    }
                    if(Globals.form.statusOnline == true)
                    {
                        new DeliveryFunctions().CheckUploadFolder();
                    }
                }
            }
            // Removing the id lets a later delivered event for it run again. callTick also saves
            // only deliveries whose id is not in this list.
            Nastaveni.delivering.Remove(deliveredData.dataDecrypted.deliveryId);
            deliveredData = null;
            Globals.form.LoadDeliveriesFiles();
        }

        /// <summary>
        /// Subscribed in startTelemetry but empty. Refuels are detected by polling in callTick,
        /// which compares the refuel amount with refuelAmount.
        /// </summary>
        private void TelemetryRefuel(object sender, EventArgs e)
        {

        }

        private void TelemetryRefuelEnd(object sender, EventArgs e)
        {

        }

        private void TelemetryRefuelPayed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adds the fine from data to fines and records a FinedEvent with position and speed. This
        /// happens only while a delivery is tracked and has started (nonzero remaining time), and
        /// errors are logged.
        /// </summary>
        private void TelemetryFined(object sender, EventArgs e)
        {
            if (actualDeliveryData == null)
            {
                return;
            }
            if (actualDeliveryData.dataDecrypted.remainingDeliveryTime == 0)
            {
                Log.update("   - Not counted, delivery not started (Loaded & Attached)");
                return;
            }

            Log.update("  - Fine: " + data.GamePlay.FinedEvent.Amount + " offence: " + data.GamePlay.FinedEvent.Offence);
            try
            {
                // The (int) cast truncates: a fine of 150.9 adds 150, while the event amount uses
                // Convert.ToInt32, which rounds it to 151.
                actualDeliveryData.dataDecrypted.fines += (int)data.GamePlay.FinedEvent.Amount;

                Event ev = new Event();
                ev.id = (int)_Event.FinedEvent;
                ev.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
                ev.amount = Convert.ToInt32(data.GamePlay.FinedEvent.Amount);
                ev.offence = data.GamePlay.FinedEvent.Offence.ToString();
                ev.x = data.TruckValues.Positioning.TruckPosition.Position.X;
                ev.y = data.TruckValues.Positioning.TruckPosition.Position.Z;
                ev.speedValue = data.TruckValues.CurrentValues.DashboardValues.Speed.Value;
                ev.speedKph = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.Speed.Kph);
                ev.speedMph = Convert.ToInt32(data.TruckValues.CurrentValues.DashboardValues.Speed.Mph);
                actualDeliveryData.dataDecrypted.events.Add(ev);
            }
            catch (Exception ex)
            {
                Log.update(ex.Message);
            }
        }

        /// <summary>
        /// Same guards as the fine handler. Adds the toll, truncated to int, to tollgates and
        /// records a TollgateEvent with the raw amount and the truck position.
        /// </summary>
        private void TelemetryTollgate(object sender, EventArgs e)
        {
            if (actualDeliveryData == null)
            {
                return;
            }

            if (actualDeliveryData.dataDecrypted.remainingDeliveryTime == 0)
            {
                Log.update("   - Not counted, delivery not started (Loaded & Attached)");
                return;
            }

            Log.update("  - Tollgate: " + data.GamePlay.TollgateEvent.PayAmount);
            actualDeliveryData.dataDecrypted.tollgates += (int)data.GamePlay.TollgateEvent.PayAmount;

            Event ev = new Event();
            ev.id = (int)_Event.TollgateEvent;
            ev.amount = data.GamePlay.TollgateEvent.PayAmount;
            ev.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
            ev.x = data.TruckValues.Positioning.TruckPosition.Position.X;
            ev.y = data.TruckValues.Positioning.TruckPosition.Position.Z;
            actualDeliveryData.dataDecrypted.events.Add(ev);
        }

        /// <summary>
        /// Same guards as the fine handler. Adds the ferry fare, truncated to int, to ferries and
        /// records a FerryEvent with the fare, source, target and truck position.
        /// </summary>
        private void TelemetryFerry(object sender, EventArgs e)
        {
            if (actualDeliveryData == null)
            {
                return;
            }

            if (actualDeliveryData.dataDecrypted.remainingDeliveryTime == 0)
            {
                Log.update("   - Not counted, delivery not started (Loaded & Attached)");
                return;
            }

            Log.update("  - Ferry: " + data.GamePlay.FerryEvent.PayAmount + " (" + data.GamePlay.FerryEvent.SourceId + " > " + data.GamePlay.FerryEvent.TargetId + ")");
            actualDeliveryData.dataDecrypted.ferries += (int)data.GamePlay.FerryEvent.PayAmount;

            Event ev = new Event();
            ev.id = (int)_Event.FerryEvent;
            ev.payAmount = data.GamePlay.FerryEvent.PayAmount;
            ev.sourceId = data.GamePlay.FerryEvent.SourceId;
            ev.sourceName = data.GamePlay.FerryEvent.SourceName;
            ev.targetId = data.GamePlay.FerryEvent.TargetId;
            ev.targetName = data.GamePlay.FerryEvent.TargetName;
            ev.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
            ev.x = data.TruckValues.Positioning.TruckPosition.Position.X;
            ev.y = data.TruckValues.Positioning.TruckPosition.Position.Z;
            actualDeliveryData.dataDecrypted.events.Add(ev);
        }

        /// <summary>
        /// Same guards as the fine handler. Adds the train fare, truncated to int, to trains and
        /// records a TrainEvent with the fare, source, target and truck position.
        /// </summary>
        private void TelemetryTrain(object sender, EventArgs e)
        {
            if (actualDeliveryData == null)
            {
                return;
            }

            if (actualDeliveryData.dataDecrypted.remainingDeliveryTime == 0)
            {
                Log.update("   - Not counted, delivery not started (Loaded & Attached)");
                return;
            }

            Log.update("  - Train: " + data.GamePlay.TrainEvent.PayAmount + " (" + data.GamePlay.TrainEvent.SourceId + " > " + data.GamePlay.TrainEvent.TargetId + ")");
            actualDeliveryData.dataDecrypted.trains += (int)data.GamePlay.TrainEvent.PayAmount;

            Event ev = new Event();
            ev.id = (int)_Event.TrainEvent;
            ev.payAmount = data.GamePlay.TrainEvent.PayAmount;
            ev.sourceId = data.GamePlay.TrainEvent.SourceId;
            ev.sourceName = data.GamePlay.TrainEvent.SourceName;
            ev.targetId = data.GamePlay.TrainEvent.TargetId;
            ev.targetName = data.GamePlay.TrainEvent.TargetName;
            ev.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
            ev.x = data.TruckValues.Positioning.TruckPosition.Position.X;
            ev.y = data.TruckValues.Positioning.TruckPosition.Position.Z;
            actualDeliveryData.dataDecrypted.events.Add(ev);
        }

        /// <summary>
        /// Per-tick update driven by the latest frame. Unpaused ticks refresh the multiplayer
        /// state; paused ticks watch for profile changes and resume a matching job. For any tracked
        /// delivery it merges running processes into cheats, even while paused. For a started
        /// delivery with trailer 0 attached, it counts distance with and without the client,
        /// refuels, fuel used, maximum scale and speed, violations, cargo damage and a trace point.
        /// It then backfills missing fields and saves the file, unless the delivery is finished or
        /// being delivered.
        /// </summary>
        public void callTick()
        {
            if (data == null)
            {
                return;
            }
            // A local copy keeps one frame for the whole tick, even if TelemetryData replaces data
            // in the meantime.
            SCSTelemetry frame = data;
            if (frame.Paused == false)
            {
                // The multiplayer server is queried again only while its state is "-" or "err",
                // and only when Nastaveni.multiplayer is true.
                if (Nastaveni.gp.profile != "" && Nastaveni.hra != "nic")
                {
                    if (Nastaveni.serverConnected == "-" || Nastaveni.serverConnected == "err")
                    {
                        if (Nastaveni.multiplayer == true)
                        {
                            Nastaveni.serverConnected = new truckersMPserver().checkServer();
                        }
                    }
                }

                Globals.form.panelLogged.admin.txtTMPserver.Text = Nastaveni.serverConnected;
                // Unpaused ticks stop the profile watcher, so it runs only while the game is
                // paused.
                profileWatcher.alive = false;
            }
            else if (Nastaveni.hra != "nic")
            {
                // Paused with a game running: the profile watcher is started, and a change of
                // Nastaveni.gp.profile is handled once per change.
                profileWatcher.threadStart();
                if (oldProfile != Nastaveni.gp.profile)
                {
                    oldProfile = Nastaveni.gp.profile;
                    // Every profile change resets the form status to NoProfile before the new
                    // profile is looked at.
                    Globals.form.SetStatusDelivery(0, (int)_StatusDelivery.NoProfile, (int)_DeliveryReturnable.Default);
                    // An empty profile drops the delivery, resets the multiplayer state to "-" and
                    // blanks the profile fields in the form.
                    if (Nastaveni.gp.profile == "")
                    {
                        actualDeliveryData = null;
                        Nastaveni.serverConnected = "-";
                        Globals.form.panelLogged.admin.txtTMPserver.Text = Nastaveni.serverConnected;
                        Globals.form.panelLogged.admin.txtProfile.Text = "-";
                        Globals.form.panelLogged.admin.txtProfilePath.Text = "";
                    }
                    else
                    {
                        Globals.form.panelLogged.admin.txtProfile.Text = Nastaveni.gp.profile;
                        Globals.form.panelLogged.admin.txtProfilePath.Text = Nastaveni.gp.savePath;
                        // On a new profile with a job in progress, a matching saved delivery is
                        // resumed through JobExist. Otherwise no delivery is tracked.
                        if (frame.SpecialEventsValues.OnJob == true)
                        {
                            if (JobExist())
                            {
                                Log.update("- Delivery exist, continue " + actualDeliveryData.dataDecrypted.timestamp + " (" + actualDeliveryData.dataDecrypted.citySourceId + " > " + actualDeliveryData.dataDecrypted.cityDestinationId + ")");
                            }
                            else
                            {
                                Log.update("- Delivery not started with client (" + frame.JobValues.CitySourceId + " > " + frame.JobValues.CityDestinationId + ")");
                                actualDeliveryData = null;
                            }
                        }
                    }
                }
            }

            // A delivery that belongs to a different profile from the current one is dropped.
            if(actualDeliveryData != null && actualDeliveryData.dataDecrypted.profile != Nastaveni.gp.profile)
            {
                actualDeliveryData = null;
            }

            if(actualDeliveryData == null)
            {
                return;
            }

            // A local reference keeps this delivery for the rest of the tick, even if a handler
            // clears actualDeliveryData meanwhile.
            DeliveryData actDelData = actualDeliveryData;

            if (Nastaveni.hra != "nic")
            {
                // Each process in Nastaveni.listProcesses is added to cheats unless an entry with
                // the same name and title is already there. This step runs even while the game is
                // paused.
                foreach (CheckProcess checkProcess in Nastaveni.listProcesses)
                {
                    bool exist = false;
                    foreach (CheckProcess cpDel in actDelData.dataDecrypted.cheats)
                    {
                        if (cpDel.name == checkProcess.name && cpDel.title == checkProcess.title)
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (exist == false)
                    {
                        actDelData.dataDecrypted.cheats.Add(checkProcess);
                    }
                }
            }

            if (frame.Paused == true)
            {
                return;
            }

            try
            {
                // Same odometer check as at job start. An odometer that Convert.ToInt32 rejects
                // drops the delivery and sets the status to NoProfile.
                Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Odometer);
            }
            catch (Exception)
            {
                Log.update("! Abnormal odometer value, delivery not continue");
                Globals.form.SetStatusDelivery(0, (int)_StatusDelivery.NoProfile, (int)_DeliveryReturnable.Default);
                actualDeliveryData = null;
                return;
            }

            // Speed in km/h, rounded by Convert.ToInt32, used below for the suspicious-speed
            // thresholds.
            int speedKm = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Kph);

            // A delivery that has not started yet is not counted; TelemetryData first has to
            // capture its starting values.
            if (actDelData.dataDecrypted.remainingDeliveryTime == 0)
            {
                return;
            }

            // The console summary is written once per delivery id. It checks whether the console
            // text already contains that delivery's header line.
            if (!Globals.form.panelLogged.admin.txtConsole.Text.Contains(" - NEW DELIVERY " + actDelData.dataDecrypted.deliveryId))
            {
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + Environment.NewLine + " - NEW DELIVERY " + actDelData.dataDecrypted.deliveryId + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Market: " + actDelData.dataDecrypted.market + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Planned" + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "   - save: " + actDelData.dataDecrypted.distanceFromPlanned + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "   - navigation: " + actDelData.dataDecrypted.distanceFromNavigation + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Fuel: " + actDelData.dataDecrypted.fuel + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Scale: " + actDelData.dataDecrypted.scale + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Odometer: " + actDelData.dataDecrypted.odometerLast + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Plate truck" + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "   - " + actDelData.truck.LicensePlateCountryId + " | " + actDelData.truck.LicensePlate + Environment.NewLine;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Plates trailer" + Environment.NewLine;
                foreach (Trailer trailer in actDelData.trailers)
                {
                    Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "   - " + trailer.LicensePlateCountryId + " | " + trailer.LicensePlate + Environment.NewLine;
                }
            }




            // truckersMP is set once, from the first multiplayer state that is neither "-" nor
            // "err".
            if (actDelData.dataDecrypted.truckersMP == null && Nastaveni.serverConnected != "-" && Nastaveni.serverConnected != "err")
            {
                actDelData.dataDecrypted.truckersMP = Nastaveni.serverConnected;
            }

            // faul is set once, from commandForbidden.title converted with Convert.ToInt32, and
            // that entry is also added to cheats.
            if (actDelData.dataDecrypted.faul == 0 && Nastaveni.commandForbidden != null)
            {
                actDelData.dataDecrypted.faul = Convert.ToInt32(Nastaveni.commandForbidden.title);
                actDelData.dataDecrypted.cheats.Add(Nastaveni.commandForbidden);
            }

            // startDate is taken once, from the first nonzero server date after the job start.
            if (Nastaveni.serveDate != 0 && actDelData.dataDecrypted.startDate == 0)
            {
                actDelData.dataDecrypted.startDate = Nastaveni.serveDate;
            }


            // No distance, fuel, speed or trace is recorded while trailer 0 is detached.
            if (frame.TrailerValues[0].Attached == false)
            {
                return;
            }


            // True when at least one wheel reports ground contact. If no wheels are reported, it
            // stays false.
            bool allWheelsOnGround = false;
            foreach (bool wheelsOnGround in frame.TruckValues.CurrentValues.WheelsValues.OnGround)
            {
                if (wheelsOnGround)
                {
                    allWheelsOnGround = true;
                    break;
                }
            }


            // The odometer went backwards, for example after an older save was loaded. The
            // baseline moves down to the reading and the refuel baseline resets, so the
            // comparisons below add nothing on this tick.
            if (frame.TruckValues.CurrentValues.DashboardValues.Odometer < actDelData.dataDecrypted.odometerLast)
            {
                actDelData.dataDecrypted.odometerLast = frame.TruckValues.CurrentValues.DashboardValues.Odometer;
                refuelAmount = frame.GamePlay.RefuelEvent.Amount;
            }
            // A jump of more than 5 above the last reading counts as distance driven without the
            // client. Going from 1000 to 1007 adds 7 to drivenKmWithoutCL and nothing to drivenKm.
            if (frame.TruckValues.CurrentValues.DashboardValues.Odometer > actDelData.dataDecrypted.odometerLast + 5)
            {
                Log.update("  - Drive without Client: " + (frame.TruckValues.CurrentValues.DashboardValues.Odometer - actDelData.dataDecrypted.odometerLast));
                actDelData.dataDecrypted.drivenKmWithoutCL += (frame.TruckValues.CurrentValues.DashboardValues.Odometer - actDelData.dataDecrypted.odometerLast);
            }
            else if ((allWheelsOnGround && Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Value) != 0) || actDelData.dataDecrypted.drivenKm == 0)
            {
                // Otherwise the increase counts as driven when a wheel is on the ground and the
                // speed does not round to 0, or unconditionally while drivenKm is still 0. Going
                // from 1000 to 1000.3 while moving adds 0.3.
                actDelData.dataDecrypted.drivenKm += (frame.TruckValues.CurrentValues.DashboardValues.Odometer - actDelData.dataDecrypted.odometerLast);
                Nastaveni.drivenKm = actDelData.dataDecrypted.drivenKm;
            }

            // The baseline always advances, so distance skipped by the conditions above is never
            // counted later.
            actDelData.dataDecrypted.odometerLast = frame.TruckValues.CurrentValues.DashboardValues.Odometer;



            // lastMovingTime holds the game time of the last tick above 5 km/h. If the game time
            // has gone back, an older save was loaded, so both baselines reset.
            if (lastMovingTime > frame.CommonValues.GameTime.Value)
            {
                refuelAmount = frame.GamePlay.RefuelEvent.Amount;
                lastMovingTime = 0;
                Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "! Loaded old save file" + Environment.NewLine;
            }

            // Moving faster than 5 km/h resets the refuel baseline, so only a change in the amount
            // while stopped or slow can count as a refuel.
            if (frame.TruckValues.CurrentValues.DashboardValues.Speed.Kph > 5)
            {
                refuelAmount = frame.GamePlay.RefuelEvent.Amount;
                lastMovingTime = frame.CommonValues.GameTime.Value;
            }


            try
            {
                // A refuel is counted when the amount differs from the baseline and is between 1
                // and the tank capacity. It also needs lastMovingTime set and game time to have
                // moved on since the last movement.
                if (lastMovingTime > 0 && lastMovingTime < frame.CommonValues.GameTime.Value && refuelAmount != frame.GamePlay.RefuelEvent.Amount && Convert.ToInt32(frame.GamePlay.RefuelEvent.Amount) > 0 && frame.GamePlay.RefuelEvent.Amount < frame.TruckValues.ConstantsValues.CapacityValues.Fuel)
                {
                    // The refuel is counted only when a StartDelivery event exists and the truck
                    // is more than 10 units from that position. A start at (100, 200) and a truck
                    // at (106, 208) are exactly 10 apart, so nothing is added. Without any
                    // StartDelivery event, nothing is counted either.
                    foreach (Event start in actDelData.dataDecrypted.events)
                    {
                        if (start.id == (int)_Event.StartDelivery)
                        {
                            double X = start.x - frame.TruckValues.Positioning.TruckPosition.Position.X;
                            double Y = start.y - frame.TruckValues.Positioning.TruckPosition.Position.Z;
                            if (Math.Sqrt(X * X + Y * Y) <= 10)
                            {
                                break;
                            }

                            actDelData.dataDecrypted.fuelRefuel += frame.GamePlay.RefuelEvent.Amount;

                            Event ev = new Event();
                            ev.id = (int)_Event.RefuelEvent;
                            ev.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
                            ev.x = frame.TruckValues.Positioning.TruckPosition.Position.X;
                            ev.y = frame.TruckValues.Positioning.TruckPosition.Position.Z;
                            ev.amount = frame.GamePlay.RefuelEvent.Amount;
                            actDelData.dataDecrypted.events.Add(ev);

                            Globals.form.panelLogged.admin.txtConsole.Text = Globals.form.panelLogged.admin.txtConsole.Text + "  - Refuel " + frame.GamePlay.RefuelEvent.Amount + Environment.NewLine;
                            break;
                        }
                    }

                    // The baseline moves to the new amount whether or not it was counted, so the
                    // same refuel is not seen twice.
                    refuelAmount = frame.GamePlay.RefuelEvent.Amount;
                }
            }
            catch (Exception)
            {

            }

            // Only a drop in fuel counts as used: going from 300 to 299.6 adds 0.4. A rise from
            // refuelling adds nothing.
            if (fuelUsedLast != 0 && frame.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount < fuelUsedLast)
            {
                actDelData.dataDecrypted.fuelUsed += (fuelUsedLast - frame.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount);
            }


            try
            {
                // Convert.ToInt32 rejects NaN or out-of-range fuel, and in that case the baseline
                // becomes tank capacity.
                Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount);
                fuelUsedLast = frame.TruckValues.CurrentValues.DashboardValues.FuelValue.Amount;
            }
            catch (Exception)
            {
                fuelUsedLast = frame.TruckValues.ConstantsValues.CapacityValues.Fuel;
            }

            // scale keeps the highest value seen during the delivery.
            if (actDelData.dataDecrypted.scale < frame.CommonValues.Scale)
            {
                actDelData.dataDecrypted.scale = frame.CommonValues.Scale;
            }

            // Counts ticks whose scale, rounded half away from zero to two decimals, equals 15.56
            // in ets or 16.35 in ats. A scale of 15.557 rounds to 15.56 and is counted in ets.
            if ((Nastaveni.hra == "ets" && Math.Round(frame.CommonValues.Scale, 2, MidpointRounding.AwayFromZero) == 15.56) ||
                (Nastaveni.hra == "ats" && Math.Round(frame.CommonValues.Scale, 2, MidpointRounding.AwayFromZero) == 16.35))
            {
                actDelData.dataDecrypted.session++;
            }

            // Only the first violation is recorded: clean then becomes false and no further
            // SpeedViolation is added. It needs a speed limit above 4, a speed above the limit
            // compared in the same units, and a wheel on the ground.
            if ((actDelData.dataDecrypted.clean == true && frame.NavigationValues.SpeedLimit.Value > 4 && frame.TruckValues.CurrentValues.DashboardValues.Speed.Value > frame.NavigationValues.SpeedLimit.Value) & allWheelsOnGround)
            {
                Log.update("  - Violated maximum allowed speed");
                actDelData.dataDecrypted.clean = false;
                Event ev = new Event();
                ev.id = (int)_Event.SpeedViolation;
                ev.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
                ev.x = frame.TruckValues.Positioning.TruckPosition.Position.X;
                ev.y = frame.TruckValues.Positioning.TruckPosition.Position.Z;
                // The event amount holds the speed limit in kph, next to the truck's speed in each
                // unit.
                ev.amount = frame.NavigationValues.SpeedLimit.Kph;
                ev.speedValue = frame.TruckValues.CurrentValues.DashboardValues.Speed.Value;
                ev.speedKph = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Kph);
                ev.speedMph = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Mph);
                actDelData.dataDecrypted.events.Add(ev);
            }

            // remains takes the navigation distance as reported, without the division by 1000 used
            // in TelemetryData.
            actDelData.dataDecrypted.remains = frame.NavigationValues.NavigationDistance;
            // The maximum speed is updated only with a wheel on the ground, and the form labels
            // show the new maximum.
            if (actDelData.dataDecrypted.maxSpeedValue < frame.TruckValues.CurrentValues.DashboardValues.Speed.Value && allWheelsOnGround)
            {
                actDelData.dataDecrypted.maxSpeedValue = frame.TruckValues.CurrentValues.DashboardValues.Speed.Value;
                actDelData.dataDecrypted.maxSpeedKph = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Kph);
                actDelData.dataDecrypted.maxSpeedMph = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Mph);
                Globals.form.panelLogged.admin.lblMaxValue.Text = actDelData.dataDecrypted.maxSpeedValue.ToString();
                Globals.form.panelLogged.admin.lblMaxKph.Text = actDelData.dataDecrypted.maxSpeedKph.ToString();
                Globals.form.panelLogged.admin.lblMaxMph.Text = actDelData.dataDecrypted.maxSpeedMph.ToString();
            }


            // At most one SpeedSuspiciousOver180 event per delivery, for speeds over 180 km/h.
            // Below that, at most one SpeedSuspiciousOverMax, for over 100 in Ets2 or over 130 in
            // Ats. Because of the else, a tick over 180 never adds the over-max event: 185 km/h
            // with neither event recorded adds only the over-180 one.
            if (speedKm > 180 && allWheelsOnGround)
            {
                bool exist = false;
                foreach (Event ev in actDelData.dataDecrypted.events)
                {
                    if (ev.id == (int)_Event.SpeedSuspiciousOver180)
                    {
                        exist = true;
                        break;
                    }
                }

                if (!exist)
                {
                    Event ev = new Event();
                    ev.id = (int)_Event.SpeedSuspiciousOver180;
                    ev.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
                    ev.x = frame.TruckValues.Positioning.TruckPosition.Position.X;
                    ev.y = frame.TruckValues.Positioning.TruckPosition.Position.Z;
                    ev.amount = frame.NavigationValues.SpeedLimit.Kph;
                    ev.speedValue = frame.TruckValues.CurrentValues.DashboardValues.Speed.Value;
                    ev.speedKph = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Kph);
                    ev.speedMph = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Mph);
                    actDelData.dataDecrypted.events.Add(ev);
                }
            }
            else if ((actDelData.dataDecrypted.gameId == (int)_Game.Ets2 && speedKm > 100 && allWheelsOnGround) ||
                (actDelData.dataDecrypted.gameId == (int)_Game.Ats && speedKm > 130 && allWheelsOnGround))
            {
                bool exist = false;
                foreach (Event ev in actDelData.dataDecrypted.events)
                {
                    if (ev.id == (int)_Event.SpeedSuspiciousOverMax)
                    {
                        exist = true;
                        break;
                    }
                }

                if (!exist)
                {
                    Event ev = new Event();
                    ev.id = (int)_Event.SpeedSuspiciousOverMax;
                    ev.timestamp = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
                    ev.x = frame.TruckValues.Positioning.TruckPosition.Position.X;
                    ev.y = frame.TruckValues.Positioning.TruckPosition.Position.Z;
                    ev.amount = frame.NavigationValues.SpeedLimit.Kph;
                    ev.speedValue = frame.TruckValues.CurrentValues.DashboardValues.Speed.Value;
                    ev.speedKph = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Kph);
                    ev.speedMph = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Mph);
                    actDelData.dataDecrypted.events.Add(ev);
                }
            }




            // The form shows the distance and fuel consumption counted by the client so far.
            Globals.form.panelLogged.admin.lblDriven.Text = actDelData.dataDecrypted.drivenKm.ToString();
            Globals.form.panelLogged.admin.lblConsumption.Text = actDelData.dataDecrypted.fuelUsed.ToString();





            // Cargo damage as a floored whole percent (0.127 gives 12). The delivery keeps the
            // highest value seen.
            int cargoDamagePercentage = Convert.ToInt32(Math.Floor(frame.JobValues.CargoValues.CargoDamage * 100));
            if (actDelData.dataDecrypted.cargoDamage < cargoDamagePercentage)
            {
                actDelData.dataDecrypted.cargoDamage = cargoDamagePercentage;
            }

            // One trace point per counted tick. x and y come from position X and Z, and r is
            // heading times 100, rounded. s is the speed in kph, or -999 when no wheel touches the
            // ground. w is drivenKm, d the damage percent and t the Unix seconds.
            Trace t = new Trace();
            t.x = frame.TruckValues.Positioning.TruckPosition.Position.X;
            t.y = frame.TruckValues.Positioning.TruckPosition.Position.Z;
            t.r = Convert.ToInt32(frame.TruckValues.Positioning.TruckPosition.Orientation.Heading*100);
            t.s = Convert.ToInt32(frame.TruckValues.CurrentValues.DashboardValues.Speed.Kph);
            if (allWheelsOnGround == false)
            {
                t.s = -999;
            }
            t.w = Convert.ToInt32(actDelData.dataDecrypted.drivenKm);
            t.d = cargoDamagePercentage;
            t.t = Convert.ToInt32((DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds);
            actDelData.trace.Add(t);
            // Updates the form row with the driven distance and the maximum kph.
            Globals.form.SetDistance(actDelData.dataDecrypted.deliveryId, actDelData.dataDecrypted.drivenKm, actDelData.dataDecrypted.maxSpeedKph, actDelData.dataDecrypted.market);

            //############
            if (actDelData.truck.Id == null || actDelData.truck.Id == "")
                actDelData.truck.Id = frame.TruckValues.ConstantsValues.Id;

            // Same backfill as in TelemetryData: every field that is still null or empty takes the
            // frame's value.
            if (actDelData.truck.BrandId == null || actDelData.truck.BrandId == "")
                actDelData.truck.BrandId = frame.TruckValues.ConstantsValues.BrandId;

            if (actDelData.truck.Brand == null || actDelData.truck.Brand == "")
                actDelData.truck.Brand = frame.TruckValues.ConstantsValues.Brand;

            if (actDelData.truck.Name == null || actDelData.truck.Name == "")
                actDelData.truck.Name = frame.TruckValues.ConstantsValues.Name;

            if (actDelData.truck.LicensePlate == null || actDelData.truck.LicensePlate == "")
                actDelData.truck.LicensePlate = frame.TruckValues.ConstantsValues.LicensePlate;

            if (actDelData.truck.LicensePlateCountry == null || actDelData.truck.LicensePlateCountry == "")
                actDelData.truck.LicensePlateCountry = frame.TruckValues.ConstantsValues.LicensePlateCountry;

            if (actDelData.truck.LicensePlateCountryId == null || actDelData.truck.LicensePlateCountryId == "")
                actDelData.truck.LicensePlateCountryId = frame.TruckValues.ConstantsValues.LicensePlateCountryId;

            if (actDelData.dataDecrypted.citySource == null || actDelData.dataDecrypted.citySource == "")
                actDelData.dataDecrypted.citySource = frame.JobValues.CitySource;

            if (actDelData.dataDecrypted.citySourceId == null || actDelData.dataDecrypted.citySourceId == "")
                actDelData.dataDecrypted.citySourceId = frame.JobValues.CitySourceId;

            if (actDelData.dataDecrypted.companySource == null || actDelData.dataDecrypted.companySource == "")
                actDelData.dataDecrypted.companySource = frame.JobValues.CompanySource;

            if (actDelData.dataDecrypted.companySourceId == null || actDelData.dataDecrypted.companySourceId == "")
                actDelData.dataDecrypted.companySourceId = frame.JobValues.CompanySourceId;

            if (actDelData.dataDecrypted.cityDestination == null || actDelData.dataDecrypted.cityDestination == "")
                actDelData.dataDecrypted.cityDestination = frame.JobValues.CityDestination;

            if (actDelData.dataDecrypted.cityDestinationId == null || actDelData.dataDecrypted.cityDestinationId == "")
                actDelData.dataDecrypted.cityDestinationId = frame.JobValues.CityDestinationId;

            if (actDelData.dataDecrypted.companyDestination == null || actDelData.dataDecrypted.companyDestination == "")
                actDelData.dataDecrypted.companyDestination = frame.JobValues.CompanyDestination;

            if (actDelData.dataDecrypted.companyDestinationId == null || actDelData.dataDecrypted.companyDestinationId == "")
                actDelData.dataDecrypted.companyDestinationId = frame.JobValues.CompanyDestinationId;

            if (actDelData.dataDecrypted.cargo == null || actDelData.dataDecrypted.cargo == "")
                actDelData.dataDecrypted.cargo = frame.JobValues.CargoValues.Name;

            if (actDelData.dataDecrypted.cargoId == null || actDelData.dataDecrypted.cargoId == "")
                actDelData.dataDecrypted.cargoId = frame.JobValues.CargoValues.Id;

            if (actDelData.dataDecrypted.market == null || actDelData.dataDecrypted.market == "")
                actDelData.dataDecrypted.market = frame.JobValues.Market.ToString();

            if (actDelData.delivery.cargo == null || actDelData.delivery.cargo == "")
                actDelData.delivery.cargo = frame.JobValues.CargoValues.Name;

            if (actDelData.delivery.citySource == null || actDelData.delivery.citySource == "")
                actDelData.delivery.citySource = frame.JobValues.CitySource;

            if (actDelData.delivery.companySource == null || actDelData.delivery.companySource == "")
                actDelData.delivery.companySource = frame.JobValues.CompanySource;

            if (actDelData.delivery.cityDestination == null || actDelData.delivery.cityDestination == "")
                actDelData.delivery.cityDestination = frame.JobValues.CityDestination;

            if (actDelData.delivery.companyDestination == null || actDelData.delivery.companyDestination == "")
                actDelData.delivery.companyDestination = frame.JobValues.CompanyDestination;
            //#############



            foreach (Event ev in actDelData.dataDecrypted.events)
            {
                // A delivery that already has a FinishDelivery event is not saved again, so a tick
                // still holding a finished delivery does not overwrite its file.
                if (ev.id == (int)_Event.FinishDelivery)
                {
                    Log.update("  ! Try saving to finished delivery (canceled)");
                    return;
                }
            }
            // Saved on every qualifying tick, unless TelemetryJobDelivered is currently finishing
            // this id.
            if (!Nastaveni.delivering.Contains(actDelData.dataDecrypted.deliveryId))
            {
                new DeliveryFunctions().SaveFile(actDelData);
            }
        }
    }
}
