/*
 * Shows an about panel that lists testers as links, each opening that tester's profile page in the
 * default handler. loadTesters saves a non-empty list to settings before rebuilding panel1 from
 * settings, so an empty list redisplays the last saved one. Pressing the version label shows the
 * build number, and releasing it restores the version.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace TB_Client.controllers
{
    public partial class about : UserControl
    {
        public logged parent;

        public about()
        {
            InitializeComponent();
        }

        public void loadTesters(StringCollection testers)
        {
            if (testers.Count > 0)
            {
                Properties.Settings.Default.testers = testers;
                Properties.Settings.Default.Save();
            }

            panel1.Controls.Clear();
            int i = 0;

            // Each row is id@name: the part before the first @ names the link and is its profile
            // id, so "7@Tester" gives id "7" and text "Tester".
            foreach (string row in Properties.Settings.Default.testers)
            {
                var data = row.Split('@');

                LinkLabel link = new LinkLabel();
                link.ActiveLinkColor = Color.FromArgb(58, 114, 189);
                link.Anchor = AnchorStyles.Top;
                link.AutoSize = true;
                link.Font = new Font("Microsoft Sans Serif", 9.75F);
                link.LinkBehavior = LinkBehavior.HoverUnderline;
                link.LinkColor = SystemColors.ControlText;
                link.Location = new Point(182, 20);
                link.Name = "lbl_profile_" + data[0];
                link.Size = new Size(151, 30);
                link.TabIndex = 19;
                link.TabStop = true;
                link.VisitedLinkColor = Color.FromArgb(36, 70, 117);
                link.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkClicked);

                if (row.Length > 0)
                {
                    link.AccessibleDescription = data[0];
                    link.Text = row.Replace(data[0] + "@", "");
                    this.panel1.Controls.Add(link);

                    // Links stack one link height apart; i counts only rows that are added, so
                    // empty rows leave no gap.
                    link.Location = new Point(10, link.Height * i);

                    i++;
                }
            }

            panel1.Update();

            // Scrolling is only switched on past 13 links and is never switched back off here.
            if (i > 13)
            {
                panel1.AutoScroll = true;
            }
        }

        private void LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel link = sender as LinkLabel;
            // AccessibleDescription carries the profile id for both these built links and the
            // numbered designer links.
            Process.Start(Nastaveni.url + "/profile/" + link.AccessibleDescription);
        }

        private void lblVerze_MouseDown(object sender, MouseEventArgs e)
        {
            // The build text lasts only while the mouse button is held down on the label.
            lblVerze.Text = "build " + Globals.form.verzeBuild;
        }

        private void lblVerze_MouseUp(object sender, MouseEventArgs e)
        {
            lblVerze.Text = Globals.form.verze;
        }
    }
}
