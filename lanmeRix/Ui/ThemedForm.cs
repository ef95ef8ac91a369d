/*
 * Base for fixed-size dialogs in the theme, with WinForms autoscaling turned off. Subclasses place
 * controls in 96-DPI units between BeginLayout and EndLayout. EndLayout then scales all bounds and
 * the client size once by Theme.ScaleFactor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace lanmeRix.Ui
{
    // A fixed-size dialog in the theme's colours, laid out in 96 DPI units and scaled once.
    class ThemedForm : Form
    {
        public ThemedForm()
        {
            // Autoscaling is off because EndLayout does the scaling; both together would scale
            // twice.
            AutoScaleMode = AutoScaleMode.None;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            BackColor = Theme.Background;
            ForeColor = Theme.Text;
            Font = Theme.Font(9f);
        }

        /// <summary>
        /// Must be paired with EndLayout, which resumes layout.
        /// </summary>
        protected void BeginLayout()
        {
            SuspendLayout();
        }

        // Sets the client size and scales every child's bounds (panels' children too) by the DPI.
        protected void EndLayout(int width96, int height96)
        {
            float scale = Theme.ScaleFactor;
            // At 96 DPI the bounds stay as given.
            if (scale != 1f)
                ScaleBounds(Controls, scale);
            // For example, width 440 at scale 1.5 gives 660.
            ClientSize = new Size((int)(width96 * scale), (int)(height96 * scale));
            ResumeLayout();
        }

        static void ScaleBounds(Control.ControlCollection controls, float scale)
        {
            foreach (Control control in controls)
            {
                // Truncation can lose a pixel. For example, Left 25 at 1.25 gives 31.
                control.Bounds = new Rectangle((int)(control.Left * scale), (int)(control.Top * scale),
                    (int)(control.Width * scale), (int)(control.Height * scale));
                // Only Panel children are scaled recursively; other containers keep their
                // children's bounds.
                if (control is Panel)
                    ScaleBounds(control.Controls, scale);
            }
        }

        /// <summary>
        /// An empty backColor means the form's background. UseMnemonic false shows "&amp;"
        /// literally.
        /// </summary>
        protected Label CreateLabel(string text, Font font, Color color, Rectangle bounds,
                                    Color backColor = default(Color))
        {
            return new Label
            {
                Text = text,
                Font = font,
                ForeColor = color,
                BackColor = backColor.IsEmpty ? Theme.Background : backColor,
                Bounds = bounds,
                AutoEllipsis = true,
                UseMnemonic = false
            };
        }

        protected Control CreateSeparator(Rectangle bounds)
        {
            return new Panel { Bounds = bounds, BackColor = Theme.Border };
        }
    }
}
