/*
 * Moves settings between Settings.Default and the controls of the settings dialog, and builds its
 * footer with Save, Apply and Cancel buttons. LoadSavedValues fills the controls from the stored
 * settings and clamps each number into range. While it runs it sets _loading, so change handlers
 * that check that flag, such as the ones in AddExtraDisplayToggles, do not write values back.
 * BtnSave_Click and BtnApply_Click copy the controls into Settings.Default, check the warning
 * settings, require a district, persist with Save(), and then clear the caches and reload the data
 * if the district ID changed. Save closes the dialog with DialogResult.OK, while Apply keeps it
 * open and shows a confirmation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using NamazVakti.UI.Components;
using NamazVaktiApp;
using NamazVaktiApp.Core.Models.New;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;
using NamazVaktiApp.UI.UIComponents;

namespace NamazVaktiApp.UI.Forms;

public partial class SettingsForm : NamazVakti.UI.Components.ModernForm
{
    /// <summary>
    /// Settings are assigned in memory one group at a time. If a later check returns early, the
    /// values already assigned stay set on Settings.Default in memory, but this method does not
    /// persist them.
    /// </summary>
    private void BtnSave_Click(object? sender, EventArgs e)
    {
        // The outer catch handles any exception raised while reading controls or scheduling the
        // reload. It shows a generic save error and leaves the dialog open.
        try
        {
            // Store current location to check if it changed
            string previousLocationId = Settings.Default.SelectedIlceID ?? "";

            // Save all settings
            Settings.Default.AlwaysOnTop = swAlwaysOnTop.Checked;
            Settings.Default.ShowTime = swShowTime.Checked;
            Settings.Default.ShowDate = swShowDate.Checked;
            Settings.Default.ShowLocation = swShowLocation.Checked;
            Settings.Default.ShowPrayerTable = swShowPrayerTable.Checked;
            Settings.Default.ShowNextPrayer = swShowNextPrayer.Checked;
            Settings.Default.ShowQuickAccess = swShowQuickAccess.Checked;
            // The banner duration is stored exactly as the slider reports it. LoadSavedValues
            // clamps it back into 5–30 when reading.
            Settings.Default.BannerDuration = bannerSlider.Value;
            // NumericUpDown.Value is a decimal, and the int cast truncates any fractional part.
            Settings.Default.MuteBeforeMinutes = (int)numMuteBefore.Value;
            Settings.Default.MuteAfterMinutes = (int)numMuteAfter.Value;
            Settings.Default.CountdownMinutesBefore = (int)numCountdownMinutes.Value;
            Settings.Default.EnableNotificationSound = swNotificationSound.Checked;
            Settings.Default.NotificationVolume = volumeSlider.Value;

            // Validate warning order if any warnings are enabled
            if (!ValidateNotificationSettings())
            {
                return; // Don't save if validation fails
            }

            Settings.Default.Warning1Enabled = chkWarning1.Checked;
            Settings.Default.Warning1Minutes = (int)numWarning1.Value;
            Settings.Default.Warning2Enabled = chkWarning2.Checked;
            Settings.Default.Warning2Minutes = (int)numWarning2.Value;
            Settings.Default.Warning3Enabled = chkWarning3.Checked;
            Settings.Default.Warning3Minutes = (int)numWarning3.Value;

            // Save opacity (convert from 30-100 to 0.0-1.0)
            Settings.Default.Opacity = opacitySlider.Value / 100.0;

            // Save location - check if changed
            bool locationChanged = false;
            // Save requires district, city and country to all hold typed items. Apply only
            // requires the district.
            if (cmbIlce.SelectedItem is IlceResponse ilce && cmbSehir.SelectedItem is SehirResponse sehir && cmbUlke.SelectedItem is UlkeResponse ulke)
            {
                // Check if location changed
                locationChanged = previousLocationId != ilce.IlceID;

                Settings.Default.SelectedIlceID = ilce.IlceID ?? "";
                Settings.Default.SelectedIlceAdi = ilce.IlceAdi ?? "";
                Settings.Default.SelectedSehirAdi = sehir.SehirAdi ?? "";
                Settings.Default.SelectedSehirAdiEn = sehir.SehirAdiEn ?? "";
                Settings.Default.SelectedUlkeAdi = ulke.UlkeAdi ?? "";
            }
            else
            {
                // A missing selection returns before Save(), so nothing assigned above is
                // persisted by this call.
                ModernMessageBox.Show(
                                        "PleaseSelectLocation".Localized(),
                                        "LocationRequired".Localized(),
                                        ModernMessageBoxButtons.OK,
                                        ModernMessageBoxIcon.Warning
                                    );
                return;
            }

            // Save settings with error handling
            try
            {
                // Save() persists every setting currently held in memory, including those assigned
                // by earlier handlers.
                Settings.Default.Save();
            }
            catch (Exception saveEx)
            {
                // The localized format receives the generic error text as {0} and the exception
                // message as {1}. Each literal backslash-n pair in the formatted text is then
                // replaced by a real line break.
                ModernMessageBox.Show(
                                        String.Format("SaveErrorDetailed".Localized(),
                                        "SaveError".Localized(),
                                        saveEx.Message).Replace("\\n", Environment.NewLine),
                                        "Error".Localized(),
                                        ModernMessageBoxButtons.OK,
                                        ModernMessageBoxIcon.Error
                                    );
                // Returning here skips the cache reset and the close, so the user can retry.
                return;
            }

            // If location changed, clear monthly cache and reload
            if (locationChanged)
            {
                // Clear smart cache to force reload for new location
                NamazVaktiApp.Core.Services.SmartMonthlyCache.Clear();
                // Both caches are cleared before any reload starts, so the loaders fetch data for
                // the new district instead of serving stored entries.
                _weatherService?.ClearCache();

                // Reload monthly data for new location
                Task.Run(async () =>
                {
                    // This lambda runs on a thread-pool thread and is not awaited. The handler
                    // goes on to notify the main form and close the dialog without waiting for it.
                    await Task.Delay(500); // Small delay to ensure settings are saved

                    // Reload calendar
                    if (InvokeRequired)
                    {
                        // Invoke runs the async lambda on the UI thread but returns once the
                        // lambda hands back its Task, at the first await. The steps below are
                        // therefore not ordered after the calendar finishes loading.
                        Invoke(new Func<Task>(async () => await LoadMonthlyCalendar()));
                    }
                    else
                    {
                        // This branch is reached only when no marshaling to the UI thread is
                        // needed.
                        await LoadMonthlyCalendar();
                    }

                    // Reload dashboard (prayer times, weather, etc.)
                    await Task.Delay(500);
                    if (InvokeRequired)
                    {
                        // LoadDashboardDataAsync returns early unless the first tab is selected
                        // and the dashboard panel exists.
                        Invoke(new Func<Task>(async () => await LoadDashboardDataAsync()));
                    }
                    else
                    {
                        await LoadDashboardDataAsync();
                    }

                    // Update weather display
                    if (InvokeRequired)
                    {
                        // LoadDashboardDataAsync also calls UpdateWeatherDisplay, so weather can
                        // be requested twice in this sequence.
                        Invoke(new Func<Task>(async () => await UpdateWeatherDisplay()));
                    }
                    else
                    {
                        await UpdateWeatherDisplay();
                    }
                });
            }

            // Notify main form that settings were updated
            onAnySettingChanged?.Invoke();

            // Setting DialogResult before Close tells the caller that the dialog was confirmed.
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            // This catch handles failures outside the inner Save() block. The message joins the
            // localized prefix and the exception text with a colon.
            ModernMessageBox.Show(
                    "SaveError".Localized() + ": " + ex.Message,
                    "Error".Localized(),
                    ModernMessageBoxButtons.OK,
                    ModernMessageBoxIcon.Error
                );
        }
    }

    /// <summary>
    /// Fills every control from Settings.Default in a fixed order. Toggles are set first, then
    /// warnings, sound, mute, opacity, banner and language. Theme visuals come last so they are
    /// applied after all values are in place. A deferred repaint is queued at the end.
    /// </summary>
    private void LoadSavedValues()
    {
        // _loading stays true during population so guarded CheckedChanged handlers do not save.
        // The finally block resets it even if a lookup throws.
        _loading = true;

        try
        {
            // General tab - show saved values immediately
            swAlwaysOnTop?.SetCheckedSilent(Settings.Default.AlwaysOnTop);

            // Check startup status first (fast registry/shell check)
            var startupToggle = FindToggleSwitch("swStartup");
            if (startupToggle != null)
            {
                // IsStartupEnabled is called synchronously on the UI thread. The slower detailed
                // status check follows in the background.
                startupToggle.SetCheckedSilent(IsStartupEnabled());
            }

            // Check for blocked status (user or policy disabled) in background async
            Task.Run(async () =>
            {
                // The detailed status is awaited off the UI thread. Only DisabledByUser and
                // DisabledByPolicy count as blocked.
                var status = await StartupHelper.GetDetailedStatusAsync();
                var isBlocked = status == StartupStatus.DisabledByUser || status == StartupStatus.DisabledByPolicy;

                // Update UI information panel on UI thread if needed
                if (IsHandleCreated && !IsDisposed)
                {
                    Invoke(new Action(() =>
                    {
                        // Controls.Find searches all descendants. The info label is shown when
                        // startup is blocked and hidden otherwise.
                        var lblStartupInfo = Controls.Find("lblStartupInfo", true)?.FirstOrDefault() as Label;
                        if (lblStartupInfo != null)
                        {
                            lblStartupInfo.Visible = isBlocked;
                        }
                    }));
                }
            });

            // Display settings - show saved values
            swShowTime?.SetCheckedSilent(Settings.Default.ShowTime);
            swShowDate?.SetCheckedSilent(Settings.Default.ShowDate);
            swShowLocation?.SetCheckedSilent(Settings.Default.ShowLocation);
            swShowPrayerTable?.SetCheckedSilent(Settings.Default.ShowPrayerTable);
            swShowNextPrayer?.SetCheckedSilent(Settings.Default.ShowNextPrayer);
            swShowQuickAccess?.SetCheckedSilent(Settings.Default.ShowQuickAccess);

            // First warning settings
            chkWarning1.Checked = Settings.Default.Warning1Enabled;
            // The stored minutes are clamped into 1–60 before reaching the control. For example, 0
            // becomes 1 and 90 becomes 60.
            numWarning1.Value = Math.Max(1, Math.Min(60, Settings.Default.Warning1Minutes));
            // The minutes input is editable only while its warning is enabled.
            numWarning1.Enabled = Settings.Default.Warning1Enabled;

            // Second warning settings
            chkWarning2.Checked = Settings.Default.Warning2Enabled;
            numWarning2.Value = Math.Max(1, Math.Min(60, Settings.Default.Warning2Minutes));
            numWarning2.Enabled = Settings.Default.Warning2Enabled;

            // Third warning settings
            chkWarning3.Checked = Settings.Default.Warning3Enabled;
            numWarning3.Value = Math.Max(1, Math.Min(60, Settings.Default.Warning3Minutes));
            numWarning3.Enabled = Settings.Default.Warning3Enabled;

            // Notification sound settings
            swNotificationSound?.SetCheckedSilent(Settings.Default.EnableNotificationSound);
            if (volumeSlider != null)
            {
                // The volume is clamped into 0–100, so a stored 120 shows as 100.
                int vol = Math.Max(0, Math.Min(100, Settings.Default.NotificationVolume));
                volumeSlider.Value = vol;
                // The slider and the test button are enabled only while notification sound is on.
                volumeSlider.Enabled = Settings.Default.EnableNotificationSound;
            }
            if (btnTestSound != null)
                btnTestSound.Enabled = Settings.Default.EnableNotificationSound;
            if (lblVolumeValue != null)
            {
                int vol = Math.Max(0, Math.Min(100, Settings.Default.NotificationVolume));
                // The percent sign comes before the number, for example "%75". The value is
                // clamped the same way as for the slider.
                lblVolumeValue.Text = $"%{vol}";
                // Update color to theme color
                lblVolumeValue.ForeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
            }

            // Mute system settings
            numMuteBefore.Value = Math.Max(1, Math.Min(10, Settings.Default.MuteBeforeMinutes));
            numMuteAfter.Value = Math.Max(1, Math.Min(10, Settings.Default.MuteAfterMinutes));
            numCountdownMinutes.Value = Math.Max(0, Math.Min(10, Settings.Default.CountdownMinutesBefore));

            // Opacity settings
            var opacityPercent = (int)Math.Round(Settings.Default.Opacity * 100);
            opacitySlider.Value = Math.Max(30, Math.Min(100, opacityPercent));
            if (lblOpacityValue != null)
                lblOpacityValue.Text = $"%{opacitySlider.Value}";

            // Banner settings
            bannerSlider.Value = Math.Max(5, Math.Min(30, Settings.Default.BannerDuration));
            if (lblBannerValue != null)
                lblBannerValue.Text = $"{bannerSlider.Value} {"SecondsUnit".Localized()}";

            // Language settings
            var generalTab = tabControl.TabPages[0];
            var radioTurkish = generalTab.Controls.Find("radioTurkish", true).FirstOrDefault() as CustomRadioButton;
            var radioEnglish = generalTab.Controls.Find("radioEnglish", true).FirstOrDefault() as CustomRadioButton;

            // Set language - ensure only one is selected
            var currentLanguage = Settings.Default.Language ?? "tr";
            if (radioTurkish != null)
                radioTurkish.Checked = (currentLanguage == "tr");
            if (radioEnglish != null)
                radioEnglish.Checked = (currentLanguage == "en");

            // Trigger validation to update warning labels
            ValidateWarningOrder(null, EventArgs.Empty);

            // Theme settings - load last to ensure it's applied after everything
            var grpTheme = generalTab.Controls.OfType<GroupBox>()
                .FirstOrDefault(g => g.Name == "grpTheme");

            if (grpTheme != null)
            {
                // Update theme panels
                foreach (Control control in grpTheme.Controls)
                {
                    // Only panels whose names start with colorBtn_ are invalidated. Their colors
                    // are not changed here.
                    if (control is Panel colorPanel && colorPanel.Name?.StartsWith("colorBtn_") == true)
                    {
                        // Panel already has its color set, just ensure it's visible
                        colorPanel.Invalidate();
                    }
                }

                // Show the current theme color as RGB values
                var rgbLabel = grpTheme.Controls.Find("themeRGBLabel", true).FirstOrDefault() as Label;

                if (rgbLabel != null)
                {
                    // The label shows the stored theme color as its three components, for example
                    // RGB(0, 120, 215).
                    rgbLabel.Text = $"RGB({Settings.Default.ThemeColorR}, {Settings.Default.ThemeColorG}, {Settings.Default.ThemeColorB})";
                }

                // Update the theme color box
                var colorBox = grpTheme.Controls.Find("themeColorBox", true).FirstOrDefault() as Panel;

                if (colorBox != null)
                {
                    // The preview box takes the stored theme color, and Invalidate forces it to
                    // repaint with that color.
                    colorBox.BackColor = Color.FromArgb(
                        Settings.Default.ThemeColorR,
                        Settings.Default.ThemeColorG,
                        Settings.Default.ThemeColorB
                    );
                    colorBox.Invalidate();
                }

                // Invalidate(true) marks the group and its children for repaint. Update then
                // paints them right away instead of waiting for the message queue.
                grpTheme.Invalidate(true);
                grpTheme.Update();
            }

            // Force refresh the general tab
            generalTab.Invalidate(true);
            generalTab.Update();

            // Apply final theme update
            RefreshThemeSensitiveControls();
        }
        finally
        {
            _loading = false;
        }

        // Schedule theme update after form is fully loaded
        // Only update colors, don't change selection state
        BeginInvoke(new Action(() =>
        {
            // The queued delegate runs later on the UI thread, after the current message has been
            // handled and _loading is already false. It only repaints and refreshes the theme; it
            // sets no values, so handlers are not triggered.
            var generalTab = tabControl.TabPages[0];
            var grpTheme = generalTab.Controls.OfType<GroupBox>()
                .FirstOrDefault(g => g.Name == "grpTheme");

            if (grpTheme != null)
            {
                // Refresh theme panels after form is loaded - preserve selection state
                foreach (Control control in grpTheme.Controls)
                {
                    if (control is Panel colorPanel && colorPanel.Name?.StartsWith("colorBtn_") == true)
                    {
                        // Panel already has its color set, just ensure it's visible
                        colorPanel.Invalidate();
                    }
                }

                grpTheme.Invalidate(true);
                grpTheme.Update();
            }

            generalTab.Invalidate(true);
            generalTab.Update();
            RefreshThemeSensitiveControls();
        }));
    }

    /// <summary>
    /// Builds a footer docked to the bottom, 36 + 2×10 = 56 pixels high. Three 100×36 buttons sit
    /// in it, each 10 pixels from the footer's top.
    /// </summary>
    private void CreateBottomButtons()
    {
        // Settings Form Footer Panel
        const int margin = 10;
        const int sideMargin = 3;
        const int spacing = 8;

        footerPanel = new Panel
        {
            Height = 36 + (margin * 2),
            Dock = DockStyle.Bottom,
            BackColor = Color.FromArgb(242, 243, 245)
        };
        Controls.Add(footerPanel);
        // BringToFront moves the footer to the top of the z-order among the form's controls.
        footerPanel.BringToFront();

        // Save Button
        var themeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
        btnSave = new Button
        {
            Text = "Save".Localized(),
            Size = new Size(100, 36),
            FlatStyle = FlatStyle.Flat,
            BackColor = themeColor,
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 9F),
            Cursor = Cursors.Hand
        };
        btnSave.FlatAppearance.BorderSize = 0;
        btnSave.FlatAppearance.MouseOverBackColor = ControlPaint.Light(themeColor, 0.2f);
        btnSave.FlatAppearance.MouseDownBackColor = ControlPaint.Dark(themeColor, 0.1f);

        // Save runs BtnSave_Click, which persists the settings and closes the dialog on success.
        btnSave.Click += BtnSave_Click;

        // Apply Button
        btnApply = new Button
        {
            Text = "Apply".Localized(),
            Size = new Size(100, 36),
            FlatStyle = FlatStyle.Flat,
            BackColor = themeColor,
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 9F),
            Cursor = Cursors.Hand
        };
        btnApply.FlatAppearance.BorderSize = 0;
        btnApply.FlatAppearance.MouseOverBackColor = ControlPaint.Light(themeColor, 0.2f);
        btnApply.FlatAppearance.MouseDownBackColor = ControlPaint.Dark(themeColor, 0.1f);
        // Apply runs BtnApply_Click, which persists the settings but keeps the dialog open.
        btnApply.Click += BtnApply_Click;

        // Cancel Button
        btnCancel = new Button
        {
            Text = "Cancel".Localized(),
            Size = new Size(100, 36),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(240, 240, 245),
            ForeColor = Color.FromArgb(50, 50, 60),
            Font = new Font("Segoe UI", 9F),
            Cursor = Cursors.Hand
        };
        btnCancel.FlatAppearance.BorderSize = 0;
        btnCancel.FlatAppearance.MouseOverBackColor = Color.FromArgb(230, 230, 235);
        btnCancel.FlatAppearance.MouseDownBackColor = Color.FromArgb(220, 220, 225);
        // Cancel only closes the form. It writes no settings, and settings already persisted by
        // Apply or by the immediate-save toggles remain.
        btnCancel.Click += (s, e) => Close();

        // Add to footer panel
        footerPanel.Controls.Add(btnSave);
        footerPanel.Controls.Add(btnApply);
        footerPanel.Controls.Add(btnCancel);

        // Center buttons function
        void CenterButtons()
        {
            // The row is 3×100 + 2×8 = 316 pixels wide. For a 600-pixel footer, startX is (600 −
            // 316)/2 − 6 = 136, so the buttons sit at x = 136, 244 and 352. A footer narrower than
            // 316 pixels gives a negative startX.
            int totalWidth = (100 * 3) + (spacing * 2); // Sum of button widths + spacing
            int startX = (footerPanel.Width - totalWidth) / 2 - (sideMargin * 2); // Adjust for sideMargin

            btnSave.Location = new Point(startX, margin);
            btnApply.Location = new Point(startX + 100 + spacing, margin);
            btnCancel.Location = new Point(startX + (100 * 2) + (spacing * 2), margin);
        }

        // Handle form resize to keep buttons centered
        footerPanel.Resize += (s, e) => CenterButtons();

        // Initial button positions
        CenterButtons();
    }

    /// <summary>
    /// Follows the same steps as BtnSave_Click, with three differences. Only the district must be
    /// selected, the reloads start directly without Task.Run, and a confirmation is shown instead
    /// of closing the form.
    /// </summary>
    private void BtnApply_Click(object? sender, EventArgs e)
    {
        try
        {
            // Store current location to check if it changed
            string previousLocationId = Settings.Default.SelectedIlceID ?? "";

            Settings.Default.AlwaysOnTop = swAlwaysOnTop.Checked;
            Settings.Default.ShowTime = swShowTime.Checked;
            Settings.Default.ShowDate = swShowDate.Checked;
            Settings.Default.ShowLocation = swShowLocation.Checked;
            Settings.Default.ShowPrayerTable = swShowPrayerTable.Checked;
            Settings.Default.ShowNextPrayer = swShowNextPrayer.Checked;
            Settings.Default.ShowQuickAccess = swShowQuickAccess.Checked;
            Settings.Default.BannerDuration = bannerSlider.Value;
            Settings.Default.MuteBeforeMinutes = (int)numMuteBefore.Value;
            Settings.Default.MuteAfterMinutes = (int)numMuteAfter.Value;
            Settings.Default.CountdownMinutesBefore = (int)numCountdownMinutes.Value;
            Settings.Default.EnableNotificationSound = swNotificationSound.Checked;
            Settings.Default.NotificationVolume = volumeSlider.Value;

            // Validate warning order if any warnings are enabled
            if (!ValidateNotificationSettings())
            {
                return; // Don't save if validation fails
            }

            Settings.Default.Warning1Enabled = chkWarning1.Checked;
            Settings.Default.Warning1Minutes = (int)numWarning1.Value;
            Settings.Default.Warning2Enabled = chkWarning2.Checked;
            Settings.Default.Warning2Minutes = (int)numWarning2.Value;
            Settings.Default.Warning3Enabled = chkWarning3.Checked;
            Settings.Default.Warning3Minutes = (int)numWarning3.Value;

            // Save opacity (convert from 30-100 to 0.0-1.0)
            Settings.Default.Opacity = opacitySlider.Value / 100.0;

            // Save location - check if changed
            bool locationChanged = false;
            // A missing city or country does not block Apply. Their names are stored as empty
            // strings.
            if (cmbIlce.SelectedItem is IlceResponse ilce)
            {
                var sehir = cmbSehir.SelectedItem as SehirResponse;
                var ulke = cmbUlke.SelectedItem as UlkeResponse;

                // Check if location changed
                locationChanged = previousLocationId != ilce.IlceID;

                Settings.Default.SelectedIlceID = ilce.IlceID ?? "";
                Settings.Default.SelectedIlceAdi = ilce.IlceAdi ?? "";
                Settings.Default.SelectedSehirAdi = sehir?.SehirAdi ?? "";
                Settings.Default.SelectedSehirAdiEn = sehir?.SehirAdiEn ?? "";
                Settings.Default.SelectedUlkeAdi = ulke?.UlkeAdi ?? "";
            }
            else
            {
                ModernMessageBox.Show(
                                        "PleaseSelectLocation".Localized(),
                                        "LocationRequired".Localized(),
                                        ModernMessageBoxButtons.OK,
                                        ModernMessageBoxIcon.Warning
                                    );
                return;
            }

            // Save settings with error handling
            try
            {
                Settings.Default.Save();
            }
            catch (Exception saveEx)
            {
                ModernMessageBox.Show(
                                        String.Format("SaveErrorDetailed".Localized(),
                                        "SaveError".Localized(),
                                        saveEx.Message).Replace("\\n", Environment.NewLine),
                                        "Error".Localized(),
                                        ModernMessageBoxButtons.OK,
                                        ModernMessageBoxIcon.Error
                                    );
                return;
            }

            // If location changed, clear monthly cache and reload
            if (locationChanged)
            {
                // Clear smart cache to force reload for new location
                NamazVaktiApp.Core.Services.SmartMonthlyCache.Clear();
                _weatherService?.ClearCache();

                // Reload calendar, weather and prayer times for new location
                _ = LoadMonthlyCalendar();
                _ = UpdateWeatherDisplay();
                // Apply refreshes only the dashboard prayer times, not the full
                // LoadDashboardDataAsync sequence that also updates the countdown and the active
                // prayer card.
                _ = LoadDashboardPrayerTimes();
            }

            // Notify main form that settings were updated
            onAnySettingChanged?.Invoke();

            // The success message is shown only after Save() succeeds and the main form has been
            // notified.
            ModernMessageBox.Show(
                                    "SettingsApplied".Localized(),
                                    "Success".Localized(),
                                    ModernMessageBoxButtons.OK,
                                    ModernMessageBoxIcon.Success
                                );
        }
        catch (Exception ex)
        {
            ModernMessageBox.Show(
                                    "SaveError".Localized() + ": " + ex.Message,
                                    "Error".Localized(),
                                    ModernMessageBoxButtons.OK,
                                    ModernMessageBoxIcon.Error
                                );
        }
    }

    /// <summary>
    /// Fetches the next 30 days for the stored district and shows them in the calendar grid, sorted
    /// by date, with today's row highlighted. All errors are swallowed, and nothing happens when no
    /// district is stored.
    /// </summary>
    private async Task LoadMonthlyCalendar()
    {
        try
        {
            if (string.IsNullOrEmpty(Settings.Default.SelectedIlceID))
            {
                return;
            }

            // Try to load with automatic retry (up to 3 times)
            int maxRetries = 3;
            List<VakitGun>? vakitler = null;
            int attempt = 1;

            // Trace: attempt 1 throws, then waits 2 s; attempt 2 throws, then waits 4 s; attempt 3
            // throws with no wait and the loop ends. A null or empty result does not throw, so the
            // next attempt starts immediately without a delay.
            while (attempt <= maxRetries)
            {
                try
                {
                    vakitler = await _newService.GetNext30DaysAsync(Settings.Default.SelectedIlceID, Settings.Default.SelectedIlceAdi);
                    if (vakitler != null && vakitler.Count > 0)
                    {
                        break; // Success, exit retry loop
                    }
                }
                catch (Exception)
                {
                    if (attempt < maxRetries)
                    {
                        await Task.Delay(2000 * attempt); // Increasing backoff: 2s, 4s
                    }
                }

                attempt++;
            }

            // When every attempt fails, the method returns before clearing, so the grid keeps
            // whatever rows it already had.
            if (vakitler == null || vakitler.Count == 0)
            {
                return; // Silently fail - don't show error message
            }

            // Sort vakitler by date to ensure correct order
            vakitler = vakitler.OrderBy(v =>
            {
                if (DateTime.TryParseExact(v.MiladiTarihKisa, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var dt))
                    return dt;
                return DateTime.MinValue;
            }).ToList();

            // Clear rows safely
            if (dgvCalendar != null && dgvCalendar.Rows.Count > 0)
                dgvCalendar.Rows.Clear();

            // Add data
            foreach (var vakit in vakitler)
            {
                // Entries with an empty date are skipped. Missing times are shown as empty cells.
                if (!string.IsNullOrEmpty(vakit.MiladiTarihKisa))
                {
                    dgvCalendar?.Rows.Add(
                        vakit.MiladiTarihKisa,
                        vakit.Imsak ?? "",
                        vakit.Gunes ?? "",
                        vakit.Ogle ?? "",
                        vakit.Ikindi ?? "",
                        vakit.Aksam ?? "",
                        vakit.Yatsi ?? ""
                    );
                }
            }

            // Highlight today's row
            if (dgvCalendar != null)
            {
                // Today is formatted the same way as column 0, so a plain string comparison finds
                // its row. Only the first match is highlighted.
                string todayStr = DateTime.Now.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                foreach (DataGridViewRow row in dgvCalendar.Rows)
                {
                    if (row.Cells[0].Value?.ToString() == todayStr)
                    {
                        row.DefaultCellStyle.BackColor = Color.FromArgb(220, 240, 255);
                        // A new bold Font is created from the grid's font for the highlighted row.
                        row.DefaultCellStyle.Font = new Font(dgvCalendar.Font, FontStyle.Bold);
                        break;
                    }
                }
            }
        }
        catch (Exception)
        {
            // Silently handle errors - no error message shown to user
        }
    }

    /// <summary>
    /// Refreshes the dashboard in order: prayer times, then today's timings, a 500 ms pause, and
    /// the active prayer card. Weather and countdown then run concurrently. Because one catch
    /// covers everything, an exception in an earlier step skips all later steps.
    /// </summary>
    private async Task LoadDashboardDataAsync()
    {
        try
        {
            // Check if tab is still selected
            if (tabControl.SelectedIndex != 0) return;

            // Check if UI is ready
            var dashboardScrollPanel = FindControlByName("dashboardScrollPanel") as Panel;
            if (dashboardScrollPanel == null) return;

            // Load prayer times first (most important) with async loading
            await LoadDashboardPrayerTimes();

            // Load today's detailed timings for next prayer countdown
            await GetTodayPrayerTimingsAsync();
            await Task.Delay(500);

            // Update active prayer card for today
            await UpdateActivePrayerCardAsync();

            // Start weather and countdown updates together
            var weatherTask = UpdateWeatherDisplay();
            var countdownTask = UpdateCountdownDisplayAsync();

            // Wait for both to complete (but don't block UI)
            await Task.WhenAll(weatherTask, countdownTask);
        }
        catch (Exception)
        {
            // Silently handle errors
        }
    }

    /// <summary>
    /// Managed cleanup runs only when disposing is true. The base Dispose is called in every case.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribe from events
            LocalizationManager.LanguageChanged -= OnLanguageChanged;

            // Stop timers
            countdownTimer?.Stop();
            // Each timer is stopped before it is disposed. The null-conditional calls allow for
            // timers that were never created.
            countdownTimer?.Dispose();
            weatherTimer?.Stop();
            weatherTimer?.Dispose();
            activePrayerTimer?.Stop();
            activePrayerTimer?.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Verilen gruba ek görünüm toggle'larını ekler.
    /// displayY pozisyonunu güncelleyerek sonraki toggle'ların altına gelmesini sağlar.
    /// </summary>
    private int AddExtraDisplayToggles(GroupBox grp, int displayY, int gap)
    {
        // Tablo Görünüm Modu
        swCompactTable = CreateDisplayToggle(grp, "swCompactTable", "lblCompactTable",
            "TrayCompactTable".Localized(), displayY, Settings.Default.CompactPrayerTable);
        // Unlike the Save/Apply settings, this toggle persists and notifies as soon as it changes.
        // It ignores changes made while LoadSavedValues is running.
        swCompactTable.CheckedChanged += (s, e) =>
        {
            if (_loading) return;
            Settings.Default.CompactPrayerTable = swCompactTable.Checked;
            Settings.Default.Save();
            onAnySettingChanged?.Invoke();
        };
        // Each toggle moves the next row down by gap. For example, displayY 100 with gap 40 places
        // this toggle at 100 and the next at 140.
        displayY += gap;

        // Tray İkon - Kalan Süre
        swShowTrayRemaining = CreateDisplayToggle(grp, "swShowTrayRemaining", "lblShowTrayRemaining",
            "TrayShowRemainingIcon".Localized(), displayY, Settings.Default.ShowTrayRemaining);
        // This toggle uses the same immediate-save pattern, writing ShowTrayRemaining and then
        // notifying the main form.
        swShowTrayRemaining.CheckedChanged += (s, e) =>
        {
            if (_loading) return;
            Settings.Default.ShowTrayRemaining = swShowTrayRemaining.Checked;
            Settings.Default.Save();
            onAnySettingChanged?.Invoke();
        };
        displayY += gap;

        // The returned value is the y position below the last added toggle, ready for the caller's
        // next control.
        return displayY;
    }
}
