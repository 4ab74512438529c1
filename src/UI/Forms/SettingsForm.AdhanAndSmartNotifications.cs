/*
 * Builds the adhan and smart-notification sections of the settings form and keeps them in step
 * with stored settings. CreateAdhanTab fills a per-prayer mode selector from PrayerAudioManager
 * and writes each change back, then AddAdhanTestButton adds a play/stop test button and a volume
 * slider. AddSmartNotificationSettings adds three toggles and a delay combo that save to
 * Settings.Default and raise onAnySettingChanged, with UpdateAskPrayedEnabledState keeping the
 * dependent controls enabled or disabled. The shared _loading flag stops handlers from persisting
 * while the form is being filled, and _adhanTestRunning is shared by the click handler, the button
 * text and the close handler. On a language or theme change, the update and refresh methods
 * re-localize texts and recolor theme-dependent controls.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Core.Models.New;
using NamazVaktiApp.Core.Models;
using System.Runtime.InteropServices;
using NamazVaktiApp.UI.Controls;
using NamazVakti.UI.Components;
using NamazVaktiApp.Localization;

namespace NamazVaktiApp.UI.Forms
{
    public partial class SettingsForm : NamazVakti.UI.Components.ModernForm
    {
        // ==== ADHAN & NOTIFICATIONS ====

        // Prayers with a configurable adhan sound: (settings key, localization key)
        private static readonly (string Key, string LocKey)[] AdhanPrayers =
        {
            ("Fajr",    "PrayerFajr"),
            ("Dhuhr",   "PrayerDhuhr"),
            ("Asr",     "PrayerAsr"),
            ("Maghrib", "PrayerMaghrib"),
            ("Isha",    "PrayerIsha"),
        };

        // Delay options in minutes for the "did you pray?" question
        private static readonly int[] AskPrayedDelayOptions = { 15, 30, 45, 60 };

        /// <summary>Creates a toggle + label row inside a visual settings container.</summary>
        private ToggleSwitch CreateDisplayToggle(GroupBox grp, string switchName, string labelName,
                                                 string text, int y, bool isOn)
        {
            // The switch sits at x=15 and its label at x=65, so every row built here shares the
            // same two-column layout inside the group box.
            var sw = new ToggleSwitch
            {
                Location = new Point(15, y),
                Width = 38,
                Height = 20,
                Name = switchName
            };
            // Callers attach their CheckedChanged handlers only after this method returns, so
            // setting the initial state here cannot trigger a save.
            sw.SetCheckedSilent(isOn);

            // The label is placed one pixel above the switch's y to line its text up with the
            // switch, and it gets a fixed Name so that later language refreshes can find it with
            // Controls.Find.
            var lbl = new Label
            {
                Text = text,
                Location = new Point(65, y - 1),
                AutoSize = true,
                ForeColor = Color.FromArgb(55, 60, 70),
                Font = new Font("Segoe UI", 9F),
                Name = labelName
            };
            grp.Controls.Add(sw);
            grp.Controls.Add(lbl);
            // Only the switch is returned; the label is reached later through labelName.
            return sw;
        }

        /// <summary>
        /// Segmented adhan sound selector, one row per prayer, backed by
        /// PrayerAudioManager.
        /// </summary>
        private void CreateAdhanTab(TabPage tab)
        {
            // The group box starts at (28, 28) and is 280 high, so the note below it lands at
            // y=323 and the test button at 323+40+8=371.
            const int left = 28;
            int y = 28;

            var grpAdhan = new GroupBox
            {
                Text = "🕌 " + "AdhanSettings".Localized(),
                Location = new Point(left, y),
                Size = new Size(760, 280),
                Font = new Font("Segoe UI Semibold", 10F),
                ForeColor = Color.FromArgb(70, 75, 85),
                Name = "grpAdhan"
            };
            tab.Controls.Add(grpAdhan);

            adhanSelector = new PrayerAudioSelector
            {
                Location = new Point(20, 35),
                Width = 720,
                Name = "adhanSelector"
            };
            // Each row is keyed by the settings key (for example "Fajr"); that same key is what
            // SetMode takes and what ModeChanged reports back as PrayerKey.
            adhanSelector.SetRows(AdhanPrayers.Select(p => (p.Key, p.LocKey.Localized())));
            adhanSelector.SetSegmentLabels(
                "MuteSystemOption".Localized(),
                "PlayAdhanOption".Localized(),
                "NoActionOption".Localized());

            // The stored configuration is read once to seed the selector; the ModeChanged handler
            // is attached only afterwards, so seeding does not write anything back.
            var cfgs = PrayerAudioManager.Load();
            foreach (var (key, _) in AdhanPrayers)
                adhanSelector.SetMode(key, PrayerAudioManager.GetMode(cfgs, key));

            // Persist the chosen mode, except while the form is loading
            adhanSelector.ModeChanged += (s, e) =>
            {
                // Changes fired while the form is loading are ignored.
                if (_loading) return;
                // The handler reloads the whole list from storage instead of reusing cfgs from
                // setup, changes only the matching prayer's entry, and saves the full list again.
                // If no entry matches the key, the list is saved unchanged.
                var all = PrayerAudioManager.Load();
                var c = all.FirstOrDefault(a => a.Prayer == e.PrayerKey);
                if (c != null) c.Mode = e.Mode;
                PrayerAudioManager.Save(all);
            };

            grpAdhan.Controls.Add(adhanSelector);

            var lblAdhanNote = new Label
            {
                Text = "💡 " + "AdhanNote".Localized(),
                Location = new Point(left, grpAdhan.Bottom + 15),
                Size = new Size(720, 40),
                ForeColor = Color.FromArgb(120, 120, 130),
                Font = new Font("Segoe UI", 8F, FontStyle.Italic),
                Name = "lblAdhanNote"
            };
            tab.Controls.Add(lblAdhanNote);

            // The test button row is placed 8 pixels below the bottom of the note label, so its
            // position follows the note's height.
            AddAdhanTestButton(tab, lblAdhanNote.Bottom + 8);
        }

        /// <summary>Adds the adhan test button and the adhan volume slider.</summary>
        private void AddAdhanTestButton(TabPage tab, int y)
        {
            // Use the user's theme color for the button
            Color themeColor = Color.FromArgb(
                Settings.Default.ThemeColorR,
                Settings.Default.ThemeColorG,
                Settings.Default.ThemeColorB);

            // The button starts in the current theme color; RefreshThemeSensitiveControls recolors
            // it later when the theme changes.
            btnTestAdhan = new Button
            {
                Text = "▶ " + "AdhanTestPlay".Localized(),
                Location = new Point(28, y),
                Size = new Size(190, 34),
                FlatStyle = FlatStyle.Flat,
                BackColor = themeColor,                                  // initial color
                ForeColor = ColorHelper.ReadableTextOn(themeColor),      // dynamic contrast text
                Font = new Font("Segoe UI Semibold", 9F),
                Cursor = Cursors.Hand,
                Name = "btnTestAdhan"
            };
            btnTestAdhan.FlatAppearance.BorderSize = 0;
            // One handler serves as both play and stop, depending on _adhanTestRunning.
            btnTestAdhan.Click += BtnTestAdhan_Click;
            tab.Controls.Add(btnTestAdhan);

            // Adhan playback volume (0-100)
            int volPct = Math.Max(0, Math.Min(100, Settings.Default.AdhanVolume));

            lblAdhanVolume = new Label
            {
                Text = "AdhanVolume".Localized(),
                Location = new Point(240, y + 9),
                AutoSize = true,
                ForeColor = Color.FromArgb(70, 75, 85),
                Font = new Font("Segoe UI", 9F),
                Name = "lblAdhanVolume"
            };
            tab.Controls.Add(lblAdhanVolume);

            // Value uses volPct, which was clamped to 0..100 above. A stored 150 becomes 100 and a
            // stored -5 becomes 0, so the value always fits between Minimum and Maximum.
            adhanVolumeSlider = new SoftOpacitySlider
            {
                Location = new Point(390, y - 3),
                Width = 280,
                Height = 40,
                Minimum = 0,
                Maximum = 100,
                Value = volPct,
                Name = "adhanVolumeSlider"
            };
            lblAdhanVolumeValue = new Label
            {
                Text = $"%{volPct}",
                Location = new Point(685, y + 9),
                AutoSize = true,
                ForeColor = themeColor,
                Font = new Font("Segoe UI Semibold", 9F),
                Name = "lblAdhanVolumeValue"
            };
            // The percentage label updates even while loading, but the setting and the live player
            // volume change only after loading. AdhanVolume is not saved here; it is saved when
            // the form closes.
            adhanVolumeSlider.ValueChanged += (s, e) =>
            {
                int pct = adhanVolumeSlider.Value;
                lblAdhanVolumeValue.Text = $"%{pct}";
                if (_loading) return;
                Settings.Default.AdhanVolume = pct;
                NamazVaktiApp.Helpers.AdhanPlayer.SetVolume(pct);
            };
            tab.Controls.Add(adhanVolumeSlider);
            tab.Controls.Add(lblAdhanVolumeValue);

            // Stop playback if the window is closed mid-test and persist the settings.
            this.FormClosed += (s, e) =>
            {
                // A FormClosed handler is added on every call to this method. Playback is stopped
                // only if a test is still running.
                if (_adhanTestRunning) NamazVaktiApp.Helpers.AdhanPlayer.Stop();
                // A failed Save is swallowed so that closing the form is not interrupted.
                try { Settings.Default.Save(); } catch { }
            };
        }

        /// <summary>
        /// The handler toggles playback. If a test is running, the click stops it and returns, and
        /// the finally block clears the flag. Otherwise it sets the flag, shows the stop text and
        /// awaits playback, and its own finally resets the flag and the text after playback ends.
        /// </summary>
        private async void BtnTestAdhan_Click(object sender, EventArgs e)
        {
            try
            {
                if (_adhanTestRunning)
                {
                    NamazVaktiApp.Helpers.AdhanPlayer.Stop();
                    return; // This click was to stop; the finally below resets the flag
                }

                _adhanTestRunning = true;
                RefreshAdhanTestButtonText();
                // Execution stays inside this try while playback runs, so the finally below runs
                // only after PlayAsync completes or throws.
                await NamazVaktiApp.Helpers.AdhanPlayer.PlayAsync();
            }
            catch { /* audio glitch must not break the UI */ }
            finally
            {
                _adhanTestRunning = false;
                // The form may have been closed during the await, so the button text is refreshed
                // only while the form still exists.
                if (!IsDisposed) RefreshAdhanTestButtonText();
            }
        }

        private void RefreshAdhanTestButtonText()
        {
            // This guard exists because the method is also called from UpdateExtraDisplayTexts,
            // which may run before the button has been created or after it has been disposed.
            if (btnTestAdhan == null || btnTestAdhan.IsDisposed) return;
            btnTestAdhan.Text = _adhanTestRunning
                ? "■ " + "AdhanTestStop".Localized()
                : "▶ " + "AdhanTestPlay".Localized();
        }

        // ==== UPDATE TEXTS ====
        private void UpdateExtraDisplayTexts()
        {
            // Both tray labels are looked up by name across all nested controls, and each is
            // updated only if it exists and is a Label.
            if (Controls.Find("lblCompactTable", true).FirstOrDefault() is Label lblCompact) lblCompact.Text = "TrayCompactTable".Localized();
            if (Controls.Find("lblShowTrayRemaining", true).FirstOrDefault() is Label lblRemaining) lblRemaining.Text = "TrayShowRemainingIcon".Localized();

            if (lblAdhanVolume != null) lblAdhanVolume.Text = "AdhanVolume".Localized();

            // Segmented adhan sound selector: update segment labels and prayer names
            if (adhanSelector != null)
            {
                // On a language change, the segment captions and the prayer row names are
                // re-localized in place.
                adhanSelector.SetSegmentLabels(
                    "MuteSystemOption".Localized(),
                    "PlayAdhanOption".Localized(),
                    "NoActionOption".Localized());
                // The same keys are passed again, so only the display names change.
                adhanSelector.SetRows(AdhanPrayers.Select(p => (p.Key, p.LocKey.Localized())));
            }

            RefreshAdhanTestButtonText();
        }

        // ==== SMART NOTIFICATION SETTINGS ====
        /// <summary>
        /// Adds the "useWindowsNotifications / askPrayed / eveningReminders" toggles
        /// to the tab, below the given control.
        /// </summary>
        private void AddSmartNotificationSettings(TabPage tab, Control placeBelow, int x, int width)
        {
            // AutoScroll lets the tab scroll when this group extends below the visible area.
            tab.AutoScroll = true;
            // Leave a little extra scroll space below the content
            tab.AutoScrollMargin = new Size(0, 20);

            // The group is placed 12 pixels below placeBelow. Its height of 166 fits toggle rows
            // at y=30, 60 and 90, plus the note at y=120 with a height of 36.
            var grp = new GroupBox
            {
                Text = "🔔 " + "SmartNotifTitle".Localized(),
                Location = new Point(x, placeBelow.Bottom + 12),
                Size = new Size(width, 166),
                Font = new Font("Segoe UI Semibold", 10F),
                ForeColor = Color.FromArgb(70, 75, 85),
                Name = "grpSmartNotifications"
            };
            tab.Controls.Add(grp);

            int y = 30;
            swUseWindowsNotifications = CreateDisplayToggle(grp, "swUseWindowsNotifications",
                "lblUseWindowsNotifications", "SmartNotifUseWindows".Localized(), y, Settings.Default.UseWindowsNotifications);
            // The enabled states are updated before the _loading check, so the dependent controls
            // follow the master toggle even while the form is being filled.
            swUseWindowsNotifications.CheckedChanged += (s, e) =>
            {
                UpdateAskPrayedEnabledState();
                if (_loading) return;
                Settings.Default.UseWindowsNotifications = swUseWindowsNotifications.Checked;
                Settings.Default.Save();
                onAnySettingChanged?.Invoke();
            };

            y += 30;
            // This toggle is only enabled while the Windows-notifications toggle is on; see
            // UpdateAskPrayedEnabledState.
            swAskPrayed = CreateDisplayToggle(grp, "swAskPrayed",
                "lblAskPrayed", "SmartNotifAskPrayed".Localized(), y, Settings.Default.AskPrayedEnabled);
            swAskPrayed.CheckedChanged += (s, e) =>
            {
                UpdateAskPrayedEnabledState();
                if (_loading) return;
                Settings.Default.AskPrayedEnabled = swAskPrayed.Checked;
                Settings.Default.Save();
                onAnySettingChanged?.Invoke();
            };

            // Delay select box on the same row, to the right of the toggle
            cmbAskPrayedDelay = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Segoe UI", 9F),
                Width = 60,
                Location = new Point(width - 190, y - 3),
                Name = "cmbAskPrayedDelay"
            };
            // The items are the minute values as strings, in the same order as
            // AskPrayedDelayOptions, because the handler below maps SelectedIndex straight back
            // into that array.
            foreach (int minute in AskPrayedDelayOptions)
                cmbAskPrayedDelay.Items.Add(minute.ToString());

            int storedDelay = Settings.Default.AskPrayedDelayMinutes;
            // If the stored value is not one of the options, the combo falls back to 30 minutes: a
            // stored 45 gives index 2, while a stored 20 gives -1 and falls back to index 1. The
            // fallback is not written back, because the handler is attached after this assignment.
            int delayIndex = Array.IndexOf(AskPrayedDelayOptions, storedDelay);
            cmbAskPrayedDelay.SelectedIndex = delayIndex >= 0
                ? delayIndex
                : Array.IndexOf(AskPrayedDelayOptions, 30); // default 30 min fallback

            cmbAskPrayedDelay.SelectedIndexChanged += (s, e) =>
            {
                // SelectedIndex can be -1 when the selection is cleared; this guard keeps the
                // array lookup below in range.
                if (_loading || cmbAskPrayedDelay.SelectedIndex < 0) return;
                Settings.Default.AskPrayedDelayMinutes = AskPrayedDelayOptions[cmbAskPrayedDelay.SelectedIndex];
                Settings.Default.Save();
                onAnySettingChanged?.Invoke();
            };
            grp.Controls.Add(cmbAskPrayedDelay);

            // Unit label to the right of the combo
            lblAskPrayedDelayUnit = new Label
            {
                Text = "MinutesAfterUnit".Localized(),
                Location = new Point(cmbAskPrayedDelay.Right + 8, y),
                AutoSize = true,
                ForeColor = Color.FromArgb(100, 100, 110),
                Font = new Font("Segoe UI", 9F),
                Name = "lblAskPrayedDelayUnit"
            };
            // The unit label's x position comes from the combo's right edge plus 8 pixels, so it
            // moves with the combo.
            grp.Controls.Add(lblAskPrayedDelayUnit);

            y += 30;
            swEveningReminders = CreateDisplayToggle(grp, "swEveningReminders",
                "lblEveningReminders", "SmartNotifEveningReminders".Localized(), y, Settings.Default.EveningRemindersEnabled);
            // The evening-reminders toggle does not depend on the master toggle and is never
            // disabled by it.
            swEveningReminders.CheckedChanged += (s, e) =>
            {
                if (_loading) return;
                Settings.Default.EveningRemindersEnabled = swEveningReminders.Checked;
                Settings.Default.Save();
                onAnySettingChanged?.Invoke();
            };

            y += 30;
            // The note uses the full group width minus 15 pixels of margin on each side.
            grp.Controls.Add(new Label
            {
                Text = "💡 " + "SmartNotifNote".Localized(),
                Location = new Point(15, y),
                Size = new Size(width - 30, 36),
                ForeColor = Color.FromArgb(120, 120, 130),
                Font = new Font("Segoe UI", 8F, FontStyle.Italic),
                Name = "lblSmartNotifNote"
            });

            // This call sets the initial enabled states once all three controls exist, because
            // nothing has fired the change handlers yet.
            UpdateAskPrayedEnabledState();
        }

        /// <summary>The ask-prayed toggle and its delay combo are enabled only while
        /// the Windows-notifications toggle is on (master/slave dependency).</summary>
        private void UpdateAskPrayedEnabledState()
        {
            // If the master switch has not been created yet, it is treated as on.
            bool masterEnabled = swUseWindowsNotifications?.Checked ?? true;

            if (swAskPrayed != null)
                swAskPrayed.Enabled = masterEnabled;

            // The combo needs both switches on. With the master off, both controls are disabled;
            // with the master on and ask-prayed off, only the combo is disabled.
            if (cmbAskPrayedDelay != null)
                cmbAskPrayedDelay.Enabled = masterEnabled && (swAskPrayed?.Checked ?? true);
        }

        /// <summary>Re-apply the translations to the toggle/note texts added at runtime
        /// (called on language change).</summary>
        private void UpdateSmartNotificationTexts()
        {
            // Only the third tab is searched. Each named label is found through nested controls,
            // and a name that is missing or belongs to a non-Label control is skipped.
            var tab = tabControl.TabPages[2];
            void Set(string name, string text) { if (tab.Controls.Find(name, true).FirstOrDefault() is Label l) l.Text = text; }
            if (tab.Controls.Find("grpSmartNotifications", true).FirstOrDefault() is GroupBox grp)
                grp.Text = "🔔 " + "SmartNotifTitle".Localized();
            Set("lblUseWindowsNotifications", "SmartNotifUseWindows".Localized());
            Set("lblAskPrayed", "SmartNotifAskPrayed".Localized());
            Set("lblAskPrayedDelayUnit", "MinutesAfterUnit".Localized());
            Set("lblEveningReminders", "SmartNotifEveningReminders".Localized());
            Set("lblSmartNotifNote", "💡 " + "SmartNotifNote".Localized());
        }

        #region Theme refresh

        private void RefreshThemeSensitiveControls()
        {
            // The theme color is rebuilt from the stored RGB components on every call.
            var theme = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);

            // Skip the whole refresh when the theme color has not actually
            // changed since the last applied refresh; re-walking the settings
            // subtree on every call causes needless repaints.
            if (theme == _lastAppliedThemeColor) return;
            // The new color is recorded before any control is touched, so a second call with the
            // same color returns early at the check above.
            _lastAppliedThemeColor = theme;

            Color textOnTheme = ColorHelper.ReadableTextOn(theme);

            if (btnTestAdhan != null)
            {
                btnTestAdhan.BackColor = theme;
                btnTestAdhan.ForeColor = textOnTheme;
            }
            if (btnTestSound != null)
            {
                btnTestSound.BackColor = theme;
                btnTestSound.ForeColor = textOnTheme;
                // The hover color is 20% lighter and the pressed color 20% darker than the theme,
                // which keeps both states visible on any theme color.
                btnTestSound.FlatAppearance.MouseOverBackColor = ControlPaint.Light(theme, 0.2f);
                btnTestSound.FlatAppearance.MouseDownBackColor = ControlPaint.Dark(theme, 0.2f);
            }

            // Each value label is recolored only if it has already been created.
            if (lblVolumeValue != null) lblVolumeValue.ForeColor = theme;
            if (lblAdhanVolumeValue != null) lblAdhanVolumeValue.ForeColor = theme;
            if (lblOpacityValue != null) lblOpacityValue.ForeColor = theme;

            // Three-phase to keep the iteration safe: first flip colors
            // WITHOUT removing anything mid-iteration (mutating the
            // children collection mid-walk would skip controls).
            var staleBadges = new List<Control>();
            ApplyThemeToDynamicControls(this);

            // Phase 2: detach + dispose the stale "Now" badges now that the
            // walk is done
            foreach (var badge in staleBadges)
            {
                // A badge with no parent is simply disposed.
                badge.Parent?.Controls.Remove(badge);
                badge.Dispose();
            }

            // Phase 3: single full repaint
            Invalidate(true);

            /// <summary>Recursively applies the theme color to the dynamic labels</summary>
            void ApplyThemeToDynamicControls(Control parent)
            {
                // The walk covers every nested control of the form and decides what to change by
                // each label's Name prefix.
                foreach (Control control in parent.Controls)
                {
                    if (control is Label lbl)
                    {
                        // The text after the prefix is used to find a sibling switch: "keyLabel_X"
                        // looks for "swShortcut_X" in the same parent only, without searching
                        // nested controls.
                        if (lbl.Name.StartsWith("keyLabel_"))
                        {
                            // Shortcut labels are left untouched while _isCapturingShortcut is
                            // set.
                            if (!_isCapturingShortcut)
                            {
                                string key = lbl.Name.Substring("keyLabel_".Length);
                                var swControl = lbl.Parent?.Controls.Find("swShortcut_" + key, false).FirstOrDefault() as NamazVaktiApp.UI.Controls.ToggleSwitch;
                                // If no matching switch is found, the shortcut is treated as
                                // enabled and gets the theme color.
                                bool enabled = swControl?.Checked ?? true;
                                lbl.ForeColor = enabled ? theme : DisabledShortcutColor;
                            }
                        }
                        else if (lbl.Name.StartsWith("iconLabel_"))
                        {
                            lbl.ForeColor = theme;
                        }
                        else if (lbl.Name == "badgeNow")
                        {
                            // Queue the "Now" prayer badge for removal in the next
                            // phase instead of removing it from the Controls
                            // collection mid-iteration.
                            staleBadges.Add(lbl);
                        }
                    }

                    // Every visited control is invalidated, whether or not its color changed.
                    control.Invalidate();

                    // The walk recurses only into controls that have children.
                    if (control.HasChildren)
                        ApplyThemeToDynamicControls(control);
                }
            }
        }

        #endregion
    }
}
