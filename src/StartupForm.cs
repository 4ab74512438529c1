/*
 * Shows the first window at startup, which is an invisible form that decides what to open next.
 * Its Load handler checks whether a location has been saved in settings. If none has, it shows the
 * settings dialog, with one optional retry, and the app exits if the user still picks nothing.
 * Once a location exists, the main prayer-times form is resolved from the service provider and
 * shown, and this form hides itself. Any exception on this path shows a localized error box and
 * exits the application.
 */
using Microsoft.Extensions.DependencyInjection;
using NamazVakti.UI.Components;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NamazVaktiApp
{
    public class StartupForm : Form
    {
        private readonly IServiceProvider _services;
        private IContainer components;

        public StartupForm(IServiceProvider services)
        {
            InitializeComponent();
            _services = services;

            // Zero size, zero opacity, no taskbar entry and a position far off-screen keep this
            // form from ever being seen while it still runs its Load handler.
            FormBorderStyle = FormBorderStyle.None;
            Size = new Size(0, 0);
            Opacity = 0;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(-2000, -2000);

            Load += StartupForm_Load;
        }

        private async void StartupForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Awaiting here lets Load return to the message loop before any dialog opens.
                await Task.Delay(100);

                if (!Settings.Default.HasLocationSelected())
                {
                    if (!await ShowLocationSettingsAsync())
                    {
                        Application.Exit();
                        return;
                    }
                }

                // GetRequiredService throws when the form isn't registered, and the catch below
                // then turns that into the startup error box.
                var mainForm = _services.GetRequiredService<NamazVaktiApp.Views.PrayerTimesForm>();
                mainForm.Show();

                this.Hide();
            }
            catch (Exception ex)
            {
                // Only the first stack line goes into the message. Localized strings write line
                // breaks as a literal backslash-n, and Replace turns these into real newlines.
                string firstLineStack = ex.StackTrace?.Split(new[] { '\n' })[0] ?? "N/A";
                var errorMsg = string.Format(LocalizationExtensions.Localized("StartupError"), ex.Message, firstLineStack).Replace("\\n", Environment.NewLine);
                ModernMessageBox.Show(errorMsg, LocalizationExtensions.Localized("StartupErrorTitle"), ModernMessageBoxButtons.OK, ModernMessageBoxIcon.Error);
                Application.Exit();
            }
        }

        private async Task<bool> ShowLocationSettingsAsync()
        {
            // The extra true argument goes to a SettingsForm constructor parameter alongside the
            // injected services. The form is disposed when this method returns.
            using var settingsForm = ActivatorUtilities.CreateInstance<SettingsForm>(_services, true);
            settingsForm.ShowDialog(this);

            if (Settings.Default.HasLocationSelected())
            {
                return true;
            }

            // The user is asked once whether to try again. Yes reopens the dialog a single time,
            // and No or a second empty attempt returns false, so the app exits.
            var retryResult = ModernMessageBox.Show(
                LocalizationExtensions.Localized("LocationRequiredRetry").Replace("\\n", Environment.NewLine),
                LocalizationExtensions.Localized("LocationRequiredTitle"),
                ModernMessageBoxButtons.YesNo,
                ModernMessageBoxIcon.Warning
            );

            if (retryResult == ModernMessageBoxResult.Yes)
            {
                using var retryForm = ActivatorUtilities.CreateInstance<SettingsForm>(_services, true);
                retryForm.ShowDialog(this);

                return Settings.Default.HasLocationSelected();
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "StartupForm";
        }
    }
}
