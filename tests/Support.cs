/*
 * Shared test support: a single STA thread owns the main window and runs every test body on it,
 * and external processes are started so the window's telemetry and network calls have something to
 * talk to. Telemetry frames are built as JSON and written into the map file. Ui.Run queues a test
 * onto that thread and rethrows its failure on the caller. Waits on that thread pump messages, so
 * the window's timer and posted calls run between checks. StandIns records every process it
 * launches so StopAll can kill them, either when the collection fixture is disposed or at process
 * exit. Parallelization is off because all tests share one window and one set of processes.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using TB_Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TB_Client.Tests
{
    /// <summary>
    /// The window's thread: the main window is built once, as Program builds it, and the tests of
    /// the window run on its thread; their waits pump its messages, so its timer and handed-on
    /// calls run. Tests that run elsewhere leave the timer still.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Run adds one action per test, and the thread's consuming loop runs them one at a time in
        /// order, so two tests never touch the window at once.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        /// <summary>
        /// The Form getter creates this on first read and never resets it, so every test shares one
        /// window.
        /// </summary>
        private static Form1 form;
        private static readonly Thread thread;

        static Ui()
        {
            // The loop blocks while the queue is empty and never ends, because nothing calls
            // CompleteAdding; the background flag lets the test process exit anyway.
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            // Windows Forms needs an STA thread, and the apartment can only be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Kills the launched processes even when the collection fixture's Dispose never runs.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => StandIns.StopAll();
        }

        public static Form1 Form
        {
            get
            {
                if (form == null)
                {
                    // Show creates the window handle that the timer and handed-on calls need. The
                    // handle belongs to whichever thread first reads Form, so that first read has
                    // to come from inside Run.
                    form = new Form1(true);
                    form.Show();
                }
                return form;
            }
        }

        /// <summary>
        /// Blocks the caller until the queued test finishes, then rethrows its exception through
        /// ExceptionDispatchInfo, so the runner reports the original stack trace. Globals.form is
        /// set before each test body runs.
        /// </summary>
        public static void Run(Action test)
        {
            // Written on the window thread and read after done.Wait returns, which orders the
            // write before the read.
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        Globals.form = Form;
                        test();
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    // Set outside the try, so the waiter is released whether the test passed or
                    // threw; without it Run would block forever.
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// Polls every 20 ms and checks the condition at least once, even when seconds is 0. With
        /// the default of 20, a condition that is still false after 20 s throws a TimeoutException
        /// naming what.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Waited in vain for: " + what);
                // On the window thread the timer can only tick while messages are pumped; without
                // DoEvents, a condition that depends on it would never change. On other threads
                // the method just sleeps.
                if (Thread.CurrentThread == thread)
                    Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Pumps for a while, so that frames and ticks that should change nothing have passed.
        /// </summary>
        public static void Pass(int milliseconds)
        {
            // DoEvents pumps the calling thread's queue; the tests call this inside Run, so the
            // queue pumped is the window's.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static DataGridViewRow Row(int id)
        {
            // Unboxes each row's id cell as an int and returns the first row that matches, or null
            // when none does.
            return Form.panelLogged.gridDeliveries.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (int)r.Cells["id"].Value == id);
        }

        public static object Cell(int id, string column)
        {
            DataGridViewRow row = Row(id);
            // Null when the row is missing, so WaitUntil conditions that compare a cell stay false
            // until the row appears.
            return row == null ? null : row.Cells[column].Value;
        }
    }

    /// <summary>
    /// All the tests share the window; once they have run, it is closed as a user closes it, and
    /// the stand-ins are stopped.
    /// </summary>
    [CollectionDefinition("client")]
    public class ClientCollection : ICollectionFixture<ClientCollection.Closing>
    {
        /// <summary>
        /// xUnit creates one instance for the "client" collection and disposes it after the
        /// collection's last test.
        /// </summary>
        public class Closing : IDisposable
        {
            public void Dispose()
            {
                // Closing goes through Run so it happens on the window thread. If no test ever
                // read Form, this creates the window first.
                Ui.Run(() => Ui.Form.Close());
                // Also hooked to ProcessExit; running it twice does no harm, because failed kills
                // are swallowed.
                StandIns.StopAll();
            }
        }
    }

    /// <summary>
    /// The stand-ins of stubs/: the game and the service, started as the README starts them.
    /// </summary>
    static class StandIns
    {
        /// <summary>
        /// The helper executables are looked up next to the test assembly.
        /// </summary>
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Read once. If HOME is unset, this is null and the Path.Combine calls that use it throw.
        /// </summary>
        public static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        /// <summary>
        /// Never pruned, so processes that have already exited or been killed stay in the list.
        /// </summary>
        private static readonly List<Process> started = new List<Process>();
        /// <summary>
        /// A local address where nothing listens, so calls to the service fail at once.
        /// </summary>
        public const string NoService = "http://127.0.0.1:9/prod";
        /// <summary>
        /// Null after StopGame, which makes the next GameRunning launch a fresh process.
        /// </summary>
        private static Process game;
        private static Process service;
        /// <summary>
        /// Kept so later calls can point url_php back at the service after Ready has set it to
        /// NoService.
        /// </summary>
        private static string serviceUrl;
        /// <summary>
        /// Filled from the process's output-reader thread, hence the concurrent queue. It is never
        /// cleared, so checks over it also see lines from earlier tests.
        /// </summary>
        public static readonly ConcurrentQueue<string> ServiceOutput = new ConcurrentQueue<string>();

        /// <summary>
        /// The game stand-in runs and the window's timer has started telemetry for it.
        /// </summary>
        public static void GameRunning()
        {
            if (game == null || game.HasExited)
            {
                // One compact idle frame per line. TelemetryTests passes this same file to the
                // second game process.
                string frames = Path.Combine(Path.GetTempPath(), "idle.jsonl");
                File.WriteAllText(frames, Frames.Idle().ToString(Newtonsoft.Json.Formatting.None) + "\n");
                game = Start(Path.Combine(Folder, "eurotrucks2"), frames + " 100");
            }
            // Waits even when the process was already running, until the window's timer has
            // noticed it and telemetry has data.
            Ui.WaitUntil(() => Ui.Form.telemetry.isRunning && Ui.Form.telemetry.data != null, "telemetry started");
        }

        public static void StopGame()
        {
            // Needs a game started by GameRunning; on null this throws. WaitForExit makes the
            // process gone before the caller waits for telemetry to stop.
            game.Kill();
            game.WaitForExit();
            game = null;
        }

        /// <summary>
        /// The service stand-in on a free local port, with the client's url_php pointed at it.
        /// </summary>
        public static void ServiceRunning()
        {
            // Started once per test run and never restarted.
            if (service == null)
            {
                // Port 0 asks the system for a free port; the probe is stopped so the service can
                // bind that port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                service = Start("mono", Path.Combine(Folder, "server.exe") + " " + port);
                // The handler is attached before BeginOutputReadLine so no line is missed; null
                // Data marks the end of the stream.
                service.OutputDataReceived += (s, e) => { if (e.Data != null) ServiceOutput.Enqueue(e.Data); };
                service.BeginOutputReadLine();
                // The service is only used once it has printed a line starting with "listening".
                Ui.WaitUntil(() => ServiceOutput.Any(line => line.StartsWith("listening")), "service listening");
                serviceUrl = "http://127.0.0.1:" + port + "/prod";
            }
            // Set on every call, because Ready points url_php at NoService before each test.
            Nastaveni.url_php = serviceUrl;
        }

        private static Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            // Redirecting standard output requires UseShellExecute to be false.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            started.Add(process);
            return process;
        }

        public static void StopAll()
        {
            // Kill throws for processes that have already exited; each one is caught so the rest
            // are still killed.
            foreach (Process process in started)
            {
                try
                {
                    process.Kill();
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Telemetry frames, written into the map file as the game's plug-in writes them.
    /// </summary>
    static class Frames
    {
        /// <summary>
        /// A frame with the SDK active and no job. Tests write it to clear the current job between
        /// steps.
        /// </summary>
        public static JObject Idle()
        {
            return JObject.FromObject(new { SdkActive = true, Game = 1 });
        }

        /// <summary>
        /// A job of the first game, loaded, trailer attached, driving at 20 m/s (72 km/h).
        /// </summary>
        public static JObject Job(string source, uint deliveryTime)
        {
            // The tests expect remainingDeliveryTime 500 and distanceFromNavigation 250 (from
            // 250000) from this frame. CitySourceId is the source in lower case, so Job("Praha",
            // …) yields "praha", which is how the tests recognise their job.
            return JObject.FromObject(new
            {
                SdkActive = true,
                Game = 1,
                CommonValues = new { Scale = 19, GameTime = new { Value = 10000 } },
                JobValues = new
                {
                    CargoLoaded = true,
                    Market = "cargo_market",
                    PlannedDistanceKm = 300,
                    DeliveryTime = new { Value = deliveryTime },
                    RemainingDeliveryTime = new { Value = 500 },
                    CitySource = source,
                    CitySourceId = source.ToLower(),
                    CityDestination = "Brno",
                    CityDestinationId = "brno",
                    CompanySource = "Depot",
                    CompanySourceId = "depot",
                    CompanyDestination = "Store",
                    CompanyDestinationId = "store",
                    CargoValues = new { Id = "apples", Name = "Apples", Mass = 12000 }
                },
                TruckValues = new
                {
                    ConstantsValues = new { Id = "truck.one", Brand = "Brand", Name = "One", LicensePlate = "1AB 2345", LicensePlateCountryId = "cz", CapacityValues = new { Fuel = 400 } },
                    CurrentValues = new
                    {
                        DashboardValues = new { Odometer = 1000, Speed = new { Value = 20 }, FuelValue = new { Amount = 300 } },
                        WheelsValues = new { OnGround = new[] { true, true, true, true } }
                    },
                    Positioning = new { TruckPosition = new { Position = new { X = 100, Z = 100 } } }
                },
                TrailerValues = new[] { new { Attached = true, Id = "trailer.one", LicensePlate = "TR 001", LicensePlateCountryId = "cz" } },
                NavigationValues = new { NavigationDistance = 250000, SpeedLimit = new { Value = 25 } },
                SpecialEventsValues = new { OnJob = true }
            });
        }

        /// <summary>
        /// Works on a deep clone, so a base frame can be reused across many variants. Missing
        /// intermediate objects are created: for example, "GamePlay.RefuelEvent.Amount" on a Job
        /// frame adds both GamePlay and RefuelEvent. The last name replaces its value wholesale, so
        /// replacing SpecialEventsValues drops OnJob unless it is given again. The cast throws if a
        /// middle name holds an array or a plain value.
        /// </summary>
        public static JObject With(this JObject frame, string path, object value)
        {
            JObject copy = (JObject)frame.DeepClone();
            JObject node = copy;
            string[] names = path.Split('.');
            for (int i = 0; i < names.Length - 1; i++)
                node = (JObject)(node[names[i]] ?? (node[names[i]] = new JObject()));
            node[names[names.Length - 1]] = JToken.FromObject(value);
            return copy;
        }

        public static void Write(JObject frame)
        {
            // Overwrites the whole map file with one compact frame, so each write fully replaces
            // the previous frame.
            File.WriteAllText(SCSSdkClient.SCSSdkTelemetry.MapFile, frame.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
