using System.ComponentModel;
using System.Windows.Forms;

namespace TB_Client.controllers
{
    public class console : UserControl
    {
        private IContainer components;

        public console()
        {
            InitializeComponent();
        }

        /// <summary>
        /// components is always created in InitializeComponent, so this disposes that empty
        /// container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
