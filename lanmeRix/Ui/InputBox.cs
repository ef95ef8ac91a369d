/*
 * Offers a one-line text field drawn in the theme: an inner borderless TextBox inside a painted
 * rounded frame, with a Label as placeholder laid over the same bounds. Text, MaxLength and
 * TextChanged are passed through to the inner box. Focus and text changes update the placeholder's
 * visibility and repaint the frame. The frame is red in the error state, accent-coloured with
 * focus, and plain otherwise.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace lanmeRix.Ui
{
    // A themed one-line text field: a borderless TextBox inside a rounded frame, with a
    // placeholder while it is empty and a red frame in its error state.
    class InputBox : ThemedControl
    {
        // Created before the base constructor runs, since Text reads it.
        readonly TextBox box = new TextBox
        {
            BorderStyle = BorderStyle.None,
            BackColor = Theme.Surface,
            ForeColor = Theme.Text,
            Font = Theme.Font(10f)
        };
        /// <summary>
        /// Added to Controls before the box, so it lies on top of it; a click on it moves focus to
        /// the box underneath.
        /// </summary>
        readonly Label placeholder = new Label
        {
            BackColor = Theme.Surface,
            ForeColor = Theme.TextDim,
            Font = Theme.Font(10f),
            UseMnemonic = false,
            AutoEllipsis = true
        };
        /// <summary>
        /// Set through Error, which repaints so the frame turns red or back.
        /// </summary>
        bool error;

        public InputBox()
        {
            // Raising this control's own TextChanged lets callers subscribe to InputBox rather
            // than to the inner box.
            box.TextChanged += (sender, e) => { UpdatePlaceholder(); OnTextChanged(e); };
            // Repainting on focus changes switches the frame between accent and border colour.
            box.GotFocus += (sender, e) => { UpdatePlaceholder(); Invalidate(); };
            box.LostFocus += (sender, e) => { UpdatePlaceholder(); Invalidate(); };
            placeholder.Click += (sender, e) => box.Focus();
            Controls.Add(placeholder);
            Controls.Add(box);
            UpdatePlaceholder();
        }

        public override string Text
        {
            get { return box.Text; }
            set { box.Text = value; }
        }

        public int MaxLength
        {
            get { return box.MaxLength; }
            set { box.MaxLength = value; }
        }

        public bool Monospace
        {
            // Compares by reference, which works because Theme returns the same cached Font for
            // the same family, size and style.
            get { return box.Font == Theme.MonoFont(10f, FontStyle.Regular); }
            set { box.Font = value ? Theme.MonoFont(10f, FontStyle.Regular) : Theme.Font(10f); }
        }

        // Shown while the field is empty.
        public string Placeholder
        {
            get { return placeholder.Text; }
            set { placeholder.Text = value; UpdatePlaceholder(); }
        }

        public bool Error
        {
            get { return error; }
            set { error = value; Invalidate(); }
        }

        void UpdatePlaceholder()
        {
            // For example, an empty box with a placeholder text shows the label until the box gets
            // focus, and typing hides it.
            placeholder.Visible = box.Text.Length == 0 && placeholder.Text.Length > 0 && !box.Focused;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Focus given to this control is passed on to the inner box, where typing happens.
            box.Focus();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int inset = (int)Dpi(10f);
            // Centres the box vertically. For example, Height 36 and PreferredHeight 20 give a top
            // of 8. The width is clamped at 0 for very narrow controls.
            box.Bounds = new Rectangle(inset, (Height - box.PreferredHeight) / 2, Math.Max(0, Width - inset * 2),
                                       box.PreferredHeight);
            placeholder.Bounds = box.Bounds;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.Clear(BackColor);
            PrepareGraphics(graphics);
            // The half-pixel offset and the 1.5 shrink keep the 1-pixel border inside the
            // control's edges.
            using (GraphicsPath path = Theme.RoundedRectangle(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), Dpi(6f)))
            {
                using (SolidBrush fill = new SolidBrush(Theme.Surface))
                    graphics.FillPath(fill, path);
                // The error state takes precedence over focus.
                Color border = error ? Theme.Error : box.Focused ? Theme.Accent : Theme.Border;
                // A disabled field's border is blended halfway toward the background.
                using (Pen pen = new Pen(Enabled ? border : Theme.Blend(border, BackColor, 0.5f)))
                    graphics.DrawPath(pen, path);
            }
        }
    }
}
