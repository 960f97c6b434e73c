/*
 * A fixed-size panel holding one large public button that shows an embedded image before its
 * placeholder text, laid out once from the constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TB_Client.controllers
{
    public class premium : UserControl
    {
        private System.ComponentModel.IContainer components;
        public Button btnPrem;

        public premium()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Skips the container when none was created, and releases it only on explicit
            // disposal.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnPrem = new Button();
            this.SuspendLayout();
            // 
            // btnPrem
            // 
            this.btnPrem.Anchor = AnchorStyles.None;
            this.btnPrem.Cursor = Cursors.Hand;
            this.btnPrem.Font = new Font("Microsoft Sans Serif", 20.25F, FontStyle.Regular, GraphicsUnit.Point, 238);
            this.btnPrem.ForeColor = Color.Black;
            this.btnPrem.Image = TB_Client.Properties.Resources.premium;
            this.btnPrem.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnPrem.Location = new Point(107, 72);
            this.btnPrem.Margin = new Padding(4);
            this.btnPrem.Name = "btnPrem";
            this.btnPrem.Size = new Size(503, 181);
            this.btnPrem.TabIndex = 9;
            this.btnPrem.Text = "-";
            this.btnPrem.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnPrem.UseVisualStyleBackColor = true;
            // 
            // premium
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(240, 240, 240);
            this.Controls.Add(this.btnPrem);
            this.Name = "premium";
            this.Size = new Size(717, 324);
            this.ResumeLayout(false);
        }
    }
}
