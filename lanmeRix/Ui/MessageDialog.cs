/*
 * Shows a modal themed message with a coloured stripe and title, wrapped text, and a button bar
 * with an accept button and an optional cancel button. The constructor lays everything out in
 * 96-DPI units, sizing the text label to its measured height. EndLayout then scales all bounds,
 * nested panels included, and sets the client size. Show creates, shows and disposes the dialog
 * and returns its result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace lanmeRix.Ui
{
    enum MessageKind
    {
        Success,
        Warning,
        Error,
        Question
    }

    // A modal message in the theme, with one or two buttons.
    sealed class MessageDialog : ThemedForm
    {
        /// <summary>
        /// Every bound below is in 96-DPI units; EndLayout scales them to the screen.
        /// </summary>
        const int Width96 = 440;

        MessageDialog(string title, string text, MessageKind kind, string acceptText, string cancelText)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            BeginLayout();

            // Question and any other kind use the accent colour.
            Color color = kind == MessageKind.Success ? Theme.Success
                : kind == MessageKind.Warning ? Theme.Warning
                : kind == MessageKind.Error ? Theme.Error : Theme.Accent;
            // The stripe is made tall enough for any message; the client size clips it.
            Controls.Add(new Panel { Bounds = new Rectangle(0, 0, 4, 1000), BackColor = color });
            Controls.Add(CreateLabel(title, Theme.SemiboldFont(12f), color, new Rectangle(24, 18, Width96 - 48, 26)));
            // The text wraps; its height follows what it needs at the dialog's width.
            Font font = Theme.Font(9.5f);
            // Measured at the label width of 392 with word wrapping. NoPrefix keeps "&" literal,
            // matching the label's UseMnemonic false.
            int height = TextRenderer.MeasureText(text, font, new Size(Width96 - 48, 0),
                TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix).Height + 4;
            Label message = CreateLabel(text, font, Theme.Text, new Rectangle(24, 52, Width96 - 48, height));
            // CreateLabel turns ellipsis on; the label here is already sized to the whole text.
            message.AutoEllipsis = false;
            Controls.Add(message);

            // For example, a message 40 high puts the bar at 112, and the client height becomes
            // 172.
            int barTop = 52 + height + 20;
            Panel bar = new Panel { Bounds = new Rectangle(0, barTop, Width96, 60), BackColor = Theme.Surface };
            Controls.Add(bar);
            // Right-aligned: 440 - 16 - 110 = 314 at 96 DPI.
            NeonButton accept = new NeonButton { Text = acceptText, Style = NeonButtonStyle.Primary, DialogResult = DialogResult.OK,
                                                 BackColor = Theme.Surface, Bounds = new Rectangle(Width96 - 16 - 110, 12, 110, 36) };
            bar.Controls.Add(accept);
            AcceptButton = accept;
            if (cancelText != null)
            {
                // Placed 12 to the left of the accept button: 314 - 12 - 100 = 202.
                NeonButton cancel = new NeonButton { Text = cancelText, DialogResult = DialogResult.Cancel, BackColor = Theme.Surface,
                                                     Bounds = new Rectangle(accept.Left - 12 - 100, 12, 100, 36) };
                bar.Controls.Add(cancel);
                CancelButton = cancel;
            }
            ActiveControl = accept;
            // Must run after every control is added, since it scales only the controls present.
            // The buttons are scaled through the bar panel.
            EndLayout(Width96, bar.Bottom);
        }

        // OK for the accept button; Cancel for the cancel button or closing.
        public static DialogResult Show(IWin32Window owner, string title, string text, MessageKind kind,
                                        string acceptText, string cancelText = null)
        {
            // With cancelText null only the accept button exists, so closing the window is the
            // only way to get Cancel.
            using (MessageDialog dialog = new MessageDialog(title, text, kind, acceptText, cancelText))
                return dialog.ShowDialog(owner);
        }
    }
}
