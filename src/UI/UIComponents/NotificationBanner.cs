using System;
using System.Drawing;
using System.Windows.Forms;
using NamazVakti.UI.Components;

namespace NamazVaktiApp.UI.UIComponents
{
    /// <summary>
    /// A borderless, topmost banner as wide as the primary screen's working area, showing one line
    /// of white text near the top. A 20 ms timer drives three phases. FadeIn raises opacity and
    /// slides the banner down, Wait counts down the configured seconds, and FadeOut reverses the
    /// slide and then hides the form. ShowMessage resets all the state and restarts the sequence,
    /// and it can be called from any thread. A click on the banner or its text skips ahead to
    /// FadeOut.
    /// </summary>
    public class NotificationBanner : Form
    {
        private readonly Label lbl;
        private readonly System.Windows.Forms.Timer animTimer;
        private int animStep = 0;
        private BannerState state = BannerState.FadeIn;
        private int waitCounter = 0;

        private const int BannerHeight = 60;
        private const int FadeSteps = 10;
        private const int TopMargin = 10;
        private const int SlideDistance = 30;
        private const int TimerInterval = 20;

        private int targetTop;
        private int startTop;

        public NotificationBanner()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            this.DoubleBuffered = true;
            this.AllowTransparency = true;
            // Magenta is the transparency key. The form and the transparent label background
            // vanish, so only the text shows.
            this.BackColor = Color.Magenta;
            this.TransparencyKey = Color.Magenta;

            this.Width = Screen.PrimaryScreen.WorkingArea.Width;
            this.Height = BannerHeight;
            // Rests TopMargin (10) px below the working-area top and starts 30 px above that.
            this.targetTop = Screen.PrimaryScreen.WorkingArea.Top + TopMargin;
            this.startTop = this.targetTop - SlideDistance;
            this.Location = new Point(Screen.PrimaryScreen.WorkingArea.Left, startTop);

            lbl = new Label
            {
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI Semibold", 14, FontStyle.Regular),
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                Text = ""
            };
            this.Controls.Add(lbl);

            animTimer = new System.Windows.Forms.Timer { Interval = TimerInterval };
            animTimer.Tick += AnimTimerTick;

            // The banner stays invisible until ShowMessage runs.
            this.Opacity = 0;

            this.Click += (s, e) => StartFadeOut();
            lbl.Click += (s, e) => StartFadeOut();
        }

        public void ShowMessage(string text)
        {
            // Calls from other threads are re-posted to the form's thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => ShowMessage(text)));
                return;
            }
            lbl.Text = text;

            state = BannerState.FadeIn;
            animStep = 0;
            this.Opacity = 0;
            // Going back to startTop means a call during an animation starts the slide again from
            // the top.
            this.Location = new Point(this.Location.X, startTop);
            int waitMs = Settings.Default.BannerDuration * 1000;
            // BannerDuration 5 gives 5000/20 = 250 ticks. A value of zero or less moves the banner
            // to FadeOut on the first Wait tick.
            waitCounter = waitMs / TimerInterval;
            this.Show();
            animTimer.Start();
        }

        private void AnimTimerTick(object sender, EventArgs e)
        {
            switch (state)
            {
                case BannerState.FadeIn:
                    animStep++;
                    // progress rises by 0.1 per tick, so fade-in takes 10 ticks (200 ms). Opacity
                    // and the 30 px slide follow it together.
                    double progress = animStep / (double)FadeSteps;
                    this.Opacity = Math.Min(1.0, progress);
                    int newTop = startTop + (int)((targetTop - startTop) * progress);
                    this.Location = new Point(this.Location.X, newTop);

                    if (animStep >= FadeSteps)
                    {
                        state = BannerState.Wait;
                    }
                    break;

                case BannerState.Wait:
                    waitCounter--;
                    if (waitCounter <= 0)
                    {
                        state = BannerState.FadeOut;
                        // FadeOut counts animStep back down from 10, so it runs the fade-in path
                        // in reverse.
                        animStep = FadeSteps;
                    }
                    break;

                case BannerState.FadeOut:
                    animStep--;
                    double outProgress = animStep / (double)FadeSteps;
                    this.Opacity = Math.Max(0.0, outProgress);
                    int outTop = startTop + (int)((targetTop - startTop) * outProgress);
                    this.Location = new Point(this.Location.X, outTop);

                    if (animStep <= 0)
                    {
                        animTimer.Stop();
                        // The form is hidden, not closed, so ShowMessage can show it again.
                        this.Hide();
                    }
                    break;
            }
        }

        private void StartFadeOut()
        {
            // The guard keeps a repeated click from restarting the fade at full opacity. A click
            // during FadeIn jumps to full opacity and then fades out.
            if (state != BannerState.FadeOut)
            {
                state = BannerState.FadeOut;
                animStep = FadeSteps;
            }
        }
        enum BannerState
        {
            FadeIn,
            Wait,
            FadeOut
        }
    }
}
