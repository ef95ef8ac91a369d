using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace lanmeRix.Ui
{
    // A double-buffered control that paints itself in the theme.
    class ThemedControl : Control
    {
        public ThemedControl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        // A length in 96 DPI units, scaled to the screen.
        protected float Dpi(float value)
        {
            return value * Theme.ScaleFactor;
        }

        protected void PaintParentBackground(Graphics graphics)
        {
            graphics.Clear(Parent != null ? Parent.BackColor : BackColor);
        }

        protected static void PrepareGraphics(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        }
    }
}
