using System;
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

        /// <summary>
        /// Shows testers as profile links. A non-empty list also replaces the cached list in
        /// settings, and an empty list shows the cached one.
        /// </summary>
        public void loadTesters(StringCollection testers)
        {
            if (testers.Count > 0)
            {
                Properties.Settings.Default.testers = testers;
                Properties.Settings.Default.Save();
            }

            panel1.Controls.Clear();
            int i = 0;

            LinkLabel temp;

            foreach (string row in Properties.Settings.Default.testers)
            {
                // A row is "id@name": "7@Anna" gives the id "7" and the link text "Anna". The id
                // is kept in AccessibleDescription for the profile URL.
                var data = row.Split('@');

                temp = new LinkLabel();
                temp.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(58)))), ((int)(((byte)(114)))), ((int)(((byte)(189)))));
                temp.Anchor = (AnchorStyles.Top);
                temp.AutoSize = true;
                temp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
                temp.LinkBehavior = LinkBehavior.HoverUnderline;
                temp.LinkColor = System.Drawing.SystemColors.ControlText;
                temp.Location = new System.Drawing.Point(182, 20);
                temp.Name = "lbl_profile_" + data[0];
                temp.Size = new System.Drawing.Size(151, 30);
                temp.TabIndex = 19;
                temp.TabStop = true;
                temp.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(36)))), ((int)(((byte)(70)))), ((int)(((byte)(117)))));
                temp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkClicked);

                // Empty rows add no label and don't advance i, so the labels stack without gaps.
                if (row.Length > 0)
                {
                    temp.AccessibleDescription = data[0];
                    temp.Text = row.Replace(data[0] + "@", "");
                    this.panel1.Controls.Add(temp);

                    // Each label sits one label height below the previous one.
                    temp.Location = new System.Drawing.Point(10, temp.Height * i);

                    i++;
                }
            }

            panel1.Update();

            // Scrolling is turned on only past 13 shown rows.
            if (i > 13)
            {
                panel1.AutoScroll = true;
            }
        }

        private void LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel link = sender as LinkLabel;
            Process.Start(TB_Client.Nastaveni.url + "/profile/" + link.AccessibleDescription);
        }

        private void lblVerze_MouseDown(object sender, MouseEventArgs e)
        {
            // The build shows only while the mouse button is held, and MouseUp restores the
            // version.
            lblVerze.Text = "build " + Globals.form.verzeBuild;
        }

        private void lblVerze_MouseUp(object sender, MouseEventArgs e)
        {
            lblVerze.Text = Globals.form.verze;
        }
    }
}
