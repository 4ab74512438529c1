using NamazVakti.UI.Components;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NamazVaktiApp.UI.UIComponents
{
    /// <summary>
    /// A checkbox that paints itself: a 14 px square outline, grey when unchecked and
    /// theme-coloured when checked, with a drawn tick and the text to its right.
    /// </summary>
    public class CustomCheckBox : CheckBox
    {
        public CustomCheckBox()
        {
            // With UserPaint set, OnPaint does all the drawing, and double buffering draws it
            // off-screen first.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(this.BackColor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // The theme colour is read from settings on every paint, so a change shows at the next
            // repaint.
            Color themeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);

            int boxSize = 14;
            // The box is centred vertically. With a height of 20, it sits at y = (20−14)/2 = 3.
            Rectangle checkbox = new Rectangle(0, (this.Height - boxSize) / 2, boxSize, boxSize);

            using (Pen outline = new Pen(this.Checked ? themeColor : Color.Gray, 1.5f))
            {
                e.Graphics.DrawRectangle(outline, checkbox);
            }

            if (this.Checked)
            {
                using (Pen check = new Pen(themeColor, 2.5f))
                {
                    // Two strokes form the tick, at offsets inside the 14 px box: down from (3,7)
                    // to (6,10), then up to (11,4).
                    e.Graphics.DrawLine(check, checkbox.X + 3, checkbox.Y + 7, checkbox.X + 6, checkbox.Y + 10);
                    e.Graphics.DrawLine(check, checkbox.X + 6, checkbox.Y + 10, checkbox.X + 11, checkbox.Y + 4);
                }
            }

            // Metni çiz
            Rectangle textRect = new Rectangle(boxSize + 5, 0, this.Width - boxSize - 5, this.Height);
            TextRenderer.DrawText(e.Graphics, this.Text, this.Font, textRect, this.ForeColor, TextFormatFlags.VerticalCenter);
        }
    }
}
