using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace NamazVakti.UI.Components
{
    /// <summary>
    /// Borderless form whose top 42 px is a title area drawn by the form itself: the title text,
    /// a close button at the right, and a drag area that moves the window. Mica and dark mode are
    /// Windows 11 window effects; on other systems they are stored and have no effect.
    /// </summary>
    public class ModernForm : Form
    {
        /// <summary>Height of the title area; derived forms place their content below it.</summary>
        protected const int TitleBarHeight = 42;
        private const int CloseButtonWidth = 46;

        private string _formTitle = string.Empty;
        private bool _showTitleBar = true;
        private bool _closeHover;
        private bool _dragging;
        private bool _closePressed;
        private Point _dragOffset;

        public ModernForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        /// <summary>Windows 11 Mica backdrop. Nothing to do outside Windows 11.</summary>
        public bool UseMicaEffect { get; set; }

        /// <summary>Windows 11 dark title/backdrop. Nothing to do outside Windows 11.</summary>
        public bool UseDarkMode { get; set; }

        public bool ShowTitleBar
        {
            get => _showTitleBar;
            set { _showTitleBar = value; Invalidate(); }
        }

        /// <summary>Title drawn in the title area; also used as the window text.</summary>
        public string FormTitle
        {
            get => _formTitle;
            set
            {
                _formTitle = value ?? string.Empty;
                Text = _formTitle;
                Invalidate(new Rectangle(0, 0, ClientSize.Width, TitleBarHeight));
            }
        }

        private Rectangle CloseButtonBounds =>
            new Rectangle(ClientSize.Width - CloseButtonWidth, 0, CloseButtonWidth, TitleBarHeight);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!_showTitleBar) return;

            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            var closeRect = CloseButtonBounds;
            var titleRect = new Rectangle(14, 0, Math.Max(0, closeRect.Left - 14), TitleBarHeight);
            using (var titleFont = new Font("Segoe UI Semibold", 10f))
            {
                TextRenderer.DrawText(g, _formTitle, titleFont, titleRect, Color.FromArgb(45, 50, 60),
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }

            if (_closeHover)
            {
                using (var hover = new SolidBrush(Color.FromArgb(232, 17, 35)))
                    g.FillRectangle(hover, closeRect);
            }

            // The cross is two 10 px diagonals centred in the button.
            int cx = closeRect.Left + closeRect.Width / 2, cy = closeRect.Top + closeRect.Height / 2;
            using (var pen = new Pen(_closeHover ? Color.White : Color.FromArgb(70, 75, 85), 1.3f))
            {
                g.DrawLine(pen, cx - 5, cy - 5, cx + 5, cy + 5);
                g.DrawLine(pen, cx + 5, cy - 5, cx - 5, cy + 5);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!_showTitleBar || e.Button != MouseButtons.Left || e.Y >= TitleBarHeight) return;
            if (CloseButtonBounds.Contains(e.Location))
            {
                _closePressed = true;
                return;
            }

            // Remember where inside the window the drag started; moves keep that point under the
            // cursor.
            _dragging = true;
            _dragOffset = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging && (MouseButtons & MouseButtons.Left) != 0)
            {
                var screen = PointToScreen(e.Location);
                Location = new Point(screen.X - _dragOffset.X, screen.Y - _dragOffset.Y);
                return;
            }
            _dragging = false;

            bool hover = _showTitleBar && CloseButtonBounds.Contains(e.Location);
            if (hover != _closeHover)
            {
                _closeHover = hover;
                Invalidate(CloseButtonBounds);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            bool closeClicked = _closePressed && _showTitleBar && e.Button == MouseButtons.Left && CloseButtonBounds.Contains(e.Location);
            _dragging = false;
            _closePressed = false;
            if (closeClicked) Close();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_closeHover)
            {
                _closeHover = false;
                Invalidate(CloseButtonBounds);
            }
        }
    }
}
