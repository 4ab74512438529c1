using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace NamazVaktiApp.UI.UIComponents
{
    /// <summary>
    /// Animates a Label's ForeColor on a 20 ms WinForms timer, in one of two modes. A linear fade
    /// runs from the current colour to a target. A pulse pushes red up and green and blue down and
    /// then back again. Starting either mode clears the other's flag, and FadeTo or Pulse starts
    /// the shared timer. Timer_Tick advances whichever mode is active and stops the timer when that
    /// mode finishes or the label is disposed.
    /// </summary>
    public class ColorFadeHelper
    {
        private readonly Label _label;
        private readonly Timer _timer;

        private Color _startColor;
        private Color _targetColor;
        private int _durationMs;
        private int _elapsedMs;
        private bool _isFading;
        private bool _isPulsing;
        private float _pulseProgress;
        private int _pulseDurationMs;
        private Color _pulseBaseColor;
        private int _pulseAmplitude;

        public ColorFadeHelper(Label label)
        {
            _label = label ?? throw new ArgumentNullException(nameof(label));
            _timer = new Timer();
            _timer.Interval = 20;
            _timer.Tick += Timer_Tick;
        }

        public void FadeTo(Color target, int durationMs = 250)
        {
            if (_label.IsDisposed) return;
            _isPulsing = false;
            _isFading = true;
            _startColor = _label.ForeColor;
            _targetColor = target;
            // The floor of 1 ms keeps the t division in Timer_Tick from dividing by zero.
            _durationMs = Math.Max(1, durationMs);
            _elapsedMs = 0;
            if (!_timer.Enabled)
                _timer.Start();
        }

        public void Pulse(int amplitude = 40, int durationMs = 600)
        {
            if (_label.IsDisposed) return;
            _isFading = false;
            // A pulse started during another keeps that one's base, not its shifted colour.
            if (!_isPulsing) _pulseBaseColor = _label.ForeColor;
            _isPulsing = true;
            _pulseProgress = 0f;
            // Duration has a floor of 60 ms, which is three ticks. Amplitude is clamped to 0–120.
            _pulseDurationMs = Math.Max(60, durationMs);
            _pulseAmplitude = Math.Max(0, Math.Min(120, amplitude));
            if (!_timer.Enabled)
                _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_label.IsDisposed)
            {
                _timer.Stop();
                return;
            }

            if (_isFading)
            {
                _elapsedMs += _timer.Interval;
                // t grows by Interval/_durationMs on each tick. With 250 ms it reaches 0.96 after
                // 12 ticks, and the 13th tick gives 260/250, clamped to 1.
                float t = Math.Min(1f, (float)_elapsedMs / _durationMs);

                // Channels are interpolated linearly. Alpha isn't carried over, and FromArgb(r, g,
                // b) always gives an opaque colour.
                int r = (int)(_startColor.R + (_targetColor.R - _startColor.R) * t);
                int g = (int)(_startColor.G + (_targetColor.G - _startColor.G) * t);
                int b = (int)(_startColor.B + (_targetColor.B - _startColor.B) * t);

                // When the tick isn't on the label's thread, the colour is posted to that thread
                // with BeginInvoke.
                if (_label.InvokeRequired)
                    _label.BeginInvoke(new Action(() => _label.ForeColor = Color.FromArgb(r, g, b)));
                else
                    _label.ForeColor = Color.FromArgb(r, g, b);

                if (t >= 1f)
                {
                    _isFading = false;
                    if (!_isPulsing)
                        _timer.Stop();
                }
                return;
            }

            if (_isPulsing)
            {
                // At 600 ms each tick adds 20/600, so the pulse takes about 30 ticks.
                _pulseProgress += (float)_timer.Interval / _pulseDurationMs;
                if (_pulseProgress > 1f) _pulseProgress = 1f;
                // sin(progress·π) goes 0→1→0, so the shift peaks halfway through. With amplitude
                // 40, the peak raises red by 40 and lowers green and blue by 24, clamped to 0–255.
                int offset = (int)(Math.Sin(_pulseProgress * Math.PI) * _pulseAmplitude);
                int r = Math.Min(255, _pulseBaseColor.R + offset);
                int g = Math.Max(0, _pulseBaseColor.G - (int)(offset * 0.6));
                int b = Math.Max(0, _pulseBaseColor.B - (int)(offset * 0.6));

                if (_label.InvokeRequired)
                    _label.BeginInvoke(new Action(() => _label.ForeColor = Color.FromArgb(r, g, b)));
                else
                    _label.ForeColor = Color.FromArgb(r, g, b);

                if (_pulseProgress >= 1f)
                {
                    // Sets the stored base colour outright so the label ends exactly where the
                    // pulse began.
                    if (_label.InvokeRequired)
                        _label.BeginInvoke(new Action(() => _label.ForeColor = _pulseBaseColor));
                    else
                        _label.ForeColor = _pulseBaseColor;
                    _isPulsing = false;
                    _timer.Stop();
                }
                return;
            }

            // Neither mode is active, so the timer has nothing to drive.
            _timer.Stop();
        }
    }
}
