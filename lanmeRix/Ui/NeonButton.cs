/*
 * Draws a standard Button in the theme, keeping the button behaviour dialogs rely on. OnPaint gets
 * the style's fill, border and text colours from GetColors, dims them when disabled, and lightens
 * the border with focus. It draws the rounded body, then centres an optional icon glyph and the
 * text as one row. Setting Icon or Style repaints at once.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace lanmeRix.Ui
{
    enum NeonButtonStyle
    {
        // The plain style is value 0, the default of every button.
        Default,
        Primary,
        Ghost
    }

    // A Button (so AcceptButton, CancelButton and DialogResult work) drawn in the theme, with an
    // optional icon-font glyph before its text.
    class NeonButton : Button
    {
        /// <summary>
        /// A glyph string drawn in the icon font; null means text only.
        /// </summary>
        string icon;
        NeonButtonStyle style;

        public NeonButton()
        {
            // With user painting and double buffering, OnPaint draws the whole button without
            // system visuals or flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
            Font = Theme.Font(9.5f);
        }

        public string Icon
        {
            get { return icon; }
            set { icon = value; Invalidate(); }
        }

        public NeonButtonStyle Style
        {
            get { return style; }
            set { style = value; Invalidate(); }
        }

        // Fill, border and text colours of the button's current state.
        protected virtual void GetColors(out Color fill, out Color border, out Color text)
        {
            switch (style)
            {
                // Dark text on an accent fill, for the main action.
                case NeonButtonStyle.Primary:
                    fill = Theme.Accent;
                    border = Theme.Accent;
                    text = Theme.Background;
                    break;
                // The fill equals BackColor, so only the border and text show against the parent.
                case NeonButtonStyle.Ghost:
                    fill = BackColor;
                    border = Theme.Border;
                    text = Theme.Text;
                    break;
                default:
                    fill = Theme.SurfaceRaised;
                    border = Theme.BorderStrong;
                    text = Theme.Text;
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(BackColor);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Color fill, border, text;
            GetColors(out fill, out border, out text);
            if (!Enabled)
            {
                fill = Theme.Blend(fill, BackColor, 0.6f);
                border = Theme.Blend(border, BackColor, 0.6f);
                text = Theme.TextDim;
            }
            using (GraphicsPath path = Theme.RoundedRectangle(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f),
                                                              6f * Theme.ScaleFactor))
            {
                using (SolidBrush brush = new SolidBrush(fill))
                    graphics.FillPath(brush, path);
                // With focus, the border is pulled 40% toward the text colour so the focused
                // button stands out.
                using (Pen pen = new Pen(Focused && Enabled ? Theme.Blend(border, Theme.Text, 0.4f) : border))
                    graphics.DrawPath(pen, path);
            }

            const TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.SingleLine;
            // The icon is skipped, and the gap is 0, when Icon is null or the icon font is not
            // installed.
            Font iconFont = icon == null ? null : Theme.IconFont(Font.SizeInPoints);
            Size textSize = TextRenderer.MeasureText(graphics, Text, Font, Size.Empty, flags);
            Size iconSize = iconFont == null ? Size.Empty : TextRenderer.MeasureText(graphics, icon, iconFont, Size.Empty, flags);
            int gap = iconFont == null ? 0 : (int)(8f * Theme.ScaleFactor);
            // Centres icon, gap and text as one row. For example, Width 110, icon 16, gap 8 and
            // text 50 give a left of 18, and the text starts at 42.
            int left = (Width - iconSize.Width - gap - textSize.Width) / 2;
            if (iconFont != null)
                TextRenderer.DrawText(graphics, icon, iconFont, new Point(left, (Height - iconSize.Height) / 2), text, flags);
            TextRenderer.DrawText(graphics, Text, Font,
                new Point(left + iconSize.Width + gap, (Height - textSize.Height) / 2), text, flags);
        }
    }
}
