using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NamazVaktiApp.UI.Controls
{
    /// <summary>
    /// Check box drawn as a switch: a rounded track with a round knob. The track uses ActiveColor
    /// when checked (the theme colour from settings unless set) and grey otherwise.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        private Color _activeColor = Color.Empty;
        private bool _suppressCheckedChanged;

        public ToggleSwitch()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            AutoSize = false;
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Track colour when checked. When never set, the theme colour saved in settings is read
        /// at paint time.
        /// </summary>
        public Color ActiveColor
        {
            get => _activeColor.IsEmpty
                ? Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB)
                : _activeColor;
            set
            {
                _activeColor = value;
                Invalidate();
            }
        }

        /// <summary>Sets Checked without raising CheckedChanged.</summary>
        public void SetCheckedSilent(bool value)
        {
            _suppressCheckedChanged = true;
            try
            {
                Checked = value;
            }
            finally
            {
                _suppressCheckedChanged = false;
            }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (!_suppressCheckedChanged)
                base.OnCheckedChanged(e);
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(this.BackColor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            Color track = Checked ? ActiveColor : Color.FromArgb(190, 192, 198);
            Color knob = Color.White;
            if (!Enabled)
            {
                // Faded: blend the colours halfway towards the background.
                track = Blend(track, BackColor, 0.55f);
                knob = Blend(knob, BackColor, 0.3f);
            }

            int w = Math.Max(2, Width - 1), h = Math.Max(2, Height - 1);
            using (var path = RoundedShape.RoundedRect(new Rectangle(0, 0, w, h), h / 2))
            using (var brush = new SolidBrush(track))
            {
                e.Graphics.FillPath(brush, path);
            }

            int knobSize = Math.Max(2, h - 5);
            int knobY = (h - knobSize) / 2 + 1;
            int knobX = Checked ? w - knobSize - 3 : 3;
            using (var brush = new SolidBrush(knob))
            {
                e.Graphics.FillEllipse(brush, knobX, knobY, knobSize, knobSize);
            }
        }

        private static Color Blend(Color c, Color towards, float amount)
        {
            if (towards.A == 0) towards = Color.White;
            return Color.FromArgb(
                (int)(c.R + (towards.R - c.R) * amount),
                (int)(c.G + (towards.G - c.G) * amount),
                (int)(c.B + (towards.B - c.B) * amount));
        }
    }
}
