using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TB_Client.classes;
using TB_Client.controllers;

namespace TB_Client
{
    /// <summary>
    /// The main window: the logged panel with its side menu and the deliveries grid, and a timer
    /// that follows the game and drives Telemetry.
    /// </summary>
    public class Form1 : Form
    {
        public logged panelLogged;
        /// <summary>
        /// Account data; its defaults stand until the service fills it.
        /// </summary>
        public Json jsonUser = new Json();
        /// <summary>
        /// True while the service answers.
        /// </summary>
        public bool statusOnline;
        public string verze = Nastaveni.verze;
        public string verzeBuild = Nastaveni.verzeBuild;
        /// <summary>
        /// The side menu's hover and highlight colour.
        /// </summary>
        public Color menuHighlight = Color.FromArgb(58, 114, 189);
        /// <summary>
        /// The .tb files of the deliveries folder, as LoadDeliveriesFiles last listed them.
        /// </summary>
        public string[] filesDeliveriesMe = new string[0];
        internal Telemetry telemetry = new Telemetry();
        private Timer timer;
        private bool uploadsChecked;

        /// <summary>
        /// Program passes true on every start; nothing depends on the argument.
        /// </summary>
        public Form1(bool start)
        {
            Globals.form = this;
            Directory.CreateDirectory(Nastaveni.folderDeliveries);
            Directory.CreateDirectory(Nastaveni.folderDelivered);
            Directory.CreateDirectory(Nastaveni.folderErrors);
            Text = "TB Client " + verze;
            ClientSize = new Size(900, 324);
            panelLogged = new logged();
            panelLogged.Dock = DockStyle.Fill;
            Controls.Add(panelLogged);
            LoadDeliveriesFiles();
            new Server().getServerDate();
            timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// Each second: which game runs, telemetry started or stopped with it and ticked while it
        /// runs, and, once the service has answered, the deliveries waiting for upload sent.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                Process[] ets = Process.GetProcessesByName("eurotrucks2");
                Process[] ats = Process.GetProcessesByName("amtrucks");
                Nastaveni.hra = ets.Length > 0 ? "ets" : ats.Length > 0 ? "ats" : "nic";
                if (Nastaveni.hra != "nic" && !telemetry.isRunning)
                {
                    if (ets.Length > 0)
                        Nastaveni.verzeEts = new Game().getGameVersion((int)_Game.Ets2, executable(ets[0]));
                    else
                        Nastaveni.verzeAts = new Game().getGameVersion((int)_Game.Ats, executable(ats[0]));
                    telemetry.isRunning = true;
                    telemetry.startTelemetry();
                }
                else if (Nastaveni.hra == "nic" && telemetry.isRunning)
                {
                    telemetry.isRunning = false;
                    telemetry.stopTelemetry();
                }
                if (telemetry.isRunning)
                    telemetry.callTick();
                if (statusOnline && !uploadsChecked)
                {
                    uploadsChecked = true;
                    new DeliveryFunctions().CheckUploadFolder();
                }
            }
            catch (Exception ex)
            {
                Log.update(" ! " + ex.ToString());
            }
        }

        private static string executable(Process process)
        {
            try
            {
                return process.MainModule.FileName;
            }
            catch
            {
                return "";
            }
        }

        public void LoadDeliveriesFiles()
        {
            filesDeliveriesMe = Directory.GetFiles(Nastaveni.folderDeliveries, "*.tb");
            foreach (string file in filesDeliveriesMe)
            {
                try
                {
                    DeliveryDetail detail = new DeliveryFunctions().LoadFile(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file)).dataDecrypted;
                    AddDelivery(detail.deliveryId, detail.gameId, detail.profile, detail.cargo, detail.citySource, detail.cityDestination, detail.drivenKm, detail.distanceFromPlanned, detail.maxSpeedKph, detail.market);
                }
                catch (Exception ex)
                {
                    Log.update(" - Delivery file not read: " + file + " (" + ex.Message + ")");
                }
            }
        }

        public void AddDelivery(int id, int gameId, string profile, string cargo, string from, string to, float driven, float planned, float maxSpeedKph, string market)
        {
            onUi(() =>
            {
                if (row(id) == null)
                    panelLogged.gridDeliveries.Rows.Add(id, (_Game)gameId, profile, cargo, from, to, driven, planned, null, maxSpeedKph, market, false, "", null, null);
            });
        }

        public void SetPlannedSave(int id, float km)
        {
            setCells(id, "plannedSave", km);
        }

        public void SetPlannedNav(int id, float km)
        {
            setCells(id, "plannedNav", km);
        }

        public void SetInWork(int id, bool inWork)
        {
            setCells(id, "inWork", inWork);
        }

        public void SetDistance(int id, float drivenKm, float maxSpeedKph, string market)
        {
            setCells(id, "driven", drivenKm, "maxSpeed", maxSpeedKph, "market", market);
        }

        /// <summary>
        /// Id 0 is the client's own status, shown below the grid with the profile in use; a
        /// serviceId of 0 means none.
        /// </summary>
        public void SetStatusDelivery(int id, int status, int serviceId)
        {
            string text = statusText((_StatusDelivery)status);
            if (id == 0)
                onUi(() => panelLogged.lblStatus.Text = Nastaveni.gp.profile != "" ? languages.stringy.profile + ": " + Nastaveni.gp.profile : text);
            else if (serviceId != 0)
                setCells(id, "status", text, "serviceId", serviceId);
            else
                setCells(id, "status", text);
        }

        /// <summary>
        /// The distance the service accepted, in the game's units scaled to kilometres.
        /// </summary>
        public void setDrivenAccept(int id, float km, int game)
        {
            setCells(id, "drivenAccept", km * (game == (int)_Game.Ats ? jsonUser.unit_ats : jsonUser.unit_ets));
        }

        private static string statusText(_StatusDelivery status)
        {
            switch (status)
            {
                case _StatusDelivery.StartSavingFile: return languages.stringy.job_found;
                case _StatusDelivery.Delivered: return languages.stringy.saved;
                case _StatusDelivery.Canceled: return languages.stringy.cancel;
                case _StatusDelivery.Accepted: return languages.stringy.sent;
                case _StatusDelivery.AcceptedDuplicate: return languages.stringy.duplicate;
                case _StatusDelivery.Refused: return languages.stringy.sent_not;
                case _StatusDelivery.NoProfile: return languages.stringy.name_notfound;
                default: return languages.stringy.error;
            }
        }

        /// <summary>
        /// Sets cells of a delivery's row, given as pairs of column name and value.
        /// </summary>
        private void setCells(int id, params object[] cells)
        {
            onUi(() =>
            {
                DataGridViewRow found = row(id);
                for (int i = 0; found != null && i < cells.Length; i += 2)
                    found.Cells[(string)cells[i]].Value = cells[i + 1];
            });
        }

        private DataGridViewRow row(int id)
        {
            foreach (DataGridViewRow candidate in panelLogged.gridDeliveries.Rows)
            {
                if ((int)candidate.Cells["id"].Value == id)
                    return candidate;
            }
            return null;
        }

        /// <summary>
        /// The grid is written from the telemetry and upload threads too; their changes are
        /// handed to the window's thread.
        /// </summary>
        private void onUi(Action action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// The process checker, suspended while no game runs, does not keep the client open once
        /// its window is closed.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            panelLogged.processesChecker.IsBackground = true;
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
