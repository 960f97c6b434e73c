using System;
using System.Collections.Generic;
using System.Net;

namespace TB_Client
{
    /// <summary>
    /// The client's settings and shared state, read and written from the form, the telemetry and
    /// the readers of the game's files.
    /// </summary>
    class Nastaveni
    {
        /// <summary>
        /// The running game: "ets", "ats", or "nic" when none runs.
        /// </summary>
        public static string hra = "nic";
        public static GameProfile gp = new GameProfile();

        /// <summary>
        /// The client's own folders; each ends with a separator, as file names are appended
        /// directly. The main window creates them at start.
        /// </summary>
        public static string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\TB Client\\";
        public static string folderDeliveries = documents + "deliveries\\";
        public static string folderDelivered = documents + "delivered\\";
        public static string folderErrors = documents + "errors\\";
        /// <summary>
        /// The folders that hold "Euro Truck Simulator 2" and "American Truck Simulator".
        /// </summary>
        public static string homedirEts = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public static string homedirAts = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public static string verze = "1.0";
        public static string verzeBuild = "1";
        public static string verzeEts;
        public static string verzeAts;

        /// <summary>
        /// The service's addresses; the defaults come from the application's settings.
        /// </summary>
        public static string url = Properties.Settings.Default.url;
        public static string url_php = Properties.Settings.Default.url_php;

        public static int userId;
        public static string TBname = "TB_Client";
        /// <summary>
        /// The multiplayer server of the session, "-" while unknown and "err" when not found.
        /// </summary>
        public static string serverConnected = "-";
        /// <summary>
        /// True while a multiplayer session runs.
        /// </summary>
        public static bool multiplayer;
        public static CheckProcess commandForbidden;
        public static List<CheckProcess> listProcesses = new List<CheckProcess>();
        public static List<int> delivering = new List<int>();
        public static List<int> uploaded = new List<int>();
        /// <summary>
        /// The service's time in Unix seconds, 0 while unknown.
        /// </summary>
        public static int serveDate;
        public static float drivenKm;
        public static bool isInLogLimited;
        public static bool isInLogHuge;
        public static WebClient wc_login = new WebClient();
    }
}
