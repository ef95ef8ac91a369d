using System.Drawing;

namespace lanmeRix.Ui
{
    // A choice among several, drawn checked or not. A click raises Click and doesn't toggle it:
    // the dialog's handler decides.
    class ChipButton : NeonButton
    {
        bool isChecked;

        public ChipButton()
        {
            Font = Theme.Font(9f);
        }

        // What the chip stands for, e.g. a mode or a map.
        public object Value { get; set; }

        public bool Checked
        {
            get { return isChecked; }
            set { isChecked = value; Invalidate(); }
        }

        protected override void GetColors(out Color fill, out Color border, out Color text)
        {
            fill = isChecked ? Theme.Blend(Theme.Surface, Theme.Accent, 0.18f) : Theme.Surface;
            border = isChecked ? Theme.Accent : Theme.Border;
            text = isChecked ? Theme.Text : Theme.TextMuted;
        }
    }
}
