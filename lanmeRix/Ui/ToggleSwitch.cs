/*
 * Draws an on/off switch as a Button, with a pill-shaped track and a round knob. The track is
 * accent with the knob at the right when on, muted with the knob at the left when off. Setting
 * Checked only repaints and raises no event.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace lanmeRix.Ui
{
    // An on/off switch. A click raises Click and doesn't toggle it: the dialog's handler does.
    class ToggleSwitch : Button
    {
        bool isChecked;

        public ToggleSwitch()
        {
            // With user painting and double buffering, OnPaint draws the whole switch itself.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        public bool Checked
        {
            get { return isChecked; }
            set { isChecked = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(BackColor);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Color track = isChecked ? Theme.Accent : Theme.SurfaceRaised;
            Color knob = isChecked ? Theme.Background : Theme.TextMuted;
            // Disabled colours are moved 60% toward the background.
            if (!Enabled)
            {
                track = Theme.Blend(track, BackColor, 0.6f);
                knob = Theme.Blend(knob, BackColor, 0.6f);
            }
            RectangleF bounds = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            // A radius of half the height makes the ends fully round.
            using (GraphicsPath path = Theme.RoundedRectangle(bounds, bounds.Height / 2f))
            {
                using (SolidBrush brush = new SolidBrush(track))
                    graphics.FillPath(brush, path);
                using (Pen pen = new Pen(isChecked ? track : Theme.BorderStrong))
                    graphics.DrawPath(pen, path);
            }
            float inset = 4f * Theme.ScaleFactor;
            // For example, height 24 at scale 1 gives bounds 22.5 high and a knob 14.5 across,
            // inset 4 from the track's edge.
            float size = bounds.Height - inset * 2f;
            float x = isChecked ? bounds.Right - inset - size : bounds.Left + inset;
            using (SolidBrush brush = new SolidBrush(knob))
                graphics.FillEllipse(brush, x, bounds.Top + inset, size, size);
        }
    }
}
