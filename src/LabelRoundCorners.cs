/*
 * Draws a label as a filled rounded rectangle in _BackColor with its text on top. OnPaint lets the
 * base Label paint first, then builds a closed path of four corner arcs from the client rectangle,
 * fills and outlines it in the same color, and draws Text over it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TB_Client
{
    public class LabelRoundCorners : Label
    {
        /// <summary>
        /// Browsable(true) shows the property in the designer's property grid; the rounded shape
        /// uses this color, separately from the inherited BackColor.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public Color _BackColor { get; set; }

        public LabelRoundCorners()
        {
            // Each paint draws the base label, the path and the text in turn, so double buffering
            // keeps these layers from flickering.
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The path is rebuilt from the current ClientRectangle on every paint, so resizing
            // needs no extra handling, and it is disposed when the block ends.
            using (var _gp = _getRoundRectangle(ClientRectangle))
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                using (var br = new SolidBrush(_BackColor))
                {
                    e.Graphics.FillPath(br, _gp);
                }

                using (var pn = new Pen(_BackColor, 1))
                {
                    e.Graphics.DrawPath(pn, _gp);
                }
                // Text is drawn last so the fill cannot cover it.
                TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor);
            }
        }


        private System.Drawing.Drawing2D.GraphicsPath _getRoundRectangle(Rectangle rectangle)
        {
            /* Define some constants */
            int _diameter = 5;
            int _borderWidth = 1;
            // Each corner arc sits in a 5x5 square. The right and bottom arcs are pulled in by the
            // 1-pixel border: for a 100-wide rectangle at X=0 the right arcs start at X=94 and end
            // at 99, inside the client area.
            var _arcRectangleWidth = _diameter;

            var gp = new System.Drawing.Drawing2D.GraphicsPath();
            // The arcs run clockwise from the top-left corner, so CloseAllFigures joins them into
            // one outline with straight edges between them.
            gp.AddArc(rectangle.X, rectangle.Y, _arcRectangleWidth, _arcRectangleWidth, 180, 90);
            gp.AddArc(
                    rectangle.X + rectangle.Width - _diameter - _borderWidth, 
                    rectangle.Y,
                    _arcRectangleWidth,
                    _arcRectangleWidth,
                    270,
                    90
                );

            gp.AddArc(
                rectangle.X + rectangle.Width - _diameter - _borderWidth,
                rectangle.Y + rectangle.Height - _diameter - _borderWidth,
                _arcRectangleWidth,
                _arcRectangleWidth,
                0,
                90
                );

            gp.AddArc(
                rectangle.X,
                rectangle.Y + rectangle.Height - _diameter - _borderWidth,
                _arcRectangleWidth,
                _arcRectangleWidth,
                90,
                90
                );

            gp.CloseAllFigures();
            return gp;
        }
    }
}
