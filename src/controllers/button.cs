/*
 * A sidebar menu entry whose child labels all forward click and hover to the same handlers: a
 * click reports the control's own AccessibleName to Globals.form.panelLogged.click_checker, hover
 * recolours the entry, and resizing swaps the counter for a thin alert strip. An entry whose
 * AccessibleName is "line" ignores all of these events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TB_Client.controllers
{
    public class button : UserControl
    {
        public bool showCounter;
        private IContainer components;
        public Label picture;
        public Label label;
        public LabelRoundCorners counter;
        public Label alert;

        public button()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses this control's AccessibleName, not the sender's, so clicking any child selects the
        /// same entry.
        /// </summary>
        public void button_Click(object sender, EventArgs e)
        {
            if (AccessibleName == "line")
                return;
            Globals.form.panelLogged.click_checker(AccessibleName);
        }

        private void button_MouseEnter(object sender, EventArgs e)
        {
            if (AccessibleName == "line")
                return;
            try
            {
                // When the event comes from the control itself rather than a child Label, the cast
                // throws and the empty catch leaves the colour unchanged.
                if (((Label)sender).AccessibleName == "exit")
                    ((Label)sender).Parent.BackColor = Color.FromArgb(217, 83, 79);
                else
                    ((Label)sender).Parent.BackColor = Globals.form.menuHighlight;
            }
            catch
            {
            }
        }

        private void button_MouseLeave(object sender, EventArgs e)
        {
            if (AccessibleName == "line")
                return;
            try
            {
                // The entry named by panelLogged.active keeps its highlight after the pointer
                // leaves.
                if (Globals.form.panelLogged.active != ((Label)sender).Parent.AccessibleName)
                    ((Label)sender).Parent.BackColor = Color.Transparent;
            }
            catch
            {
            }
        }

        private void button_SizeChanged(object sender, EventArgs e)
        {
            if (Width > 100 && showCounter)
            {
                counter.Visible = true;
                alert.Visible = false;
            }
            else
            {
                counter.Visible = false;
                // This is the same as Text being "0" or "-". For example, at width 40 with counter
                // text "3" the method does not return, so the alert strip is shown instead of the
                // counter.
                if (!(counter.Text != "0") || !(counter.Text != "-"))
                    return;
                alert.Visible = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            picture = new Label();
            label = new Label();
            alert = new Label();
            counter = new LabelRoundCorners();
            SuspendLayout();
            picture.AccessibleName = "";
            picture.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            picture.BackColor = Color.Transparent;
            picture.Cursor = Cursors.Hand;
            picture.Font = new Font("Microsoft Sans Serif", 14.25f);
            picture.ForeColor = Color.White;
            picture.Location = new Point(0, 0);
            picture.Margin = new Padding(0);
            picture.Name = nameof(picture);
            picture.Size = new Size(40, 50);
            picture.TabIndex = 23;
            picture.TextAlign = ContentAlignment.MiddleCenter;
            picture.Click += new EventHandler(button_Click);
            picture.MouseEnter += new EventHandler(button_MouseEnter);
            picture.MouseLeave += new EventHandler(button_MouseLeave);
            label.AccessibleName = "";
            label.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            label.BackColor = Color.Transparent;
            label.Cursor = Cursors.Hand;
            label.Font = new Font("Microsoft Sans Serif", 11.25f, FontStyle.Regular, GraphicsUnit.Point, 238);
            label.ForeColor = Color.White;
            label.ImageAlign = ContentAlignment.MiddleLeft;
            label.Location = new Point(40, 0);
            label.Margin = new Padding(0);
            label.Name = nameof(label);
            label.Size = new Size(143, 50);
            label.TabIndex = 24;
            label.Text = "-";
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Click += new EventHandler(button_Click);
            label.MouseEnter += new EventHandler(button_MouseEnter);
            label.MouseLeave += new EventHandler(button_MouseLeave);
            alert.AccessibleName = "dispatch";
            alert.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            alert.BackColor = Color.FromArgb(217, 83, 79);
            alert.Cursor = Cursors.Hand;
            alert.Location = new Point(0, 0);
            alert.Name = nameof(alert);
            alert.Size = new Size(6, 50);
            alert.TabIndex = 39;
            alert.Visible = false;
            alert.Click += new EventHandler(button_Click);
            alert.MouseEnter += new EventHandler(button_MouseEnter);
            alert.MouseLeave += new EventHandler(button_MouseLeave);
            counter._BackColor = Color.FromArgb(217, 83, 79);
            counter.Anchor = AnchorStyles.Right;
            counter.Cursor = Cursors.Hand;
            counter.ForeColor = Color.White;
            counter.Location = new Point(147, 14);
            counter.Name = nameof(counter);
            counter.Size = new Size(22, 22);
            counter.TabIndex = 38;
            counter.Text = "-";
            counter.TextAlign = ContentAlignment.MiddleCenter;
            counter.Visible = false;
            counter.Click += new EventHandler(button_Click);
            counter.MouseEnter += new EventHandler(button_MouseEnter);
            counter.MouseLeave += new EventHandler(button_MouseLeave);
            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(alert);
            Controls.Add(counter);
            Controls.Add(label);
            Controls.Add(picture);
            Margin = new Padding(0);
            Name = nameof(button);
            RightToLeft = RightToLeft.No;
            Size = new Size(183, 50);
            SizeChanged += new EventHandler(button_SizeChanged);
            Click += new EventHandler(button_Click);
            MouseEnter += new EventHandler(button_MouseEnter);
            MouseLeave += new EventHandler(button_MouseLeave);
            ResumeLayout(false);
        }
    }
}
