/*
 * Tests the client's readers of game data against files, registry keys and save text that each
 * test writes itself. The readers cover the game log (profile, console changes, multiplayer
 * session), the multiplayer chat logs, save files, plates, trailer details, DLC lists and the game
 * version. xUnit builds a new instance per test and calls Dispose after it. The constructor and
 * Dispose set and reset Nastaveni.hra and Nastaveni.gp around each test, and Dispose removes the
 * game log.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TB_Client.classes;
using Xunit;

namespace TB_Client.Tests
{
    /// <summary>
    /// The readers of the game's files, on files written under the test's HOME; they run off the
    /// window's thread, so its timer leaves Nastaveni.hra as each test sets it.
    /// </summary>
    [Collection("client")]
    public class GameFilesTests : IDisposable
    {
        private static readonly string GameFolder = Path.Combine(StandIns.Home, "Euro Truck Simulator 2");
        private static readonly string GameLog = Path.Combine(GameFolder, "game.log.txt");

        public GameFilesTests()
        {
            Directory.CreateDirectory(GameFolder);
            Nastaveni.hra = "ets";
            Nastaveni.gp = new GameProfile { profile = "Driver" };
        }

        public void Dispose()
        {
            File.Delete(GameLog);
            Nastaveni.hra = "nic";
            Nastaveni.gp = new GameProfile();
        }

        private static void Log(params string[] lines)
        {
            // Overwrites the whole log on each call. Every line ends with "\r\n", the last one
            // included.
            File.WriteAllText(GameLog, string.Join("\r\n", lines) + "\r\n");
        }

        [Fact]
        public void ProfileAndSaveFolderComeFromTheGameLog()
        {
            // Gives a Steam path and an active Steam user, so the save path is built under Steam's
            // userdata.
            RegistryKey steam = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Valve\\Steam");
            steam.SetValue("SteamPath", "/home/u/.steam");
            steam.CreateSubKey("ActiveProcess").SetValue("ActiveUser", 4242);
            Log("00:00:01.000 : New profile selected 'Driver'",
                "00:00:02.000 : Loading save '/steam/profiles/447269766572/save/autosave'",
                "00:00:03.000 : Sector force finished.");
            GameProfile fromSteam = new getGameProfile().check();
            Assert.Equal("Driver", fromSteam.profile);
            Assert.Equal("447269766572", fromSteam.profileHex);
            // The Steam path's forward slashes become backslashes, and the ActiveUser 4242 and the
            // profile folder named in the log are joined into it.
            Assert.Equal("\\home\\u\\.steam\\userdata\\4242\\227300\\remote\\profiles\\447269766572\\save\\", fromSteam.savePath);

            // Without ActiveProcess, the save path falls back to the profiles folder under
            // Nastaveni.homedirEts, as checked below.
            steam.DeleteSubKeyTree("ActiveProcess");
            Log("00:00:01.000 : New profile selected 'Local'",
                "00:00:02.000 : Loading save '/home/profiles/4C6F63616C/save/autosave'",
                "00:00:03.000 : Garage update finished.");
            Nastaveni.gp = new GameProfile();
            getGameProfile watcher = new getGameProfile();
            // The watcher publishes into Nastaveni.gp from its own thread, so the results are
            // awaited instead of read at once.
            watcher.threadStart();
            try
            {
                Ui.WaitUntil(() => Nastaveni.gp.profile == "Local", "profile published");
                Assert.Equal(Nastaveni.homedirEts + "\\Euro Truck Simulator 2\\profiles\\4C6F63616C\\save\\", Nastaveni.gp.savePath);
                GameProfile local = Nastaveni.gp;
                Log("00:00:01.000 : New profile selected 'Second'",
                    "00:00:02.000 : Loading save '/home/profiles/5365636F6E64/save/autosave'",
                    "00:00:03.000 : Garage update finished.");
                // A profile switch publishes a new GameProfile object. The earlier object still
                // reads "Local", so a holder of the old reference sees no change.
                Ui.WaitUntil(() => Nastaveni.gp.profile == "Second" && Nastaveni.gp != local, "switched profile published");
                Assert.Equal("Local", local.profile);
                // An "exit" line in the log makes the published profile empty.
                File.AppendAllText(GameLog, "00:00:09.000 : exit\r\n");
                Ui.WaitUntil(() => Nastaveni.gp.profile == "", "profile left");
            }
            finally
            {
                // Stops the watcher and removes the registry key even when a wait times out.
                watcher.alive = false;
                Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Valve\\Steam");
            }

            steam = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Valve\\Steam");
            Log("00:00:01.000 : New profile selected 'Driver'",
                "00:00:02.000 : Loading save '/steam/profiles/447269766572/save/autosave'",
                "00:00:03.000 : Sector force finished.");
            // The key now has no ActiveProcess, yet the path still holds the user 4242 read
            // earlier.
            Assert.Contains("\\userdata\\4242\\227300\\", new getGameProfile().check().savePath);
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Valve\\Steam");
        }

        [Fact]
        public void ConsoleChangesAreFoundInTheGameLog()
        {
            readGameConfig config = new readGameConfig();
            // warp 0.5 gives no result, while warp 1.5 does.
            Log("00:00:05.123 : warp 0.5");
            Assert.Null(config.checkFaul());
            Log("00:00:05.123 : warp 1.5");
            // A found change comes back as name "number-command", the same number as title and the
            // value as path.
            Assert.Equal(new[] { "3-warp", "3", "1.5" }, Read(config.checkFaul()));
            Log("00:00:05.123 : t_locked_fps 30");
            Assert.Equal(new[] { "11-t_locked_fps", "11", "30" }, Read(config.checkFaul()));
            // The "uset" prefix does not hide the command.
            Log("00:00:05.123 : uset t_averaging_window_length 0");
            Assert.Equal("12-t_averaging_window_length", config.checkFaul().name);
            Log("00:00:05.123 : t_averaging_window_duration 0");
            Assert.Equal("13-t_averaging_window_duration", config.checkFaul().name);
            // With an empty profile, nothing is reported, even though the log line is unchanged.
            Nastaveni.gp = new GameProfile();
            Assert.Null(config.checkFaul());
        }

        private static string[] Read(CheckProcess found)
        {
            // Reads back the three fields in which checkFaul returns the command, its number and
            // its value.
            return new[] { found.name, found.title, found.path };
        }

        [Fact]
        public void MultiplayerSessionIsTheNewestMarker()
        {
            readGameConfig config = new readGameConfig();
            // Only the newest marker decides, so running after closed gives true and the reverse
            // gives false.
            Log("00:00:01.000 : [MP] Session closed.", "00:00:02.000 : [MP] Session running.");
            Assert.True(config.checkSessionGame());
            Log("00:00:01.000 : [MP] Session running.", "00:00:02.000 : [MP] Session closed.");
            Assert.False(config.checkSessionGame());
            // A running marker followed by any other line counts as no session.
            Log("00:00:01.000 : [MP] Session running.", "00:00:02.000 : New profile selected 'Driver'");
            Assert.False(config.checkSessionGame());
        }

        [Fact]
        public void MultiplayerServerComesFromTheNewestChatLog()
        {
            string logs = Path.Combine(StandIns.Home, "ETS2MP", "logs");
            Directory.CreateDirectory(logs);
            // With no chat log at all, the reader answers "err".
            Assert.Equal("err", new truckersMPserver().checkServer());
            File.WriteAllText(Path.Combine(logs, "chat_old.txt"), "Connecting to Old server...\nConnection established\n");
            // The older file is dated a day back, so the newest by last write time is the one
            // read. Its "[12:00]" prefixes do not stop the name between "Connecting to " and "
            // server" from being found.
            File.SetLastWriteTime(Path.Combine(logs, "chat_old.txt"), DateTime.Now.AddDays(-1));
            File.WriteAllText(Path.Combine(logs, "chat_new.txt"), "[12:00] Connecting to Simulation 1 server...\n[12:00] Connection established\n");
            try
            {
                Assert.Equal("Simulation 1", new truckersMPserver().checkServer());
            }
            finally
            {
                Directory.Delete(logs, true);
            }
        }

        [Fact]
        public void PlainSaveIsCopiedAndEncryptedOneFails()
        {
            string plain = Path.Combine(StandIns.Home, "plain.sii");
            string copy = Path.Combine(StandIns.Home, "copy.sii");
            File.WriteAllText(plain, "SiiN\n{\n}\n");
            // A save starting with "SiiN" is copied unchanged and gives 1.
            Assert.Equal(1, new Desifrator().desifruj(plain, copy));
            Assert.Equal(File.ReadAllText(plain), File.ReadAllText(copy));

            string encrypted = Path.Combine(StandIns.Home, "encrypted.sii");
            string none = Path.Combine(StandIns.Home, "none.sii");
            File.WriteAllText(encrypted, "ScsC\u0001\u0002");
            // A file starting with "ScsC" gives -1 and leaves no output file.
            Assert.Equal(-1, new Desifrator().desifruj(encrypted, none));
            Assert.False(File.Exists(none));
        }

        [Fact]
        public void InstalledDlcsArePostedWhenTheServiceListsDiffer()
        {
            StandIns.ServiceRunning();
            RegistryKey apps = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Valve\\Steam\\Apps");
            apps.CreateSubKey("304212").SetValue("Installed", 1);
            // Installed 0 keeps 304213 out of the posted dlc_ets list, while the installed 304212
            // and 1209460 are posted.
            apps.CreateSubKey("304213").SetValue("Installed", 0);
            apps.CreateSubKey("1209460").SetValue("Installed", 1);
            try
            {
                new game_dlcs().get_dlc(new List<int>(), new List<int> { 304212, 304213 }, new List<int> { 1209460 }, new List<int> { 1209460 });
                // Polls the service output for the "dlc" line, since the post arrives after
                // get_dlc returns.
                Ui.WaitUntil(() => StandIns.ServiceOutput.Any(line => line.StartsWith("dlc") && line.Contains("dlc_ets=[304212]") && line.Contains("dlc_ats=[1209460]")), "DLCs posted");
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Valve\\Steam");
            }
        }

        /// <summary>
        /// The player's trailer t1 is the one the company delivered. t1 pulls t2 through
        /// slave_trailer, and its accessories give the body (a0) and the paint job (a1).
        /// </summary>
        private const string Save = "player : _nameless.p {\r\n assigned_truck: _nameless.v1\r\n assigned_trailer: _nameless.t1\r\n}\r\n"
            + "company : company.volatile.acme.praha {\r\n delivered_trailer: _nameless.t1\r\n}\r\n"
            + "vehicle : _nameless.v1 {\r\n license_plate: \"1AB 2345\"\r\n}\r\n"
            + "trailer : _nameless.t1 {\r\n slave_trailer: _nameless.t2\r\n accessories[0]: _nameless.a0\r\n accessories[1]: _nameless.a1\r\n license_plate: \"TR 1\"\r\n}\r\n"
            + "trailer : _nameless.t2 {\r\n slave_trailer: null\r\n license_plate: \"TR 2\"\r\n}\r\n"
            + "vehicle_accessory : _nameless.a0 {\r\n data_path: \"/def/vehicle/trailer/krone/coolliner/chassis.sii\"\r\n}\r\n"
            + "vehicle_paint_job_accessory : _nameless.a1 {\r\n data_path: \"/def/vehicle/trailer/krone/company_paint_job/acme.sii\"\r\n}\r\n";

        [Fact]
        public void PlatesComeFromTheSaveWithSlaveTrailersFirst()
        {
            game_plate_truck plates = new game_plate_truck();
            // Spaces are dropped from the plate, so "1AB 2345" gives "1AB2345".
            Assert.Equal("1AB2345", plates.truck(Save));
            // The chain is listed from the last slave back, so t2 "TR 2" comes before t1 "TR 1",
            // joined by "|".
            Assert.Equal("TR2|TR1", plates.trailer(Save));
        }

        [Fact]
        public void TrailerBodyAndPaintJobComeFromTheSave()
        {
            // The body is the data_path between "/def/vehicle/trailer/" and ".sii", and the paint
            // is the company_paint_job file name, giving "acme". The second reader joins the
            // body's first two segments as "krone_coolliner".
            Assert.Equal(Tuple.Create("krone/coolliner/chassis", "acme"), new game_trailer_detect().FindDelivery(Save));
            Assert.Equal("krone_coolliner", new game_trailer_detectSAVE().FindDelivery(Save));

            // The first company block now has a null delivered_trailer and a later block names t1.
            // Both readers then give empty results.
            string laterCompany = Save.Replace("delivered_trailer: _nameless.t1\r\n}\r\n", "delivered_trailer: null\r\n}\r\ncompany : company.volatile.acme.brno {\r\n delivered_trailer: _nameless.t1\r\n}\r\n");
            Assert.Equal(Tuple.Create("", ""), new game_trailer_detect().FindDelivery(laterCompany));
            Assert.Equal("", new game_trailer_detectSAVE().FindDelivery(laterCompany));

            // t1's body accessory no longer has a block, so the body is empty while the paint is
            // still found.
            string noAccessory = Save.Replace("vehicle_accessory : _nameless.a0 {", "vehicle_accessory : _nameless.a9 {");
            Assert.Equal(Tuple.Create("", "acme"), new game_trailer_detect().FindDelivery(noAccessory));
            Assert.Equal("", new game_trailer_detectSAVE().FindDelivery(noAccessory));

            // A paint job outside company_paint_job gives an empty paint.
            string ownPaint = Save.Replace("krone/company_paint_job/acme.sii", "krone/paint_job/default.sii");
            Assert.Equal(Tuple.Create("krone/coolliner/chassis", ""), new game_trailer_detect().FindDelivery(ownPaint));
        }

        [Fact]
        public void GameVersionIsTheExecutablesElseTheStoredOne()
        {
            string executable = typeof(Form1).Assembly.Location;
            // Game 1 reads the ProductVersion of the given executable. The test assembly's file
            // serves for this because it carries a version.
            Assert.Equal(FileVersionInfo.GetVersionInfo(executable).ProductVersion, new Game().getGameVersion(1, executable));
            Assert.False(string.IsNullOrEmpty(new Game().getGameVersion(1, executable)));
            Nastaveni.verzeAts = "1.49.2";
            // For game 2, a missing executable makes the reader return the stored
            // Nastaveni.verzeAts.
            Assert.Equal("1.49.2", new Game().getGameVersion(2, Path.Combine(StandIns.Home, "missing.exe")));
        }
    }
}
