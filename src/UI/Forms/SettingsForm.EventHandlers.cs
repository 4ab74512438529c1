/*
 * Event handlers and small helpers for the settings form cover footer button layout, deferred
 * timer startup, theme colour choice, language switching, toggle switches, shortcut rows,
 * notification sound and reciter selection. Most handlers return early while _loading is set,
 * write a value into Settings.Default and then invoke onAnySettingChanged. Some call Save at once,
 * while others only set the value. Paint handlers build shapes with GetRoundedRectPath and read
 * the theme colour from Settings.Default when they paint, so calling Invalidate after a settings
 * change is enough to redraw with the new colour.
 */
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;
using NamazVaktiApp.UI.UIComponents;

namespace NamazVaktiApp.UI.Forms
{
    public partial class SettingsForm : NamazVakti.UI.Components.ModernForm
    {
        /// <summary>
        /// Puts the three footer buttons on one row at the given top margin and stacks them
        /// leftward from the right edge. For example, with a footer 500 wide, sideMargin 10,
        /// spacing 8 and buttons 90 wide, Cancel goes at 400, Apply at 302 and Save at 204.
        /// </summary>
        private void ApplyButtonLayout(int margin, int sideMargin, int spacing)
        {
            btnCancel.Top = margin;
            btnApply.Top = margin;
            btnSave.Top = margin;

            // Position buttons from right to left
            btnCancel.Left = footerPanel.Width - btnCancel.Width - sideMargin;
            // Each Left is computed from the button placed just before it, so Cancel must be
            // positioned before Apply, and Apply before Save.
            btnApply.Left = btnCancel.Left - btnApply.Width - spacing;
            btnSave.Left = btnApply.Left - btnSave.Width - spacing;
        }

        /// <summary>
        /// Runs the optional callback first and then repaints the theme-dependent controls. A null
        /// callback just skips to the refresh.
        /// </summary>
        private void NotifySettingChangedAndRefreshTheme(Action? onAnySettingChanged)
        {
            onAnySettingChanged?.Invoke();
            RefreshThemeSensitiveControls();
        }

        /// <summary>
        /// Hands the staged timer setup to the thread pool so this event handler returns at once
        /// without waiting for the delays.
        /// </summary>
        private void StartDeferredTimers(object? sender, EventArgs e)
        {
            Task.Run(InitializeTimersAfterDelayAsync);
        }

