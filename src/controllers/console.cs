/*
 * Lays out a read-only multiline log box on the left and a column of captioned read-only text
 * boxes and value labels on the right. The controls are public fields so that other code can fill
 * them.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TB_Client.controllers
{
    /// <summary>
    /// The console panel: live details of the delivery that Telemetry writes while driving.
    /// </summary>
    public class console : UserControl
    {
        private IContainer components;
        public TextBox txtConsole;
        public TextBox txtTMPserver;
        public TextBox txtProfile;
        public TextBox txtProfilePath;
        public Label lblMaxValue;
        public Label lblMaxKph;
        public Label lblMaxMph;
        public Label lblDriven;
        public Label lblConsumption;

        public console()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row n puts its caption at y = 8 + 28n and the text box 3 pixels higher, at 5 + 28n. Row
        /// 2 gives 64 and 61, both to the right of txtConsole, which ends at x 455.
        /// </summary>
        private TextBox AddField(string caption, int row)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(465, 8 + row * 28), Size = new Size(90, 20) });
            TextBox field = new TextBox { ReadOnly = true, Text = "-", Location = new Point(560, 5 + row * 28), Size = new Size(150, 20) };
            Controls.Add(field);
            return field;
        }

        private Label AddValue(string caption, int row)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(465, 8 + row * 28), Size = new Size(90, 20) });
            // Unlike in AddField, the value label shares its caption's y, since both are plain
            // labels.
            Label value = new Label { Text = "-", Location = new Point(560, 8 + row * 28), Size = new Size(150, 20) };
            Controls.Add(value);
            return value;
        }

        private void InitializeComponent()
        {
            components = new Container();
            SuspendLayout();
            txtConsole = new TextBox();
            txtConsole.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            txtConsole.Location = new Point(5, 5);
            txtConsole.Multiline = true;
            txtConsole.ReadOnly = true;
            txtConsole.ScrollBars = ScrollBars.Vertical;
            txtConsole.Size = new Size(450, 314);
            Controls.Add(txtConsole);
            txtTMPserver = AddField("TMP server", 0);
            txtProfile = AddField("Profile", 1);
            txtProfilePath = AddField("Profile path", 2);
            lblMaxValue = AddValue("Max speed", 3);
            lblMaxKph = AddValue("Max km/h", 4);
            lblMaxMph = AddValue("Max mph", 5);
            lblDriven = AddValue("Driven km", 6);
            lblConsumption = AddValue("Fuel used", 7);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(240, 240, 240);
            Name = "console";
            Size = new Size(717, 324);
            ResumeLayout(false);
        }
    }
}
