/*
 * Hosts a WebView2 page inside a bordered panel and reacts to the string messages that page posts.
 * setLabels must run first: it starts the asynchronous WebView2 setup and sets the localized
 * texts. The view stays hidden behind the loading label until navigation ends on the expected page
 * or the page posts "app:finished". An "app:user:" message stores userId and userMap and opens a
 * context menu whose items build external URLs from those two fields.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace TB_Client.controllers
{
    public class company : UserControl
    {
        private IContainer components;
        private Panel panelUsersBox;
        private Label lblLoading;
        public Microsoft.Web.WebView2.WinForms.WebView2 webViewCompany;
        private ContextMenuStrip contextMenuProfile;
        private ToolStripMenuItem openProfile;
        private ToolStripMenuItem showOnaMapToolStripMenuItem;
        /// <summary>
        /// Both stay empty until the first "app:user:" message arrives; the menu handlers read
        /// whatever was stored last.
        /// </summary>
        private string userId = "";
        private string userMap = "";

        public company()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is async void, so callers cannot await it; a failure is written to the log.
        /// The user data folder is under the temp path, named by Nastaveni.TBname.
        /// </summary>
        private async void setupWebView()
        {
            try
            {
                string userDataFolder = Path.GetTempPath() + Nastaveni.TBname;
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                await webViewCompany.EnsureCoreWebView2Async(env);
                webViewCompany.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webViewCompany.CoreWebView2.Settings.AreDevToolsEnabled = false;
            }
            catch (Exception ex)
            {
                Log.update(" ! WebView2 not set up: " + ex.Message);
            }
        }

        public void setLabels()
        {
            // setupWebView is not awaited, so the labels below are set before the WebView2 is
            // ready.
            this.setupWebView();
            this.lblLoading.Text = languages.stringy.nacitani;
            this.openProfile.Text = languages.stringy.open_profile;
            this.showOnaMapToolStripMenuItem.Text = languages.stringy.show_map;
        }

        private void webViewCompany_NavigationCompleted(
          object sender,
          CoreWebView2NavigationCompletedEventArgs e)
        {
            // Both the URL fragment and the document title must match. Any other page only has its
            // browsing data cleared, and Visible is left as it is.
            if (webViewCompany.Source.ToString().Contains("company?")  && webViewCompany.CoreWebView2.DocumentTitle == "TB_company")
            {
                webViewCompany.Visible = true;
            }
            else
            {
                // Webview has loaded wrong page;
                webViewCompany.CoreWebView2.Profile.ClearBrowsingDataAsync();
            }
        }

        private void webViewCompany_NavigationStarting(
          object sender,
          CoreWebView2NavigationStartingEventArgs e)
        {
        }

        private void openProfile_Click(object sender, EventArgs e)
        {
            Process.Start(Nastaveni.url + "/profile/" + userId);
        }

        private void showOnaMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // For example, userMap "map/1" and userId "42" open Nastaveni.url + "/map/1#42".
            Process.Start(Nastaveni.url + "/" + userMap + "#" + userId);
        }

        private void webViewCompany_WebMessageReceived(
          object sender,
          CoreWebView2WebMessageReceivedEventArgs e)
        {
            string message = e.TryGetWebMessageAsString();
            // The checks use Contains and run in this order, so a message holding several markers
            // is handled only by the first one that matches.
            if (message.Contains("app:refresh"))
            {
                webViewCompany.Visible = false;
            }
            else if (message.Contains("app:finished"))
            {
                webViewCompany.Visible = true;
            }
            else if (message.Contains("app:reload"))
            {
                webViewCompany.Visible = false;
                webViewCompany.Reload();
            }
            else if (message.Contains("app:url:"))
            {
                string url = message.Replace("app:url:", "");
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    Process.Start(url);
            }
            else
            {
                if (!message.Contains("app:user:"))
                    return;
                // The message "app:user:42:ets2" splits into app, user, 42 and ets2; a message
                // with fewer than four parts makes parts[3] throw IndexOutOfRangeException.
                string[] parts = message.Split(':');
                this.showOnaMapToolStripMenuItem.Visible = true;
                switch (parts[3])
                {
                    case "ets2":
                        parts[3] = "map/1";
                        break;
                    case "ats":
                        parts[3] = "map/2";
                        break;
                    // An unknown key hides the map item, and userMap keeps the raw key.
                    default:
                        this.showOnaMapToolStripMenuItem.Visible = false;
                        break;
                }
                this.userId = parts[2];
                this.userMap = parts[3];
                // Shows the menu at the screen position of the mouse pointer.
                this.contextMenuProfile.Show(Cursor.Position);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.panelUsersBox = new Panel();
            this.webViewCompany = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.lblLoading = new Label();
            this.contextMenuProfile = new ContextMenuStrip(components);
            this.openProfile = new ToolStripMenuItem();
            this.showOnaMapToolStripMenuItem = new ToolStripMenuItem();
            this.panelUsersBox.SuspendLayout();
            ((ISupportInitialize)this.webViewCompany).BeginInit();
            this.contextMenuProfile.SuspendLayout();
            this.SuspendLayout();
            this.panelUsersBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelUsersBox.BackColor = Color.White;
            this.panelUsersBox.BorderStyle = BorderStyle.FixedSingle;
            this.panelUsersBox.Controls.Add(this.webViewCompany);
            this.panelUsersBox.Controls.Add(this.lblLoading);
            this.panelUsersBox.Location = new Point(5, 5);
            this.panelUsersBox.Margin = new Padding(5);
            this.panelUsersBox.Name = "panelUsersBox";
            this.panelUsersBox.Size = new Size(707, 314);
            this.panelUsersBox.TabIndex = 16;
            this.webViewCompany.AllowExternalDrop = false;
            this.webViewCompany.BackColor = Color.White;
            this.webViewCompany.CreationProperties = null;
            this.webViewCompany.DefaultBackgroundColor = Color.White;
            this.webViewCompany.Dock = DockStyle.Fill;
            this.webViewCompany.Location = new Point(0, 0);
            this.webViewCompany.Name = "webViewCompany";
            this.webViewCompany.Size = new Size(705, 312);
            this.webViewCompany.TabIndex = 2;
            this.webViewCompany.Visible = false;
            this.webViewCompany.ZoomFactor = 0.85;
            this.webViewCompany.NavigationStarting += new EventHandler<CoreWebView2NavigationStartingEventArgs>(this.webViewCompany_NavigationStarting);
            this.webViewCompany.NavigationCompleted += new EventHandler<CoreWebView2NavigationCompletedEventArgs>(this.webViewCompany_NavigationCompleted);
            this.webViewCompany.WebMessageReceived += new EventHandler<CoreWebView2WebMessageReceivedEventArgs>(this.webViewCompany_WebMessageReceived);
            this.lblLoading.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblLoading.BackColor = Color.White;
            this.lblLoading.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 238);
            this.lblLoading.Location = new Point(3, 3);
            this.lblLoading.Margin = new Padding(3);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new Size(699, 306);
            this.lblLoading.TabIndex = 1;
            this.lblLoading.Text = "%loading%";
            this.lblLoading.TextAlign = ContentAlignment.MiddleCenter;
            this.contextMenuProfile.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.contextMenuProfile.Items.AddRange(new ToolStripItem[2]
            {
                this.openProfile,
                this.showOnaMapToolStripMenuItem
            });
            this.contextMenuProfile.Name = "contextMenuProfile";
            this.contextMenuProfile.Size = new Size(156, 48);
            this.openProfile.Image = Properties.Resources.user;
            this.openProfile.Name = "openProfile";
            this.openProfile.Size = new Size(155, 22);
            this.openProfile.Text = "Open profile";
            this.openProfile.Click += new EventHandler(this.openProfile_Click);
            this.showOnaMapToolStripMenuItem.Image = Properties.Resources.map;
            this.showOnaMapToolStripMenuItem.Name = "showOnaMapToolStripMenuItem";
            this.showOnaMapToolStripMenuItem.Size = new Size(155, 22);
            this.showOnaMapToolStripMenuItem.Text = "Show on map";
            this.showOnaMapToolStripMenuItem.Click += new EventHandler(this.showOnaMapToolStripMenuItem_Click);
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(240, 240, 240);
            this.Controls.Add(this.panelUsersBox);
            this.Name = "company";
            this.Size = new Size(717, 324);
            this.panelUsersBox.ResumeLayout(false);
            ((ISupportInitialize)this.webViewCompany).EndInit();
            this.contextMenuProfile.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
