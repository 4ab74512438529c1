/*
 * Custom-drawn settings control with one row per prayer and a three-way segmented choice on each
 * row. Rows, segment labels and modes are set from outside. Modes are kept by row key in a
 * dictionary that survives row replacement. Painting and hit-testing share one bounds calculation
 * that depends on the control's width. A click on a segment stores the new mode, repaints and
 * raises ModeChanged. SetMode changes a mode without raising the event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using NamazVaktiApp.Core.Models;

namespace NamazVaktiApp.UI.Controls
{
    /// <summary>
    /// Carries the row key and the newly picked mode of one click.
    /// </summary>
    public class PrayerAudioModeChangedEventArgs : EventArgs
    {
        public PrayerAudioModeChangedEventArgs(string prayerKey, PrayerAudioMode mode)
        {
            PrayerKey = prayerKey;
            Mode = mode;
        }

        public string PrayerKey { get; }
        public PrayerAudioMode Mode { get; }
    }

    /// <summary>
    /// One row per prayer: the prayer name on the left and three segments (mute system, play
    /// adhan, no action) on the right. The selected segment is filled with the theme colour read
    /// from settings on each paint. The control sets its own height from the row count.
    /// </summary>
    public class PrayerAudioSelector : Control
    {
        /// <summary>
        /// Painting and hit-testing share these sizes. RowHeight also sets the control's height.
        /// </summary>
        private const int RowHeight = 40;
        private const int SegmentWidth = 170;
        private const int SegmentPadY = 5;

        /// <summary>
        /// Segment order from left to right. The index into this array is also the index into
        /// _segmentLabels.
        /// </summary>
        private static readonly PrayerAudioMode[] SegmentModes =
            { PrayerAudioMode.MuteSystem, PrayerAudioMode.PlayAdhan, PrayerAudioMode.NoAction };

        private readonly List<(string Key, string Label)> _rows = new List<(string Key, string Label)>();
        /// <summary>
        /// Kept across SetRows, so a mode set for a key stays after the rows are rebuilt.
        /// </summary>
        private readonly Dictionary<string, PrayerAudioMode> _modes = new Dictionary<string, PrayerAudioMode>();
        /// <summary>
        /// These English labels show until SetSegmentLabels is called.
        /// </summary>
        private string[] _segmentLabels = { "Mute", "Adhan", "None" };

        public event EventHandler<PrayerAudioModeChangedEventArgs> ModeChanged;

        public PrayerAudioSelector()
        {
            // UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer together draw everything
            // in OnPaint off-screen, which avoids flicker.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // The segment positions depend on the width, so every resize repaints.
            SetStyle(ControlStyles.ResizeRedraw, true);
            Cursor = Cursors.Hand;
        }

        protected override Size DefaultSize => new Size(720, RowHeight);

        /// <summary>
        /// Replaces the rows (key, display label). Modes already known for a key are kept, so a
        /// language change only swaps the labels.
        /// </summary>
        public void SetRows(IEnumerable<(string Key, string Label)> rows)
        {
            _rows.Clear();
            if (rows != null) _rows.AddRange(rows);
            // At least one row's height is kept even when there are no rows. For example, 5 rows
            // give a height of 200.
            Height = Math.Max(1, _rows.Count) * RowHeight;
            Invalidate();
        }

        public void SetSegmentLabels(string mute, string adhan, string none)
        {
            // Nulls become "", so painting always has a string to draw.
            _segmentLabels = new[] { mute ?? "", adhan ?? "", none ?? "" };
            Invalidate();
        }

        /// <summary>Sets a row's mode without raising ModeChanged.</summary>
        public void SetMode(string key, PrayerAudioMode mode)
        {
            if (key == null) return;
            // Any key is accepted, even one with no row. Such a mode is only used once a row with
            // that key appears.
            _modes[key] = mode;
            Invalidate();
        }

        /// <summary>
        /// A key with no stored mode reads as the enum's zero value.
        /// </summary>
        private PrayerAudioMode GetMode(string key) =>
            _modes.TryGetValue(key, out var m) ? m : default(PrayerAudioMode);

        private Rectangle SegmentBounds(int row, int segment)
        {
            // The three segments share the width left after 150 pixels for the label, clamped
            // between 40 and 170. For example, width 720 gives (720-150)/3 = 190, capped to 170,
            // with the group starting at 720-510-1 = 209. Width 200 gives 16, raised to 40.
            int segW = Math.Max(40, Math.Min(SegmentWidth, (Width - 150) / 3));
            // The group is right-aligned, with one pixel kept free so the border stays inside the
            // control.
            int groupLeft = Width - 3 * segW - 1;
            return new Rectangle(groupLeft + segment * segW, row * RowHeight + SegmentPadY, segW, RowHeight - 2 * SegmentPadY);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            // A fully transparent BackColor is replaced by the parent's colour, or the system
            // control colour when there is no parent.
            g.Clear(BackColor.A == 0 ? (Parent?.BackColor ?? SystemColors.Control) : BackColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Read from settings on each paint, so a theme change shows on the next repaint.
            Color themeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
            // Readable text on the theme colour: dark on light colours, white otherwise.
            Color selectedText = (themeColor.R * 299 + themeColor.G * 587 + themeColor.B * 114) / 1000 > 160
                ? Color.FromArgb(30, 30, 35) : Color.White;
            Color normalText = Color.FromArgb(80, 85, 95);

            for (int row = 0; row < _rows.Count; row++)
            {
                var (key, label) = _rows[row];
                var first = SegmentBounds(row, 0);
                var last = SegmentBounds(row, 2);

                // The label ends 8 pixels before the segment group, and its width never goes below
                // zero when the control is narrow.
                var labelRect = new Rectangle(0, row * RowHeight, Math.Max(0, first.Left - 8), RowHeight);
                TextRenderer.DrawText(g, label, Font, labelRect, ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

                // One rounded background spans all three segments of the row.
                var group = Rectangle.FromLTRB(first.Left, first.Top, last.Right, last.Bottom);
                using (var path = RoundedShape.RoundedRect(group, 6))
                using (var back = new SolidBrush(Color.FromArgb(240, 241, 243)))
                using (var border = new Pen(Color.FromArgb(222, 224, 228)))
                {
                    g.FillPath(back, path);
                    g.DrawPath(border, path);
                }

                PrayerAudioMode mode = GetMode(key);
                for (int s = 0; s < SegmentModes.Length; s++)
                {
                    var seg = SegmentBounds(row, s);
                    // The modes in SegmentModes differ, so at most one segment per row is
                    // highlighted. A stored mode not in the array highlights none.
                    bool selected = SegmentModes[s] == mode;
                    if (selected)
                    {
                        // The fill is inset 2 pixels so the group border stays visible around it.
                        var inner = Rectangle.Inflate(seg, -2, -2);
                        using (var path = RoundedShape.RoundedRect(inner, 5))
                        using (var fill = new SolidBrush(themeColor))
                            g.FillPath(fill, path);
                    }
                    TextRenderer.DrawText(g, _segmentLabels[s], Font, seg, selected ? selectedText : normalText,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                }

                // Lines are drawn only between rows, never below the last one.
                if (row < _rows.Count - 1)
                {
                    using (var sep = new Pen(Color.FromArgb(235, 236, 239)))
                        g.DrawLine(sep, 0, (row + 1) * RowHeight - 1, Width, (row + 1) * RowHeight - 1);
                }
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Left clicks and the extra mouse buttons go on. Right and middle clicks are ignored.
            if (!Enabled || e.Button == MouseButtons.Right || e.Button == MouseButtons.Middle) return;

            int row = e.Y / RowHeight;
            // The explicit e.Y < 0 test is needed because integer division maps, for example, -5
            // to row 0.
            if (e.Y < 0 || row >= _rows.Count) return;

            for (int s = 0; s < SegmentModes.Length; s++)
            {
                // The whole row height counts, so a click in the padding above or below a segment
                // still picks it.
                var seg = SegmentBounds(row, s);
                // Only the X position is tested. A click in the label area matches no segment and
                // does nothing.
                if (e.X < seg.Left || e.X >= seg.Right) continue;

                string key = _rows[row].Key;
                // Clicking the segment that is already selected raises no event.
                if (GetMode(key) == SegmentModes[s]) return;
                _modes[key] = SegmentModes[s];
                Invalidate();
                // The mode is stored before the event is raised, so handlers that read the control
                // see the new state.
                ModeChanged?.Invoke(this, new PrayerAudioModeChangedEventArgs(key, SegmentModes[s]));
                return;
            }
        }
    }
}
