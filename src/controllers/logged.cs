/*
 * Builds the signed-in screen in code: a fixed left menu of entries and a content area that holds
 * one panel per entry, with each panel named after its entry's AccessibleName. click_checker
 * switches screens by comparing that shared name, so the name given to addEntry must equal the
 * name given to addPanel. The constructor fills the about, company and premium panels from Globals
 * and the localized strings, then opens "deliveries". It also creates the processesChecker thread
 * on checkProcesses but does not start it. Once running, that thread rewrites three Nastaveni
 * values every two seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TB_Client.classes;

namespace TB_Client.controllers
{
    /// <summary>
    /// The signed-in view: a side menu of button entries, each AccessibleName naming the panel it
    /// shows, and the panels themselves.
    /// </summary>
    public class logged : UserControl
    {
        /// <summary>
        /// The name of the panel shown; its menu entry keeps its highlight.
        /// </summary>
        public string active = "";
        public DataGridView gridDeliveries;
        public Label lblStatus;
        public console admin;
        public about about;
        public company company;
        public premium premium;
        /// <summary>
        /// Runs checkProcesses, whose loop has no exit condition. The constructor creates it
        /// without starting it.
        /// </summary>
        public Thread processesChecker;
        private Panel menu;
        private Panel content;

        public logged()
        {
            // InitializeComponent creates about, company and premium, so it must run before the
            // lines below use them, or they would throw NullReferenceException.
            InitializeComponent();
            about.parent = this;
            about.lblVerze.Text = Globals.form.verze;
            about.lblPopis.Text = languages.stringy.description;
            about.lblVyvoj.Text = languages.stringy.description_development;
            about.lblNapady.Text = languages.stringy.description_ideas;
            about.lblSpec.Text = languages.stringy.description_special;
            about.lblPodekovani.Text = languages.stringy.description_additional;
            about.lblCompany.Text = languages.stringy.description_company;
            StringCollection testers = new StringCollection();
            // Each tester becomes one "id@name" string, so id 7 with name "Ann" gives "7@Ann".
            foreach (Tester tester in Globals.form.jsonUser.testers)
                testers.Add(tester.id + "@" + tester.name);
            about.loadTesters(testers);
            company.setLabels();
            premium.btnPrem.Text = languages.stringy.premium;
            processesChecker = new Thread(checkProcesses);
            // Opens the deliveries panel and highlights its entry, so the screen never starts with
            // all panels visible.
            click_checker("deliveries");
        }

        /// <summary>
        /// Shows the named panel and highlights its entry; "exit" closes the client.
        /// </summary>
        public void click_checker(string name)
        {
            // "exit" has no panel. It returns before active or the highlights change, so active
            // keeps the previous panel's name.
            if (name == "exit")
            {
                Globals.form.Close();
                return;
            }
            active = name;
            // Only panels whose Name, set in addPanel, equals the given name stay visible. An
            // unknown name hides every panel and still becomes active.
            foreach (Control panel in content.Controls)
                panel.Visible = panel.Name == name;
            foreach (Control entry in menu.Controls)
                entry.BackColor = entry.AccessibleName == name ? Globals.form.menuHighlight : Color.Transparent;
        }

        /// <summary>
        /// Runs while the game does: the listed processes that run, a console change and a
        /// multiplayer session found in the game's log, for Telemetry to add to the delivery.
        /// </summary>
        private void checkProcesses()
        {
            // One reader is reused for every round of the loop.
            readGameConfig config = new readGameConfig();
            while (true)
            {
                try
                {
                    // The list is built fresh each round and assigned to Nastaveni only once it is
                    // full.
                    List<CheckProcess> found = new List<CheckProcess>();
                    foreach (string name in Globals.form.jsonUser.processes)
                    {
                        foreach (Process process in Process.GetProcessesByName(name))
                        {
                            CheckProcess checkProcess = new CheckProcess() { name = process.ProcessName, title = process.MainWindowTitle };
                            try
                            {
                                // MainModule can throw, for example for a process that has just
                                // exited or that access is denied to. The entry is then kept
                                // without its path.
                                checkProcess.path = process.MainModule.FileName;
                            }
                            catch { }
                            found.Add(checkProcess);
                        }
                    }
                    Nastaveni.listProcesses = found;
                    Nastaveni.commandForbidden = config.checkFaul();
                    Nastaveni.multiplayer = config.checkSessionGame();
                }
                catch (Exception ex)
                {
                    // A failure ends only this round. Any of the three Nastaveni values not yet
                    // assigned in this round keep their previous values.
                    Log.update(" ! Problem with checking processes (" + ex.Message + ")");
                }
                Thread.Sleep(2000);
            }
        }

        private void addEntry(string name, string text, int row)
        {
            button entry = new button();
            entry.AccessibleName = name;
            entry.label.Text = text;
            entry.label.AccessibleName = name;
            entry.picture.AccessibleName = name;
            // Stacks the entries by row, so row 2 with an entry height h starts at y = 2h.
            entry.Location = new Point(0, row * entry.Height);
            menu.Controls.Add(entry);
        }

        private void addPanel(Control panel, string name)
        {
            panel.Name = name;
            // Every panel fills the same area, so only Visible decides which one shows.
            panel.Dock = DockStyle.Fill;
            content.Controls.Add(panel);
        }

        /// <summary>
        /// The menu is added after content, so it is docked first and the Fill content takes only
        /// the space to its right. For the same reason, lblStatus is added after the grid so that
        /// it keeps the bottom strip.
        /// </summary>
        private void InitializeComponent()
        {
            menu = new Panel();
            content = new Panel();
            gridDeliveries = new DataGridView();
            lblStatus = new Label();
            admin = new console();
            about = new about();
            company = new company();
            premium = new premium();
            SuspendLayout();
            menu.BackColor = Color.FromArgb(36, 70, 117);
            menu.Dock = DockStyle.Left;
            menu.Width = 183;
            addEntry("deliveries", languages.stringy.logbook, 0);
            addEntry("console", languages.stringy.logging, 1);
            addEntry("about", languages.stringy.about, 2);
            addEntry("company", languages.stringy.company, 3);
            addEntry("premium", languages.stringy.premium, 4);
            addEntry("exit", languages.stringy.close, 5);
            content.Dock = DockStyle.Fill;
            gridDeliveries.AllowUserToAddRows = false;
            gridDeliveries.AllowUserToDeleteRows = false;
            gridDeliveries.ReadOnly = true;
            gridDeliveries.RowHeadersVisible = false;
            gridDeliveries.Dock = DockStyle.Fill;
            gridDeliveries.Columns.Add("id", "ID");
            gridDeliveries.Columns.Add("game", languages.stringy.game);
            gridDeliveries.Columns.Add("profile", languages.stringy.profile);
            gridDeliveries.Columns.Add("cargo", "Cargo");
            gridDeliveries.Columns.Add("from", languages.stringy.from);
            gridDeliveries.Columns.Add("to", languages.stringy.to);
            gridDeliveries.Columns.Add("driven", languages.stringy.distance);
            gridDeliveries.Columns.Add("plannedSave", "Planned");
            gridDeliveries.Columns.Add("plannedNav", "Navigation");
            gridDeliveries.Columns.Add("maxSpeed", languages.stringy.kph);
            gridDeliveries.Columns.Add("market", "Market");
            gridDeliveries.Columns.Add("inWork", "In work");
            gridDeliveries.Columns.Add("status", languages.stringy.status);
            gridDeliveries.Columns.Add("serviceId", "Service ID");
            gridDeliveries.Columns.Add("drivenAccept", "Accepted");
            lblStatus.Dock = DockStyle.Bottom;
            lblStatus.Height = 20;
            lblStatus.Text = "-";
            Panel deliveries = new Panel();
            deliveries.Controls.Add(gridDeliveries);
            deliveries.Controls.Add(lblStatus);
            addPanel(deliveries, "deliveries");
            addPanel(admin, "console");
            addPanel(about, "about");
            addPanel(company, "company");
            addPanel(premium, "premium");
            Controls.Add(content);
            Controls.Add(menu);
            Name = "logged";
            Size = new Size(900, 324);
            ResumeLayout(false);
        }
    }
}
