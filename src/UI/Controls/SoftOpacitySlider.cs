/*
 * Custom-drawn, focusable horizontal slider that keeps an integer value between a minimum and a
 * maximum. The value can be set by code, by clicking or dragging along the track, or with the
 * arrow keys. Every change goes through the Value setter, which clamps the value, repaints and
 * raises ValueChanged only when the value actually changes. Painting and mouse input use the same
 * track geometry, so the thumb position and the value picked from a mouse X always agree. Hover,
 * drag and focus state only decide whether the value text is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NamazVaktiApp.UI.Controls
{
    /// <summary>
    /// Horizontal slider: a rounded track filled up to the value in the theme colour, with a round
    /// thumb. While the mouse is over it or dragging, the value text is shown above the thumb.
    /// </summary>
    public class SoftOpacitySlider : Control
    {
        /// <summary>
        /// The thumb diameter also sets the track's margins, so the thumb never goes past the
        /// control's edges.
        /// </summary>
        private const int ThumbSize = 18;
        private const int TrackThickness = 6;

        /// <summary>
        /// The invariant is _minimum &lt;= _value &lt;= _maximum. The Minimum, Maximum and Value
        /// setters keep it.
        /// </summary>
        private int _minimum = 0;
        private int _maximum = 100;
        private int _value = 0;
        /// <summary>
        /// True from a left button press until any button is released or the control is disabled.
        /// </summary>
        private bool _dragging;
        private bool _hover;

        public event EventHandler ValueChanged;

        public SoftOpacitySlider()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            // Selectable together with TabStop lets the slider take focus, so the arrow keys reach
            // it.
            SetStyle(ControlStyles.Selectable, true);
            DoubleBuffered = true;
            TabStop = true;
            Cursor = Cursors.Hand;
        }

        protected override Size DefaultSize => new Size(200, 40);

        public int Minimum
        {
            get => _minimum;
            set
            {
                _minimum = value;
                // Raising the minimum above the maximum moves the maximum up with it.
                if (_maximum < _minimum) _maximum = _minimum;
                // Reassigning the value clamps it into the new range. For example, value 10 with a
                // new minimum of 20 becomes 20 and raises ValueChanged.
                Value = _value;
                Invalidate();
            }
        }

        public int Maximum
        {
            get => _maximum;
            set
            {
                _maximum = value;
                // Lowering the maximum below the minimum moves the minimum down with it.
                if (_minimum > _maximum) _minimum = _maximum;
                // Re-clamps the value, which may raise ValueChanged.
                Value = _value;
                Invalidate();
            }
        }

        /// <summary>Clamped into [Minimum, Maximum]; ValueChanged is raised only on a real change.</summary>
        public int Value
        {
            get => _value;
            set
            {
                // Values outside the range are clamped first, so 150 with a maximum of 100 stores
                // 100.
                int v = Math.Max(_minimum, Math.Min(_maximum, value));
                if (v == _value) return;
                _value = v;
                // Repaints before the event, so handlers that read the control see the new state.
                Invalidate();
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Formats the value text shown above the thumb; plain number when null.</summary>
        public Func<int, string>? ValueFormat { get; set; }

        /// <summary>
        /// Half the thumb plus 2 pixels. With ThumbSize 18 this is 11.
        /// </summary>
        private int TrackLeft => ThumbSize / 2 + 2;
        /// <summary>
        /// Never below 1, so the division in SetValueFromX cannot divide by zero. For example,
        /// width 200 gives 178.
        /// </summary>
        private int TrackWidth => Math.Max(1, Width - 2 * TrackLeft);
        // The track sits low enough to leave room for the value text above the thumb.
        private int TrackCenterY => Math.Max(Height / 2, Height - 14);

        /// <summary>
        /// Maps the value linearly onto the track. For example, range 0–100, value 50 and width 200
        /// give 11 + round(0.5 × 178) = 100. An empty range puts the thumb at the track's left end.
        /// </summary>
        private int ThumbCenterX
        {
            get
            {
                int range = _maximum - _minimum;
                float t = range <= 0 ? 0f : (float)(_value - _minimum) / range;
                return TrackLeft + (int)Math.Round(t * TrackWidth);
            }
        }

        private void SetValueFromX(int x)
        {
            // The inverse of ThumbCenterX. X 100 on a 200-wide control gives (100 - 11) / 178 =
            // 0.5, which maps to 50. X positions outside the track are clamped to its ends.
            float t = (float)(x - TrackLeft) / TrackWidth;
            t = Math.Max(0f, Math.Min(1f, t));
            Value = _minimum + (int)Math.Round(t * (_maximum - _minimum));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor.A == 0 ? (Parent?.BackColor ?? SystemColors.Control) : BackColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Color themeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
            // A disabled slider draws the fill and the thumb border in grey.
            Color fill = Enabled ? themeColor : Color.FromArgb(190, 192, 198);
            Color rest = Enabled ? Color.FromArgb(225, 227, 231) : Color.FromArgb(235, 236, 238);

            // For example, height 40 gives max(20, 26) = 26, while height 20 gives max(10, 6) =
            // 10.
            int cy = TrackCenterY;
            int thumbX = ThumbCenterX;
            var track = new Rectangle(TrackLeft, cy - TrackThickness / 2, TrackWidth, TrackThickness);

            using (var path = RoundedShape.RoundedRect(track, track.Height / 2))
            using (var brush = new SolidBrush(rest))
                g.FillPath(brush, path);

            // At the minimum the thumb sits at TrackLeft, and no filled part is drawn.
            if (thumbX > TrackLeft)
            {
                // The filled part runs from the track start to the thumb centre.
                using (var path = RoundedShape.RoundedRect(new Rectangle(track.X, track.Y, thumbX - TrackLeft, track.Height), track.Height / 2))
                using (var brush = new SolidBrush(fill))
                    g.FillPath(brush, path);
            }

            var thumb = new Rectangle(thumbX - ThumbSize / 2, cy - ThumbSize / 2, ThumbSize, ThumbSize);
            using (var brush = new SolidBrush(Color.White))
                g.FillEllipse(brush, thumb);
            using (var pen = new Pen(fill, 2f))
                g.DrawEllipse(pen, thumb);

            // The value text appears only while the slider is enabled and hovered, dragged or
            // focused.
            if (Enabled && (_hover || _dragging || Focused))
            {
                string text = ValueFormat != null ? ValueFormat(_value) : _value.ToString();
                // An 80-pixel box centred on the thumb, ending just above it and bottom-aligned.
                // At height 40 the thumb top is 17, so the box is 16 pixels high.
                var textRect = new Rectangle(thumbX - 40, 0, 80, Math.Max(1, thumb.Top - 1));
                TextRenderer.DrawText(g, text, Font, textRect, themeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom | TextFormatFlags.NoPrefix);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!Enabled || e.Button != MouseButtons.Left) return;
            // Taking focus on a click lets the arrow keys and the value text work right away.
            Focus();
            _dragging = true;
            // A press jumps the value to the clicked position before any drag starts.
            SetValueFromX(e.X);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Movement changes the value only while dragging. Hovering alone only shows the text.
            if (_dragging && Enabled) SetValueFromX(e.X);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any button release ends the drag.
            _dragging = false;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _hover = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hover = false;
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Disabling the slider mid-drag ends the drag, so later mouse moves no longer change
            // the value.
            _dragging = false;
            Invalidate();
        }

        /// <summary>
        /// Marking the arrows as input keys keeps them from moving focus to another control, so
        /// OnKeyDown receives them.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!Enabled) return;
            // Each key press moves the value by 1. At either end, the Value setter clamps the
            // value and raises no event.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Down) { Value = _value - 1; e.Handled = true; }
            else if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Up) { Value = _value + 1; e.Handled = true; }
        }
    }
}
