// Stand-in for the telemetry SDK's reader. The game's plug-in shares each frame through the map
// "Local\TBTelemetry"; here that map is the JSON file TBTelemetry.json in the temp folder, which the
// game stand-in (stubs/game) writes. It is read about ten times a second on a pool thread.
using Newtonsoft.Json;
using SCSSdkClient.Object;
using System;
using System.IO;
using System.Threading;

namespace SCSSdkClient
{
    public class SCSSdkTelemetry : IDisposable
    {
        public static readonly string MapFile = Path.Combine(Path.GetTempPath(), "TBTelemetry.json");
        private const int UpdateInterval = 100;

        public event TelemetryData Data;
        public event EventHandler JobStarted;
        public event EventHandler JobCancelled;
        public event EventHandler JobDelivered;
        public event EventHandler RefuelStart;
        public event EventHandler RefuelEnd;
        public event EventHandler RefuelPayed;
        public event EventHandler Fined;
        public event EventHandler Tollgate;
        public event EventHandler Ferry;
        public event EventHandler Train;

        private readonly Timer timer;
        private bool disposed;
        private DateTime lastWrite;
        private SCSTelemetry.SpecialEvents last = new SCSTelemetry.SpecialEvents();

        public SCSSdkTelemetry()
        {
            timer = new Timer(Update, null, UpdateInterval, Timeout.Infinite);
        }

        /// <summary>
        /// Reads the next frame again after a handler failed, which stopped the reading.
        /// </summary>
        public void resume()
        {
            lock (timer)
            {
                if (!disposed)
                    timer.Change(UpdateInterval, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (timer)
            {
                disposed = true;
                timer.Dispose();
            }
        }

        private void Update(object state)
        {
            SCSTelemetry frame;
            bool newTimestamp;
            try
            {
                DateTime written = File.GetLastWriteTimeUtc(MapFile);
                newTimestamp = written != lastWrite;
                lastWrite = written;
                // Shared for writing too, so the map's writer is never refused while a frame is read.
                using (StreamReader reader = new StreamReader(new FileStream(MapFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    frame = JsonConvert.DeserializeObject<SCSTelemetry>(reader.ReadToEnd());
            }
            catch (Exception)
            {
                // No map yet, or a frame that cannot be read: it is skipped.
                frame = null;
                newTimestamp = false;
            }
            try
            {
                if (frame != null)
                {
                    SCSTelemetry.SpecialEvents flags = frame.SpecialEventsValues;
                    SCSTelemetry.SpecialEvents before = last;
                    last = flags;
                    Data?.Invoke(frame, newTimestamp);
                    Raise(JobStarted, flags.OnJob, before.OnJob);
                    Raise(JobCancelled, flags.JobCancelled, before.JobCancelled);
                    Raise(JobDelivered, flags.JobDelivered, before.JobDelivered);
                    Raise(RefuelStart, flags.Refuel, before.Refuel);
                    Raise(RefuelEnd, !flags.Refuel, !before.Refuel);
                    Raise(RefuelPayed, flags.RefuelPayed, before.RefuelPayed);
                    Raise(Fined, flags.Fined, before.Fined);
                    Raise(Tollgate, flags.Tollgate, before.Tollgate);
                    Raise(Ferry, flags.Ferry, before.Ferry);
                    Raise(Train, flags.Train, before.Train);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("! Telemetry handler failed, reading stops until resume(): " + ex.Message);
                return;
            }
            resume();
        }

        private void Raise(EventHandler handler, bool now, bool before)
        {
            if (now && !before)
                handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
