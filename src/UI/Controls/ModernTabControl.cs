using System.Drawing;
using System.Windows.Forms;

namespace NamazVaktiApp.UI.Controls
{
    /// <summary>
    /// Tab control with owner-drawn headers: the selected tab's text and underline are drawn in
    /// the theme colour read from settings on each paint.
    /// </summary>
    public class ModernTabControl : TabControl
    {
        public ModernTabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0 || e.Index >= TabPages.Count) return;

            Color themeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
            bool selected = e.Index == SelectedIndex;
            Rectangle bounds = e.Bounds;

            using (var back = new SolidBrush(selected ? Color.White : Color.FromArgb(242, 243, 245)))
                e.Graphics.FillRectangle(back, bounds);

            if (selected)
            {
                // 3 px accent line along the bottom of the selected header.
                using (var accent = new SolidBrush(themeColor))
                    e.Graphics.FillRectangle(accent, bounds.Left, bounds.Bottom - 3, bounds.Width, 3);
            }

            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, Font, bounds,
                selected ? themeColor : Color.FromArgb(90, 95, 105),
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
