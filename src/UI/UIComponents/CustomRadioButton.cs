using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using NamazVakti.UI.Components;

namespace NamazVaktiApp.UI.UIComponents
{
    /// <summary>
    /// A radio button that paints itself: a 13 px circle, grey and thin when unchecked,
    /// theme-coloured with a filled centre dot when checked, and the text drawn to its right.
    /// </summary>
    public class CustomRadioButton : RadioButton
    {
        public CustomRadioButton()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // ResizeRedraw repaints the whole control on resize, so the vertical centring is
            // worked out again.
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(this.BackColor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Theme colour comes from settings on every paint.
            Color themeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);

            int boxSize = 13;
            // With a height of 20, the circle's top is (20−13)/2 = 3. Text starts 5 px after the
            // circle, at x = 18.
            Rectangle outerCircle = new Rectangle(0, (this.Height - boxSize) / 2, boxSize, boxSize);
            Rectangle textRect = new Rectangle(boxSize + 5, 0, this.Width - boxSize - 5, this.Height);

            // Outer circle
            if (Checked)
            {
                using (Pen outline = new Pen(themeColor, 1.5f))
                using (SolidBrush dot = new SolidBrush(themeColor))
                {
                    e.Graphics.DrawEllipse(outline, outerCircle);
                    // The 7 px dot sits 3 px in from each side of the 13 px circle (3+7+3), which
                    // centres it.
                    e.Graphics.FillEllipse(dot, outerCircle.X + 3, outerCircle.Y + 3, 7, 7);
                }
            }
            else
            {
                using (Pen outline = new Pen(Color.Gray, 1.2f))
                {
                    e.Graphics.DrawEllipse(outline, outerCircle);
                }
            }

            // Text
            TextRenderer.DrawText(e.Graphics, this.Text, this.Font, textRect, this.ForeColor, TextFormatFlags.VerticalCenter);
        }
    }
}
