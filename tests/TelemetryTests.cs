/*
 * End-to-end tests of delivery tracking. Each test runs on the window thread through Ui.Run and
 * calls Ready to reset shared state. It then writes frames into the map file and waits until the
 * window's timer has carried them into the current delivery, the deliveries grid, the .tb files in
 * the delivery folders and the service's output. One window, one game process and one service
 * serve every test in turn, so each test depends on Ready clearing the job, autosave and online
 * state left by earlier ones. Every check waits or pumps instead of reading right after a write.
 * Each job uses its own source city and delivery time, so a test never mistakes an earlier job for
 * its own.
 */
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace TB_Client.Tests
{
    /// <summary>
    /// Deliveries followed through the window's timer, Telemetry and the SDK stand-in, fed by
    /// frames in the telemetry map while the game stand-in runs.
    /// </summary>
    [Collection("client")]
    public class TelemetryTests
    {
        /// <summary>
        /// Lies under the same save folder that Ready gives the profile. Ready deletes it; the
        /// delivered-job test writes it.
        /// </summary>
        private static readonly string AutoSave = Path.Combine(StandIns.Home, "save", "autosave", "game.sii");

        /// <summary>
        /// Null while there is no job, which is why conditions read it through ?. until a job
        /// appears.
        /// </summary>
        private static DeliveryData Actual
        {
            get { return Ui.Form.telemetry.actualDeliveryData; }
        }

        /// <summary>
        /// The game runs with the profile "Driver" selected, the service does not answer, and no
        /// job and no autosave are left from an earlier test.
        /// </summary>
        private static void Ready()
        {
            StandIns.GameRunning();
            // The save path ends with a slash and lies under HOME, like AutoSave.
            Nastaveni.gp = new GameProfile { profile = "Driver", profileHex = "447269766572", savePath = Path.Combine(StandIns.Home, "save") + "/" };
            // Offline and pointed at an address where nothing listens. Tests that need the service
            // call ServiceRunning after this to point url_php back at it.
            Nastaveni.url_php = StandIns.NoService;
            Ui.Form.statusOnline = false;
            // Removed so that economy or log data written by an earlier test is not picked up.
            if (File.Exists(AutoSave))
                File.Delete(AutoSave);
            Frames.Write(Frames.Idle());
            // Pumps 400 ms with the idle frame, so the timer drops any job left over before the
            // next job frame is written.
            Ui.Pass(400);
        }

        /// <summary>
        /// Takes the job and waits until it is loaded, attached and started.
        /// </summary>
        private static int Start(JObject job)
        {
            // Returns the delivery id once the job is loaded and one tick has been recorded.
            // Callers can then change the frame and expect the next tick to count it.
            Frames.Write(job);
            // remainingDeliveryTime stays 0 while the cargo is not loaded, so a non-zero value
            // marks the delivery as started.
            Ui.WaitUntil(() => Actual?.dataDecrypted?.citySourceId == (string)job["JobValues"]["CitySourceId"] && Actual.dataDecrypted.remainingDeliveryTime != 0, "delivery started");
            int id = Actual.dataDecrypted.deliveryId;
            Ui.WaitUntil(() => Actual.trace.Count > 0, "first tick");
            return id;
        }

        private static bool Has(_Event id)
        {
            return Actual.dataDecrypted.events.Any(e => e.id == (int)id);
        }

        /// <summary>
        /// Starting and killing the game processes switches Nastaveni.hra and turns telemetry on
        /// and off, with no job involved.
        /// </summary>
        [Fact]
        public void GameProcessesStartAndStopTelemetry()
        {
            Ui.Run(() =>
            {
                StandIns.GameRunning();
                Assert.Equal("ets", Nastaveni.hra);
                StandIns.StopGame();
                Ui.WaitUntil(() => !Ui.Form.telemetry.isRunning, "telemetry stopped");
                Assert.Equal("nic", Nastaveni.hra);

                // This idle file was just written by GameRunning earlier in the same test.
                string frames = Path.Combine(Path.GetTempPath(), "idle.jsonl");
                // Not started through StandIns.Start, so it is not tracked by StopAll and is
                // killed here.
                using (Process ats = Process.Start(Path.Combine(StandIns.Folder, "amtrucks"), frames))
                {
                    Ui.WaitUntil(() => Ui.Form.telemetry.isRunning, "telemetry started for the second game");
                    Assert.Equal("ats", Nastaveni.hra);
                    ats.Kill();
                }
                Ui.WaitUntil(() => !Ui.Form.telemetry.isRunning, "telemetry stopped");
            });
        }

        /// <summary>
        /// Follows one job through three phases: taken but not loaded, loaded and started, then
        /// driven 2 km.
        /// </summary>
        [Fact]
        public void TakenJobIsSavedThenStartedAndCountedTickByTick()
        {
            Ui.Run(() =>
            {
                Ready();
                JObject job = Frames.Job("Praha", 1001);
                // With the cargo unloaded, the job is only taken: its file and grid row appear,
                // but it is not started.
                Frames.Write(job.With("JobValues.CargoLoaded", false));
                Ui.WaitUntil(() => Actual?.dataDecrypted?.citySourceId == "praha", "job taken");
                int id = Actual.dataDecrypted.deliveryId;
                string file = Nastaveni.folderDeliveries + id + ".tb";
                Assert.True(File.Exists(file));
                Ui.WaitUntil(() => (string)Ui.Cell(id, "status") == languages.stringy.job_found, "row of the job");
                Ui.Pass(1500);
                // After 1500 ms of ticks, remainingDeliveryTime is still 0, which shows the
                // delivery did not start without cargo.
                Assert.Equal(0, Actual.dataDecrypted.remainingDeliveryTime);

                Frames.Write(job);
                Ui.WaitUntil(() => Has(_Event.StartDelivery), "delivery started");
                Assert.Equal(500, Actual.dataDecrypted.remainingDeliveryTime);
                Assert.Equal(250, Actual.dataDecrypted.distanceFromNavigation);
                Assert.Equal("TR 001", Actual.trailers.Single().LicensePlate);
                Ui.WaitUntil(() => true.Equals(Ui.Cell(id, "inWork")) && Actual.trace.Count > 0, "first tick");

                // Odometer 1000 to 1002 and fuel 300 to 299: the test expects 2 km driven and the
                // console to show 1 for the one-litre drop.
                Frames.Write(job.With("TruckValues.CurrentValues.DashboardValues.Odometer", 1002).With("TruckValues.CurrentValues.DashboardValues.FuelValue.Amount", 299));
                Ui.WaitUntil(() => Actual.dataDecrypted.drivenKm == 2, "distance counted");
                Assert.Equal(2, Actual.trace.Last().w);
                // 20 m/s in the frame is 20 × 3.6 = 72 km/h.
                Assert.Equal(72, Actual.dataDecrypted.maxSpeedKph);
                // The file is written by the timer, so the test retries reading and parsing it
                // until it holds 2 km.
                Ui.WaitUntil(() => new DeliveryFunctions().LoadFile(id.ToString(), File.ReadAllText(file)).dataDecrypted.drivenKm == 2, "file saved");

                controllers.console admin = Ui.Form.panelLogged.admin;
                Assert.Contains(" - NEW DELIVERY " + id, admin.txtConsole.Text);
                Ui.WaitUntil(() => admin.lblDriven.Text == "2" && admin.lblConsumption.Text == "1", "console panel filled");
                Assert.Equal("72", admin.lblMaxKph.Text);
                // The cell holds a boxed float, so the expected value has to be 2f, not 2.
                Assert.Equal(2f, Ui.Cell(id, "driven"));
            });
        }

        /// <summary>
        /// A job that is dropped and then read again keeps its id and distance and is logged as
        /// CONTINUE.
        /// </summary>
        [Fact]
        public void JobOnDiskIsResumed()
        {
            Ui.Run(() =>
            {
                Ready();
                JObject job = Frames.Job("Kolin", 1002);
                int id = Start(job);
                Frames.Write(job.With("TruckValues.CurrentValues.DashboardValues.Odometer", 1003));
                Ui.WaitUntil(() => Actual.dataDecrypted.drivenKm == 3, "distance counted");
                DeliveryData before = Actual;
                // Gives the timer time to save the 3 km to the file before the job is dropped.
                Ui.Pass(1200);

                Frames.Write(Frames.Idle());
                Ui.Pass(400);
                Frames.Write(job.With("TruckValues.CurrentValues.DashboardValues.Odometer", 1003));
                // Compares references, so this waits for a newly loaded object rather than the one
                // held before the drop.
                Ui.WaitUntil(() => Actual != before && Actual != null, "job read again");
                Assert.Equal(id, Actual.dataDecrypted.deliveryId);
                Assert.Equal(3, Actual.dataDecrypted.drivenKm);
                Assert.Contains(" - CONTINUE " + id, Ui.Form.panelLogged.admin.txtConsole.Text);
            });
        }

        /// <summary>
        /// Event flags arriving while the cargo is unloaded add nothing; the same flags after the
        /// start add every amount.
        /// </summary>
        [Fact]
        public void FinesTollsFerriesAndTrainsCountOnlyOnceStarted()
        {
            Ui.Run(() =>
            {
                Ready();
                JObject job = Frames.Job("Plzen", 1003)
                    .With("GamePlay.FinedEvent", new { Amount = 500, Offence = "Speeding" })
                    .With("GamePlay.TollgateEvent.PayAmount", 40)
                    .With("GamePlay.FerryEvent", new { PayAmount = 100, SourceId = "a", TargetId = "b" })
                    .With("GamePlay.TrainEvent", new { PayAmount = 200, SourceId = "c", TargetId = "d" });
                // SpecialEventsValues is replaced wholesale, so OnJob is repeated alongside the
                // event flags.
                JObject events = job.With("SpecialEventsValues", new { OnJob = true, Fined = true, Tollgate = true, Ferry = true, Train = true });
                Frames.Write(job.With("JobValues.CargoLoaded", false));
                Ui.WaitUntil(() => Actual?.dataDecrypted?.citySourceId == "plzen", "job taken");
                Frames.Write(events.With("JobValues.CargoLoaded", false));
                Ui.Pass(500);
                Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Actual.dataDecrypted.fines, Actual.dataDecrypted.tollgates, Actual.dataDecrypted.ferries, Actual.dataDecrypted.trains });

                // Starts with the frame that has no event flags, then writes the flags, so they
                // are counted only after the start.
                Start(job);
                Frames.Write(events);
                // Waits on trains, then checks all four amounts together: 500, 40, 100 and 200.
                Ui.WaitUntil(() => Actual.dataDecrypted.trains == 200, "events counted");
                Assert.Equal(new[] { 500, 40, 100, 200 }, new[] { Actual.dataDecrypted.fines, Actual.dataDecrypted.tollgates, Actual.dataDecrypted.ferries, Actual.dataDecrypted.trains });
                Assert.Equal("Speeding", Actual.dataDecrypted.events.Single(e => e.id == (int)_Event.FinedEvent).offence);
                Assert.True(Has(_Event.TollgateEvent) && Has(_Event.FerryEvent) && Has(_Event.TrainEvent));
            });
        }

        /// <summary>
        /// A cancelled job loses its file, is reported to the service, and the same frame written
        /// again starts nothing.
        /// </summary>
        [Fact]
        public void CancelledJobIsDeletedReportedAndNotStartedAgain()
        {
            Ui.Run(() =>
            {
                Ready();
                // url_php points at the service, while statusOnline stays false from Ready; the
                // test still expects the cancel to reach the service.
                StandIns.ServiceRunning();
                JObject job = Frames.Job("Ostrava", 1004);
                Frames.Write(job);
                Ui.WaitUntil(() => Actual?.dataDecrypted?.citySourceId == "ostrava", "job taken");
                int id = Actual.dataDecrypted.deliveryId;
                Frames.Write(job.With("SpecialEventsValues", new { OnJob = false, JobCancelled = true }));
                Ui.WaitUntil(() => Actual == null && (string)Ui.Cell(id, "status") == languages.stringy.cancel, "job cancelled");
                Assert.False(File.Exists(Nastaveni.folderDeliveries + id + ".tb"));
                // The service prints the request, so the test matches the city and cargo ids from
                // the job frame.
                Ui.WaitUntil(() => StandIns.ServiceOutput.Any(line => line.StartsWith("cancel") && line.Contains("citySourceId=ostrava") && line.Contains("cargoId=apples")), "cancel reported");

                Frames.Write(job);
                // 1500 ms of ticks with the cancelled job's frame must leave no current delivery.
                Ui.Pass(1500);
                Assert.Null(Actual);
            });
        }

        [Fact]
        public void DeliveredJobTakesTheSaveDataAndWaitsInDelivered()
        {
            Ui.Run(() =>
            {
                Ready();
                Directory.CreateDirectory(Path.GetDirectoryName(AutoSave));
                // Written before the start, so the economy values 100 and 250 are the ones taken
                // when the delivery starts.
                File.WriteAllText(AutoSave, "SiiN\n{\neconomy : _nameless.1 {\n total_fuel_litres: 100\n total_fuel_price: 250\n}\n");
                JObject job = Frames.Job("Liberec", 1005);
                int id = Start(job);
                Assert.Equal(100, Actual.dataDecrypted.total_fuel_litres);
                Assert.Equal(250, Actual.dataDecrypted.total_fuel_price);
                Frames.Write(job.With("TruckValues.CurrentValues.DashboardValues.Odometer", 1004));
                Ui.WaitUntil(() => Actual.dataDecrypted.drivenKm == 4, "distance counted");

                Frames.Write(job.With("SpecialEventsValues", new { OnJob = false, JobDelivered = true })
                    .With("GamePlay.JobDelivered", new { DistanceKm = 4, Revenue = 9000, EarnedXp = 120 }));
                Ui.WaitUntil(() => (string)Ui.Cell(id, "status") == languages.stringy.saved, "delivered");
                Assert.Null(Actual);
                // Rewritten after delivery with new economy totals and two log entries; the test
                // waits for the move to Delivered only after this write.
                File.WriteAllText(AutoSave, "SiiN\n{\neconomy : _nameless.1 {\n total_fuel_litres: 160\n total_fuel_price: 400\n}\n"
                    + "delivery_log_entry : _nameless.2 {\n revenue: 1\n}\ndelivery_log_entry : _nameless.3 {\n revenue: 9000\n}\n");
                string delivered = Nastaveni.folderDelivered + id + ".tb";
                Ui.WaitUntil(() => File.Exists(delivered), "file moved to delivered");
                Assert.False(File.Exists(Nastaveni.folderDeliveries + id + ".tb"));

                DeliveryDetail detail = new DeliveryFunctions().LoadFile(id.ToString(), File.ReadAllText(delivered)).dataDecrypted;
                Assert.Equal(160, detail.delivered.total_fuel_litres);
                Assert.Equal(400, detail.delivered.total_fuel_price);
                // Only the log entry whose revenue matches the 9000 in GamePlay.JobDelivered is
                // kept, line by line as it appears in the file.
                Assert.Equal(new[] { "delivery_log_entry : _nameless.3 {", " revenue: 9000", "}" }, detail.saveData);
                Assert.Equal(9000, detail.delivered.revenue);
                Assert.Equal(4, detail.delivered.distanceKmInClient);
                Assert.True(detail.offline);
                Assert.Contains(detail.events, e => e.id == (int)_Event.FinishDelivery);
                // Removed so that later tests start without this delivered file.
                File.Delete(delivered);
            });
        }

        /// <summary>
        /// Online with the service running, a driven job is sent and accepted for 5 km. Offline, a
        /// job with no distance ends in the errors folder.
        /// </summary>
        [Fact]
        public void DeliveredJobIsUploadedWhenOnlineAndErrorsWhenNothingWasDriven()
        {
            Ui.Run(() =>
            {
                Ready();
                StandIns.ServiceRunning();
                Ui.Form.statusOnline = true;
                JObject job = Frames.Job("Zlin", 1006);
                int id = Start(job);
                // startDate is only filled once the service has answered at the start.
                Ui.WaitUntil(() => Actual.dataDecrypted.startDate != 0, "the service's date taken at the start");
                Frames.Write(job.With("TruckValues.CurrentValues.DashboardValues.Odometer", 1005));
                Ui.WaitUntil(() => Actual.dataDecrypted.drivenKm == 5, "distance counted");
                Frames.Write(job.With("SpecialEventsValues", new { OnJob = false, JobDelivered = true }));
                Ui.WaitUntil(() => (string)Ui.Cell(id, "status") == languages.stringy.sent, "uploaded");
                Assert.NotNull(Ui.Cell(id, "serviceId"));
                // The accepted distance is stored as a boxed float, hence 5f.
                Assert.Equal(5f, Ui.Cell(id, "drivenAccept"));

                Ui.Form.statusOnline = false;
                // Speed 0 and the odometer never moves, so drivenKm stays 0 up to the delivery.
                JObject idle = Frames.Job("Jihlava", 1007).With("TruckValues.CurrentValues.DashboardValues.Speed.Value", 0);
                int still = Start(idle);
                Frames.Write(idle.With("SpecialEventsValues", new { OnJob = false, JobDelivered = true }));
                Ui.WaitUntil(() => (string)Ui.Cell(still, "status") == languages.stringy.error, "delivery without distance");
                Assert.True(File.Exists(Nastaveni.folderErrors + still + ".tb"));
            });
        }

        [Fact]
        public void ListedProcessAndConsoleChangeReachTheDelivery()
        {
            // A game log under HOME with a multiplayer session line and a "warp 2" entry; the test
            // expects a "3-warp" cheat with path "2" and multiplayer set.
            string log = Path.Combine(StandIns.Home, "Euro Truck Simulator 2", "game.log.txt");
            Ui.Run(() =>
            {
                Ready();
                Directory.CreateDirectory(Path.GetDirectoryName(log));
                File.WriteAllText(log, "00:00:01.000 : [MP] Session running.\n00:00:05.123 : warp 2\n");
                // The test expects a cheat named after this listed process name once the matching
                // process is running.
                Ui.Form.jsonUser.processes.Add("sleep");
                using (Process sleep = Process.Start("sleep", "60"))
                {
                    try
                    {
                        Start(Frames.Job("Tabor", 1008));
                        // Allows 30 s instead of 20, since both the faul count and the process
                        // entry must appear.
                        Ui.WaitUntil(() => Actual.dataDecrypted.faul == 3 && Actual.dataDecrypted.cheats.Any(c => c.name == "sleep"), "cheats recorded", 30);
                        Assert.Contains(Actual.dataDecrypted.cheats, c => c.name == "3-warp" && c.path == "2");
                        Assert.True(Nastaveni.multiplayer);
                    }
                    finally
                    {
                        // Cleanup runs even on failure, so later tests see neither the process,
                        // the list entry nor the log.
                        sleep.Kill();
                        Ui.Form.jsonUser.processes.Clear();
                        File.Delete(log);
                    }
                }
            });
        }

        /// <summary>
        /// A single frame moving the odometer from 1000 to 1010 is booked as 10 km without the
        /// client, not as driven distance.
        /// </summary>
        [Fact]
        public void JumpsGoToDrivenWithoutClient()
        {
            Ui.Run(() =>
            {
                Ready();
                JObject job = Frames.Job("Brod", 1009);
                Start(job);
                Frames.Write(job.With("TruckValues.CurrentValues.DashboardValues.Odometer", 1010));
                Ui.WaitUntil(() => Actual.dataDecrypted.drivenKmWithoutCL == 10, "jump booked");
                // Pumps further ticks to show the jump never moves into drivenKm.
                Ui.Pass(1200);
                Assert.Equal(0, Actual.dataDecrypted.drivenKm);
            });
        }

        /// <summary>
        /// Each speed event is recorded once, however many ticks pass at that speed.
        /// </summary>
        [Fact]
        public void SpeedEventsAreRecordedOnce()
        {
            Ui.Run(() =>
            {
                Ready();
                JObject job = Frames.Job("Cheb", 1010);
                Start(job);
                Assert.True(Actual.dataDecrypted.clean);
                // 30 m/s is 108 km/h; the test expects this to mark the delivery as not clean.
                Frames.Write(job.With("TruckValues.CurrentValues.DashboardValues.Speed.Value", 30));
                Ui.WaitUntil(() => Has(_Event.SpeedSuspiciousOverMax), "over the game's maximum");
                Assert.False(Actual.dataDecrypted.clean);
                // 55 m/s × 3.6 = 198 km/h, which is over 180 and also becomes maxSpeedKph.
                Frames.Write(job.With("TruckValues.CurrentValues.DashboardValues.Speed.Value", 55));
                Ui.WaitUntil(() => Has(_Event.SpeedSuspiciousOver180), "over 180 km/h");
                // 2200 ms of further ticks at 198 km/h would add duplicates if events were
                // recorded per tick.
                Ui.Pass(2200);
                foreach (_Event id in new[] { _Event.SpeedViolation, _Event.SpeedSuspiciousOverMax, _Event.SpeedSuspiciousOver180 })
                    Assert.Single(Actual.dataDecrypted.events, e => e.id == (int)id);
                Assert.Equal(198, Actual.dataDecrypted.maxSpeedKph);
            });
        }

        [Fact]
        public void RefuelAwayFromTheStartIsCounted()
        {
            Ui.Run(() =>
            {
                Ready();
                JObject job = Frames.Job("Most", 1011);
                Start(job);
                // Stopped at the start position (100, 100), with a 150 refuel at game time 10010;
                // after 2200 ms nothing is counted.
                JObject stopped = job.With("TruckValues.CurrentValues.DashboardValues.Speed.Value", 0).With("CommonValues.GameTime.Value", 10010).With("GamePlay.RefuelEvent.Amount", 150);
                Frames.Write(stopped);
                Ui.Pass(2200);
                Assert.Equal(0, Actual.dataDecrypted.fuelRefuel);

                // A driving frame with a later game time, between the two stops.
                Frames.Write(job.With("CommonValues.GameTime.Value", 10020));
                Ui.Pass(1200);
                // Stopped again at X 500, away from the start, with a later game time; the same
                // 150 is now counted, and only once.
                Frames.Write(stopped.With("CommonValues.GameTime.Value", 10030).With("TruckValues.Positioning.TruckPosition.Position.X", 500));
                Ui.WaitUntil(() => Actual.dataDecrypted.fuelRefuel == 150, "refuel counted");
                Assert.Single(Actual.dataDecrypted.events, e => e.id == (int)_Event.RefuelEvent);
            });
        }

        /// <summary>
        /// When the selected profile changes mid-job, the current delivery is dropped while its
        /// file stays on disk.
        /// </summary>
        [Fact]
        public void DeliveryOfAnotherProfileIsDropped()
        {
            Ui.Run(() =>
            {
                Ready();
                int id = Start(Frames.Job("Kladno", 1012));
                Nastaveni.gp = new GameProfile { profile = "Other" };
                Ui.WaitUntil(() => Actual == null, "delivery dropped");
                Assert.True(File.Exists(Nastaveni.folderDeliveries + id + ".tb"));
            });
        }
    }
}
