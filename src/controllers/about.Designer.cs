using System.Drawing;
using System.Windows.Forms;

namespace TB_Client.controllers
{
    partial class about
    {
        public Panel panelTesters;

        private System.ComponentModel.IContainer components = null;

        public Label lblNapady;
        public Label lblVyvoj;
        public Label lblVerze;
        public Label lblSpec;
        public Label lblCompany;
        public Label lblPopis;
        public LinkLabel lbl_profile_2;
        public LinkLabel lbl_profile_4;
        public LinkLabel lbl_profile_1;
        public LinkLabel lbl_profile_5;
        public LinkLabel lbl_profile_3;
        public Panel panel3;
        public Label lblPodekovani;
        private Panel panel1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kód vygenerovaný pomocí Návrháře komponent

        /// <summary> 
        /// Metoda vyžadovaná pro podporu Návrháře - neupravovat
        /// obsah této metody v editoru kódu.
        /// </summary>
        private void InitializeComponent()
        {
            panelTesters = new System.Windows.Forms.Panel();
            lbl_profile_2 = new System.Windows.Forms.LinkLabel();
            lbl_profile_4 = new System.Windows.Forms.LinkLabel();
            lbl_profile_1 = new System.Windows.Forms.LinkLabel();
            lbl_profile_5 = new System.Windows.Forms.LinkLabel();
            lbl_profile_3 = new System.Windows.Forms.LinkLabel();
            panel3 = new System.Windows.Forms.Panel();
            lblNapady = new System.Windows.Forms.Label();
            lblVyvoj = new System.Windows.Forms.Label();
            lblVerze = new System.Windows.Forms.Label();
            lblPodekovani = new System.Windows.Forms.Label();
            lblSpec = new System.Windows.Forms.Label();
            lblCompany = new System.Windows.Forms.Label();
            lblPopis = new System.Windows.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            SuspendLayout();
            // 
            // panelTesters
            // 
            panelTesters.Anchor = AnchorStyles.Top;
            panelTesters.Location = new System.Drawing.Point(398, 80);
            panelTesters.Name = "panelTesters";
            panelTesters.Size = new System.Drawing.Size(695, 207);
            panelTesters.TabIndex = 52;
            panelTesters.Visible = false;
            // 
            // lbl_profile_2
            // 
            lbl_profile_2.AccessibleDescription = "2";
            lbl_profile_2.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(58)))), ((int)(((byte)(114)))), ((int)(((byte)(189)))));
            lbl_profile_2.Anchor = AnchorStyles.Top;
            lbl_profile_2.AutoSize = true;
            lbl_profile_2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            lbl_profile_2.ForeColor = System.Drawing.Color.Black;
            lbl_profile_2.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            lbl_profile_2.LinkColor = System.Drawing.SystemColors.ControlText;
            lbl_profile_2.Location = new System.Drawing.Point(34, 218);
            lbl_profile_2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lbl_profile_2.Name = "lbl_profile_2";
            lbl_profile_2.Size = new System.Drawing.Size(54, 16);
            lbl_profile_2.TabIndex = 51;
            lbl_profile_2.TabStop = true;
            lbl_profile_2.Text = "Bluejay";
            lbl_profile_2.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(36)))), ((int)(((byte)(70)))), ((int)(((byte)(117)))));
            lbl_profile_2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(LinkClicked);
            // 
            // lbl_profile_4
            // 
            lbl_profile_4.AccessibleDescription = "4";
            lbl_profile_4.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(58)))), ((int)(((byte)(114)))), ((int)(((byte)(189)))));
            lbl_profile_4.Anchor = AnchorStyles.Top;
            lbl_profile_4.AutoSize = true;
            lbl_profile_4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            lbl_profile_4.ForeColor = System.Drawing.Color.Black;
            lbl_profile_4.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            lbl_profile_4.LinkColor = System.Drawing.SystemColors.ControlText;
            lbl_profile_4.Location = new System.Drawing.Point(34, 149);
            lbl_profile_4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lbl_profile_4.Name = "lbl_profile_4";
            lbl_profile_4.Size = new System.Drawing.Size(53, 16);
            lbl_profile_4.TabIndex = 50;
            lbl_profile_4.TabStop = true;
            lbl_profile_4.Text = "Owlet";
            lbl_profile_4.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(36)))), ((int)(((byte)(70)))), ((int)(((byte)(117)))));
            lbl_profile_4.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(LinkClicked);
            // 
            // lbl_profile_1
            // 
            lbl_profile_1.AccessibleDescription = "1";
            lbl_profile_1.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(58)))), ((int)(((byte)(114)))), ((int)(((byte)(189)))));
            lbl_profile_1.Anchor = AnchorStyles.Top;
            lbl_profile_1.AutoSize = true;
            lbl_profile_1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            lbl_profile_1.ForeColor = System.Drawing.Color.Black;
            lbl_profile_1.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            lbl_profile_1.LinkColor = System.Drawing.SystemColors.ControlText;
            lbl_profile_1.Location = new System.Drawing.Point(34, 133);
            lbl_profile_1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lbl_profile_1.Name = "lbl_profile_1";
            lbl_profile_1.Size = new System.Drawing.Size(44, 16);
            lbl_profile_1.TabIndex = 49;
            lbl_profile_1.TabStop = true;
            lbl_profile_1.Text = "Fennec";
            lbl_profile_1.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(36)))), ((int)(((byte)(70)))), ((int)(((byte)(117)))));
            lbl_profile_1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(LinkClicked);
            // 
            // lbl_profile_5
            // 
            lbl_profile_5.AccessibleDescription = "5";
            lbl_profile_5.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(58)))), ((int)(((byte)(114)))), ((int)(((byte)(189)))));
            lbl_profile_5.Anchor = AnchorStyles.Top;
            lbl_profile_5.AutoSize = true;
            lbl_profile_5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            lbl_profile_5.ForeColor = System.Drawing.Color.Black;
            lbl_profile_5.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            lbl_profile_5.LinkColor = System.Drawing.SystemColors.ControlText;
            lbl_profile_5.Location = new System.Drawing.Point(34, 80);
            lbl_profile_5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lbl_profile_5.Name = "lbl_profile_5";
            lbl_profile_5.Size = new System.Drawing.Size(39, 16);
            lbl_profile_5.TabIndex = 48;
            lbl_profile_5.TabStop = true;
            lbl_profile_5.Text = "Marten";
            lbl_profile_5.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(36)))), ((int)(((byte)(70)))), ((int)(((byte)(117)))));
            lbl_profile_5.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(LinkClicked);
            // 
            // lbl_profile_3
            // 
            lbl_profile_3.AccessibleDescription = "3";
            lbl_profile_3.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(58)))), ((int)(((byte)(114)))), ((int)(((byte)(189)))));
            lbl_profile_3.Anchor = AnchorStyles.Top;
            lbl_profile_3.AutoSize = true;
            lbl_profile_3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            lbl_profile_3.ForeColor = System.Drawing.Color.Black;
            lbl_profile_3.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            lbl_profile_3.LinkColor = System.Drawing.SystemColors.ControlText;
            lbl_profile_3.Location = new System.Drawing.Point(34, 202);
            lbl_profile_3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lbl_profile_3.Name = "lbl_profile_3";
            lbl_profile_3.Size = new System.Drawing.Size(58, 16);
            lbl_profile_3.TabIndex = 47;
            lbl_profile_3.TabStop = true;
            lbl_profile_3.Text = "Lynxie";
            lbl_profile_3.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(36)))), ((int)(((byte)(70)))), ((int)(((byte)(117)))));
            lbl_profile_3.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(LinkClicked);
            // 
            // panel3
            // 
            panel3.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom)));
            panel3.BackColor = System.Drawing.Color.Silver;
            panel3.Location = new System.Drawing.Point(357, 54);
            panel3.Margin = new System.Windows.Forms.Padding(4);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(1, 237);
            panel3.TabIndex = 44;
            // 
            // lblNapady
            // 
            lblNapady.Anchor = AnchorStyles.Top;
            lblNapady.BackColor = System.Drawing.Color.Transparent;
            lblNapady.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            lblNapady.ForeColor = System.Drawing.Color.Black;
            lblNapady.Location = new System.Drawing.Point(14, 110);
            lblNapady.Margin = new System.Windows.Forms.Padding(4);
            lblNapady.Name = "lblNapady";
            lblNapady.Size = new System.Drawing.Size(320, 18);
            lblNapady.TabIndex = 46;
            lblNapady.Text = "-";
            // 
            // lblVyvoj
            // 
            lblVyvoj.Anchor = AnchorStyles.Top;
            lblVyvoj.BackColor = System.Drawing.Color.Transparent;
            lblVyvoj.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            lblVyvoj.ForeColor = System.Drawing.Color.Black;
            lblVyvoj.Location = new System.Drawing.Point(14, 57);
            lblVyvoj.Margin = new System.Windows.Forms.Padding(4);
            lblVyvoj.Name = "lblVyvoj";
            lblVyvoj.Size = new System.Drawing.Size(320, 18);
            lblVyvoj.TabIndex = 45;
            lblVyvoj.Text = "-";
            // 
            // lblVerze
            // 
            lblVerze.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            lblVerze.BackColor = System.Drawing.Color.Transparent;
            lblVerze.Location = new System.Drawing.Point(613, 301);
            lblVerze.Margin = new System.Windows.Forms.Padding(4);
            lblVerze.Name = "lblVerze";
            lblVerze.Size = new System.Drawing.Size(100, 19);
            lblVerze.TabIndex = 40;
            lblVerze.Text = "-";
            lblVerze.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            lblVerze.MouseDown += new MouseEventHandler(lblVerze_MouseDown);
            lblVerze.MouseUp += new MouseEventHandler(lblVerze_MouseUp);
            // 
            // lblPodekovani
            // 
            lblPodekovani.Anchor = AnchorStyles.Top;
            lblPodekovani.BackColor = System.Drawing.Color.Transparent;
            lblPodekovani.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            lblPodekovani.ForeColor = System.Drawing.Color.Black;
            lblPodekovani.Location = new System.Drawing.Point(378, 57);
            lblPodekovani.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lblPodekovani.Name = "lblPodekovani";
            lblPodekovani.Size = new System.Drawing.Size(306, 18);
            lblPodekovani.TabIndex = 43;
            lblPodekovani.Text = "-";
            // 
            // lblSpec
            // 
            lblSpec.Anchor = AnchorStyles.Top;
            lblSpec.BackColor = System.Drawing.Color.Transparent;
            lblSpec.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            lblSpec.ForeColor = System.Drawing.Color.Black;
            lblSpec.Location = new System.Drawing.Point(14, 179);
            lblSpec.Margin = new System.Windows.Forms.Padding(4);
            lblSpec.Name = "lblSpec";
            lblSpec.Size = new System.Drawing.Size(320, 18);
            lblSpec.TabIndex = 42;
            lblSpec.Text = "-";
            // 
            // lblCompany
            // 
            lblCompany.Anchor = AnchorStyles.Top;
            lblCompany.BackColor = System.Drawing.Color.Transparent;
            lblCompany.ForeColor = System.Drawing.Color.Black;
            lblCompany.Location = new System.Drawing.Point(34, 234);
            lblCompany.Margin = new System.Windows.Forms.Padding(4);
            lblCompany.Name = "lblCompany";
            lblCompany.Size = new System.Drawing.Size(300, 134);
            lblCompany.TabIndex = 41;
            lblCompany.Text = "-\r\n-\r\n-\r\n-";
            // 
            // lblPopis
            // 
            lblPopis.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            lblPopis.BackColor = System.Drawing.Color.Transparent;
            lblPopis.ForeColor = System.Drawing.Color.Black;
            lblPopis.Location = new System.Drawing.Point(4, 4);
            lblPopis.Margin = new System.Windows.Forms.Padding(4);
            lblPopis.Name = "lblPopis";
            lblPopis.Size = new System.Drawing.Size(709, 42);
            lblPopis.TabIndex = 39;
            lblPopis.Text = "-";
            // 
            // panel1
            // 
            panel1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom)));
            panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            panel1.ForeColor = System.Drawing.Color.Black;
            panel1.Location = new System.Drawing.Point(398, 80);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(310, 208);
            panel1.TabIndex = 53;
            // 
            // about
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            Controls.Add(panel1);
            Controls.Add(panelTesters);
            Controls.Add(lbl_profile_2);
            Controls.Add(lbl_profile_4);
            Controls.Add(lbl_profile_1);
            Controls.Add(lbl_profile_5);
            Controls.Add(lbl_profile_3);
            Controls.Add(panel3);
            Controls.Add(lblNapady);
            Controls.Add(lblVyvoj);
            Controls.Add(lblVerze);
            Controls.Add(lblPodekovani);
            Controls.Add(lblSpec);
            Controls.Add(lblCompany);
            Controls.Add(lblPopis);
            ForeColor = System.Drawing.Color.Black;
            Name = "about";
            Size = new System.Drawing.Size(717, 324);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