        /// <summary>
        /// Starts timers in two stages: weather and countdown after one second, then the active
        /// prayer timer three seconds later (four seconds in total). After Task.Run the code
        /// continues on a pool thread, so InvokeRequired is normally true and Invoke runs the
        /// initializers synchronously on the UI thread.
        /// </summary>
        private async Task InitializeTimersAfterDelayAsync()
        {
            await Task.Delay(1000);
            if (IsDisposed) return; // closed meanwhile: no timers for a disposed form

            if (InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    InitializeWeatherTimer();
                    InitializeCountdownTimer();
                }));
            }
            else
            {
                InitializeWeatherTimer();
                InitializeCountdownTimer();
            }

            await Task.Delay(3000);
            // Checks a second time because the form can be closed during the three-second wait.
            if (IsDisposed) return;

            if (InvokeRequired)
            {
                Invoke(new Action(InitializeActivePrayerTimer));
            }
            else
            {
                InitializeActivePrayerTimer();
            }
        }

        private static void SelectRadio(CustomRadioButton radio)
        {
            radio.Checked = true;
        }

        /// <summary>
        /// Stores only the R, G and B channels, so alpha is not kept, and saves them at once.
        /// Palette swatches compare their own colour with these settings when they paint, so
        /// invalidating them moves the selection ring to the new colour.
        /// </summary>
        private void ApplyThemeColor(GroupBox grpTheme, Color selectedColor)
        {
            Settings.Default.ThemeColorR = selectedColor.R;
            Settings.Default.ThemeColorG = selectedColor.G;
            Settings.Default.ThemeColorB = selectedColor.B;
            Settings.Default.Save();

            // Palet butonlarını yeniden çiz
            foreach (Control control in grpTheme.Controls)
            {
                // The foreach visits only direct children of the group. A null Name counts as no
                // match through the ?? false.
                if (control is Panel colorPanel && (colorPanel.Name?.StartsWith("colorBtn_") ?? false))
                {
                    colorPanel.Invalidate();
                }
            }

            // Find with true searches nested child controls too, so the label and colour box are
            // found even inside inner panels.
            if (grpTheme.Controls.Find("themeRGBLabel", true).FirstOrDefault() is Label rgbLabel)
            {
                rgbLabel.Text = $"RGB({selectedColor.R}, {selectedColor.G}, {selectedColor.B})";
            }

            if (grpTheme.Controls.Find("themeColorBox", true).FirstOrDefault() is Panel colorBox)
            {
                colorBox.BackColor = selectedColor;
                colorBox.Invalidate();
            }

            // Theme-sensitive controls are refreshed before the callback runs, so they already
            // show the new colour when it fires.
            RefreshThemeSensitiveControls();
            onAnySettingChanged?.Invoke();
        }

        private void PaintThemePreviewPanel(Panel previewPanel, PaintEventArgs e)
        {
            // Subtracting 1 keeps the rounded path inside the panel's last pixel row and column.
            var rect = new Rectangle(0, 0, previewPanel.Width - 1, previewPanel.Height - 1);
            using var path = GetRoundedRectPath(rect, 6);
            using var brush = new SolidBrush(Color.FromArgb(248, 249, 252));
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.FillPath(brush, path);
        }

        private void BtnRandomColorPicker_Paint(object? sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Uses a fixed 34 by 34 area whatever the control's size, and the die glyph is centred
            // within it.
            var rect = new Rectangle(0, 0, 34, 34);
            using var path = GetRoundedRectPath(rect, 8);
            using var brush = new SolidBrush(Color.FromArgb(245, 246, 248));
            e.Graphics.FillPath(brush, path);
            using var pen = new Pen(Color.FromArgb(220, 220, 225), 1f);
            e.Graphics.DrawPath(pen, path);
            using var font = new Font("Segoe UI Emoji", 14f);
            TextRenderer.DrawText(e.Graphics, "🎲", font, rect, Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        private void BtnRandomColorPicker_Click(GroupBox grpTheme)
        {
            var rnd = new Random();
            // Next's upper bound is exclusive, so each channel falls between 60 and 229 and the
            // random theme is never very dark or very bright.
            var color = Color.FromArgb(rnd.Next(60, 230), rnd.Next(60, 230), rnd.Next(60, 230));
            ApplyThemeColor(grpTheme, color);
        }

        private void ThemeColorSwatch_Paint(object? sender, PaintEventArgs e)
        {
            // Uses a fixed 19 by 19 swatch filled with whatever theme colour is stored at paint
            // time.
            using var path = GetRoundedRectPath(new Rectangle(0, 0, 19, 19), 4);
            using var brush = new SolidBrush(Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB));
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.FillPath(brush, path);
        }

        // Dil radyo butonu olayları
        private void RadioTurkish_CheckedChanged(CustomRadioButton radioTurkish)
        {
            // Returns while the form is loading, and also when the radio has just become
            // unchecked, so only the newly selected language runs the switch.
            if (_loading) return;
            if (!radioTurkish.Checked) return;
            
            // _loading bayrağını geçici olarak aktifleştirerek ikincil olayları engelle
            _loading = true;
            try
            {
                // UI dilini anında güncelle
                Settings.Default.Language = "tr";
                Settings.Default.Save();
                
                // Olayı durdur ve yeniden bağla (dil güncellenirken döngüye girmemesi için)
                LocalizationManager.LanguageChanged -= OnLanguageChanged;
                // With the handler detached, SetLanguage does not reach this form's
                // OnLanguageChanged. The texts are refreshed directly on the following lines
                // instead.
                LocalizationManager.SetLanguage("tr", false);
                
                // Tüm UI metinlerini yenile
                FormTitle = AppVersionHelper.GetFullAppTitle();
                UpdateAllTexts();
                RefreshLocationComboBoxes();
                
                // Dil olayını tekrar bağla
                LocalizationManager.LanguageChanged += OnLanguageChanged;
                
                // Kalıcılaştır
                onAnySettingChanged?.Invoke();
            }
            finally
            {
                // The finally block clears _loading even if an exception occurs, so later events
                // are not ignored for good.
                _loading = false;
            }
        }
        
        /// <summary>
        /// Mirrors the Turkish handler step for step with "en". A change to one handler needs the
        /// same change in the other.
        /// </summary>
        private void RadioEnglish_CheckedChanged(CustomRadioButton radioEnglish)
        {
            if (_loading) return;
            if (!radioEnglish.Checked) return;
            
            // _loading bayrağını geçici olarak aktifleştirerek ikincil olayları engelle
            _loading = true;
            try
            {
                // UI dilini anında güncelle
                Settings.Default.Language = "en";
                Settings.Default.Save();
                
                // Olayı durdur ve yeniden bağla (dil güncellenirken döngüye girmemesi için)
                LocalizationManager.LanguageChanged -= OnLanguageChanged;
                LocalizationManager.SetLanguage("en", false);
                
                // Tüm UI metinlerini yenile
                FormTitle = AppVersionHelper.GetFullAppTitle();
                UpdateAllTexts();
                RefreshLocationComboBoxes();
                
                // Dil olayını tekrar bağla
                LocalizationManager.LanguageChanged += OnLanguageChanged;
                
                // Kalıcılaştır
                onAnySettingChanged?.Invoke();
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Stores the Tag of the checked radio as the double-click action, falling back to
        /// "OpenDashboard" when the Tag is null. The event for the radio losing its check is
        /// skipped. This handler neither saves nor invokes the callback.
        /// </summary>
        private void RadioGroup_CheckedChanged(object? sender, EventArgs e)
        {
            if (_loading) return;
            if (sender is RadioButton rb && rb.Checked)
            {
                Settings.Default.DoubleClickAction = rb.Tag?.ToString() ?? "OpenDashboard";
            }
        }

        /// <summary>
        /// Applies the startup choice through StartupHelper rather than through Settings.Default,
        /// adding or removing the entry to match the switch.
        /// </summary>
        private void ChkStartup_CheckedChanged(ToggleSwitch swStartup)
        {
            if (_loading) return;
            
            if (swStartup.Checked)
            {
                StartupHelper.AddStartup();
            }
            else
            {
                StartupHelper.RemoveStartup();
            }
            onAnySettingChanged?.Invoke();
        }

        private void ChkAlwaysOnTop_CheckedChanged(object? sender, EventArgs e)
        {
            // Unlike the double-click handler, this one saves right away before notifying.
            if (_loading) return;
            
            // Hemen kaydet
            Settings.Default.AlwaysOnTop = swAlwaysOnTop.Checked;
            Settings.Default.Save();
            onAnySettingChanged?.Invoke();
        }

        /// <summary>
        /// Wires up one palette swatch. Its Paint handler fills the swatch with its own colour and
        /// draws a dark ring only when the stored theme matches its R, G and B values.
        /// </summary>
        private void AttachColorPaletteButtonHandlers(Panel colorBtn, Color color, int buttonSize, GroupBox grpTheme)
        {
            colorBtn.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                var rect = new Rectangle(0, 0, buttonSize - 1, buttonSize - 1);
                
                // Palet Yuvarlak Kare
                using var path = GetRoundedRectPath(rect, 8);
                using var brush = new SolidBrush(color);
                e.Graphics.FillPath(brush, path);
                
                // Eğer bu seçili temaysa, çerçeve kalınlaştır
                var currentTheme = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
                // Alpha is left out of this comparison, matching ApplyThemeColor, which stores
                // only the three channels.
                if (currentTheme.R == color.R && currentTheme.G == color.G && currentTheme.B == color.B)
                {
                    using var pen = new Pen(Color.FromArgb(40, 42, 48), ColorHelper.SELECTED_SWATCH_RING_WIDTH);
                    e.Graphics.DrawPath(pen, path);
                }
            };
            
            colorBtn.MouseEnter += (s, e) =>
            {
                // Grows the swatch by 4 and moves it up and left by 2, so it grows evenly around
                // its centre. A 30-pixel swatch at (10,10) becomes 34 pixels at (8,8), and
                // MouseLeave reverses both steps exactly.
                colorBtn.Size = new Size(buttonSize + 4, buttonSize + 4);
                colorBtn.Location = new Point(colorBtn.Location.X - 2, colorBtn.Location.Y - 2);
            };
            
            colorBtn.MouseLeave += (s, e) =>
            {
                colorBtn.Size = new Size(buttonSize, buttonSize);
                colorBtn.Location = new Point(colorBtn.Location.X + 2, colorBtn.Location.Y + 2);
            };
            
            colorBtn.Click += (s, e) =>
            {
                // Reads the colour from Tag rather than from the captured colour. If Tag is not a
                // Color, the click does nothing.
                if (colorBtn.Tag is Color theColor)
                {
                    ApplyThemeColor(grpTheme, theColor);
                }
            };
        }

        private static void FocusScrollPanel(Panel scrollPanel)
        {
            scrollPanel.Focus();
        }

        private void ResetShortcutsToDefaults(TabPage tab)
        {
            // Only a Yes answer resets the shortcuts and rebuilds the tab, so the rows show the
            // default values.
            if (NamazVakti.UI.Components.ModernMessageBox.Show(NamazVaktiApp.Localization.LocalizationExtensions.Localized("ResetShortcutsConfirm"), NamazVaktiApp.Localization.LocalizationExtensions.Localized("Warning"), NamazVakti.UI.Components.ModernMessageBoxButtons.YesNo, NamazVakti.UI.Components.ModernMessageBoxIcon.Question) == NamazVakti.UI.Components.ModernMessageBoxResult.Yes)
            {
                ShortcutManager.ResetToDefaults();
                RebuildShortcutsTab(tab);
            }
        }

        private void AttachShortcutRowHandlers(ShortcutConfig shortcut, Label lblKey, Label lblDesc, ToggleSwitch swEnabled, Panel gridPanel, List<ShortcutConfig> shortcuts, Color themeColor)
        {
            lblKey.Click += (s, e) => StartShortcutCapture(shortcut.ActionKey, lblKey, gridPanel, shortcuts, themeColor);

            swEnabled.CheckedChanged += (s, e) =>
            {
                // Updates the entry in the shared list that matches by ActionKey and then saves
                // the whole list. First throws InvalidOperationException if no entry has that key.
                shortcuts.First(sc => sc.ActionKey == shortcut.ActionKey).Enabled = swEnabled.Checked;
                ShortcutManager.Save(shortcuts);
                // Disabled rows use DisabledShortcutColor for both labels. Enabled rows use the
                // theme colour for the key and a dark grey for the description.
                lblKey.ForeColor = swEnabled.Checked ? themeColor : DisabledShortcutColor;
                lblDesc.ForeColor = swEnabled.Checked ? System.Drawing.Color.FromArgb(70, 75, 85) : DisabledShortcutColor;
            };
        }

        /// <summary>
        /// Only turns on anti-aliasing and draws nothing itself.
        /// </summary>
        private static void MuteDetailsPanel_Paint(object? sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        }

        private void PaintSoundDetailsPanel(Panel soundDetailsPanel, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            var rect = new Rectangle(0, 0, soundDetailsPanel.Width - 1, soundDetailsPanel.Height - 1);
            using var path = GetRoundedRectPath(rect, 6);
            // These two colours match the ones SwNotificationSound_CheckedChanged sets, so the
            // enabled and disabled looks stay the same.
            using var brush = new SolidBrush(swNotificationSound.Checked ? Color.FromArgb(248, 249, 251) : Color.FromArgb(240, 240, 242));
            e.Graphics.FillPath(brush, path);
        }

        private void ApplyTestSoundButtonRegion()
        {
            // Skips sizes of 1 or less, where subtracting 1 would leave an empty or negative
            // rectangle for the path.
            if (btnTestSound.Width <= 1 || btnTestSound.Height <= 1) return;

            using var path = GetRoundedRectPath(new Rectangle(0, 0, btnTestSound.Width - 1, btnTestSound.Height - 1), 8);
            // The Region clips the button to the rounded shape. It is rebuilt on every size
            // change, so it keeps up with the current bounds.
            btnTestSound.Region = new Region(path);
        }

        private void BtnTestSound_SizeChanged(object? sender, EventArgs e)
        {
            ApplyTestSoundButtonRegion();
        }

        private void RoundedButtonBorder_Paint(object? sender, PaintEventArgs e)
        {
            // Draws a faint white outline (alpha 40) on any Button using this handler. Other
            // senders are ignored.
            if (sender is not Button button) return;

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            var rect = new Rectangle(0, 0, button.Width - 1, button.Height - 1);
            using var path = GetRoundedRectPath(rect, 8);
            using var pen = new Pen(Color.FromArgb(40, Color.White), 1f);
            e.Graphics.DrawPath(pen, path);
        }

        private void BtnTestSound_Click(object? sender, EventArgs e)
        {
            try
            {
                // Stores and saves the slider value before playing the test sound. Any exception
                // shows a warning box with the localized message followed by the exception text.
                Settings.Default.NotificationVolume = volumeSlider.Value;
                Settings.Default.Save();
                NamazVaktiApp.Core.AudioManager.PlayTestSound();
            }
            catch (Exception ex)
            {
                // Replace turns literal backslash-n sequences in the combined text into real line
                // breaks.
                NamazVakti.UI.Components.ModernMessageBox.Show((NamazVaktiApp.Localization.LocalizationExtensions.Localized("SoundPlaybackError") + "\n\n" + ex.Message).Replace("\\n", Environment.NewLine), NamazVaktiApp.Localization.LocalizationExtensions.Localized("Error"), NamazVakti.UI.Components.ModernMessageBoxButtons.OK, NamazVakti.UI.Components.ModernMessageBoxIcon.Warning);
            }
        }

        private void SwNotificationSound_CheckedChanged(Panel soundDetailsPanel)
        {
            if (_loading) return;

            volumeSlider.Enabled = swNotificationSound.Checked;
            btnTestSound.Enabled = swNotificationSound.Checked;
            // Sets the background and calls Invalidate so the rounded paint handler redraws with
            // the matching colour. The setting itself is only set here, not saved.
            soundDetailsPanel.BackColor = swNotificationSound.Checked ? Color.FromArgb(248, 249, 251) : Color.FromArgb(240, 240, 242);
            soundDetailsPanel.Invalidate();
            Settings.Default.EnableNotificationSound = swNotificationSound.Checked;
            onAnySettingChanged?.Invoke();
        }

        private void VolumeSlider_ValueChanged(object? sender, EventArgs e)
        {
            // The label updates even while loading, so it shows the initial value. The text puts
            // the percent sign first, for example "%50".
            lblVolumeValue.Text = $"%{volumeSlider.Value}";
            lblVolumeValue.ForeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
            // The setting and the callback are written only outside of loading.
            if (!_loading)
            {
                Settings.Default.NotificationVolume = volumeSlider.Value;
                onAnySettingChanged?.Invoke();
            }
        }

        private void ReciterPanel_Paint(object? sender, PaintEventArgs e)
        {
            if (sender is not Panel panel) return;

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            var rect = new Rectangle(0, 0, panel.Width - 1, panel.Height - 1);
            using var path = GetRoundedRectPath(rect, 8);
            // A panel counts as selected when its Tag string equals SelectedReciter. It is then
            // filled light blue and ringed with a 2-pixel pen in the theme colour.
            bool isSelected = panel.Tag?.ToString() == Settings.Default.SelectedReciter;
            using var brush = new SolidBrush(isSelected ? Color.FromArgb(230, 245, 255) : Color.White);
            e.Graphics.FillPath(brush, path);

            if (isSelected)
            {
                using var selectedPen = new Pen(Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB), 2f);
                e.Graphics.DrawPath(selectedPen, path);
                // Returning here keeps the grey border from being drawn over the selection ring.
                return;
            }

            using var pen = new Pen(Color.FromArgb(220, 222, 228), 1f);
            e.Graphics.DrawPath(pen, path);
        }

        private void ReciterButton_Click(Panel reciterPanel, GroupBox grpReciter)
        {
            if (_loading) return;

            // Resets every tagged panel in the group to white before highlighting the clicked one.
            foreach (Control control in grpReciter.Controls)
            {
                if (control is Panel panel && panel.Tag != null)
                {
                    panel.BackColor = Color.White;
                    panel.Invalidate();
                }
            }

            reciterPanel.BackColor = Color.FromArgb(230, 245, 255);
            reciterPanel.Invalidate();
            // A null Tag stores null as the selected reciter.
            Settings.Default.SelectedReciter = reciterPanel.Tag?.ToString();
            Settings.Default.Save();
            onAnySettingChanged?.Invoke();
        }

        private static void ReciterButton_MouseEnter(Panel reciterPanel)
        {
            // The hover tint applies only to unselected panels, so the selected panel keeps its
            // highlight. MouseLeave returns the same panels to white.
            if (reciterPanel.Tag?.ToString() != Settings.Default.SelectedReciter)
            {
                reciterPanel.BackColor = Color.FromArgb(245, 248, 252);
                reciterPanel.Invalidate();
            }
        }

        private static void ReciterButton_MouseLeave(Panel reciterPanel)
        {
            if (reciterPanel.Tag?.ToString() != Settings.Default.SelectedReciter)
            {
                reciterPanel.BackColor = Color.White;
                reciterPanel.Invalidate();
            }
        }
    }
}
