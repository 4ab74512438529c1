/*
 * Builds the controls of two settings tabs, one for prayer warnings and on-screen message timing
 * and one for auto-mute, notification sound and reciter choice, and adds them to the given
 * TabPage. Each control starts from a value in Settings.Default, and handlers keep dependent
 * controls enabled or disabled and labels in step as the user edits. The warning checkboxes share
 * the form's _loading flag and onAnySettingChanged callback: they run ValidateWarningOrder and
 * raise the callback only when _loading is false. Positions come from running y cursors that
 * restart at the top of each group box, so moving one row means moving every row below it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NamazVakti.UI.Components;
using NamazVaktiApp.UI.UIComponents;  // CustomCheckBox için
using NamazVaktiApp.UI.Controls;
using NamazVaktiApp.Core; 
using NamazVaktiApp.Core.Models; 
using NamazVaktiApp.Localization;

namespace NamazVaktiApp.UI.Forms
{
    public partial class SettingsForm : ModernForm
    {
        /// <summary>
        /// Places two equal group boxes side by side (warnings on the left, countdown on the right)
        /// and one full-width group for banner duration below them. It then hands the tab to
        /// AddSmartNotificationSettings for more controls.
        /// </summary>
        private void CreateNotificationsTab(TabPage tab)
        {
            int leftX  = 28;
            // rightX works out to 28 + 360 = 388, and the left box ends at 28 + 345 = 373, which
            // leaves a 15 px gap between the two 345 px boxes.
            int rightX = leftX + 360;
            int boxW   = 345;
            
            // The height of 184 is fixed and is not computed from the rows. The rows below end at
            // y 141 + 36 = 177, so adding a row means raising this height and the matching height
            // of grpCountdown.
            var grpPrayerWarnings = new GroupBox {
                Text     = "PrayerWarningsTitle".Localized(),
                Location = new Point(leftX, 16),
                Size     = new Size(boxW, 184),
                Font     = new Font("Segoe UI Semibold", 10),
                ForeColor = Color.FromArgb(70, 75, 85),
                Name     = "grpPrayerWarnings"
            };
            tab.Controls.Add(grpPrayerWarnings);
            
            // innerPad is the left offset of every row inside a group box, and y is the vertical
            // cursor measured from the group box's own client origin.
            const int innerPad = 20;
            int y = 25;

            var lblPrayerWarningsSubtitle = new Label {
                Text = "PrayerWarningsSubtitle".Localized(),
                Location = new Point(innerPad, y),
                Font = new Font("Segoe UI", 8),
                ForeColor = Color.FromArgb(100, 105, 115),
                AutoSize = true,
                Name = "lblPrayerWarningsSubtitle"
            };
            grpPrayerWarnings.Controls.Add(lblPrayerWarningsSubtitle);
            y += 24; // Alt başlık+Warning 1 arasında geniş boşluk

            // Warning 1
            chkWarning1 = new NamazVaktiApp.UI.UIComponents.CustomCheckBox {
                Location = new Point(innerPad, y), Width = 18, Height = 18,
                Checked = Settings.Default.Warning1Enabled,
                FlatStyle = FlatStyle.Flat
            };
            grpPrayerWarnings.Controls.Add(chkWarning1);
            
            var lblWarning1 = new Label {
                Name = "lblWarning1",
                Text = "FirstWarning".Localized(),
                Location = new Point(innerPad + 22, y + 2), AutoSize = true,
                ForeColor = Color.FromArgb(70, 75, 85),
                Font = new Font("Segoe UI", 9)
            };
            grpPrayerWarnings.Controls.Add(lblWarning1);
            
            // The object initializer assigns Minimum and Maximum before Value. A NumericUpDown
            // throws ArgumentOutOfRangeException when Value lies outside its range, so the stored
            // Warning1Minutes has to be between 1 and 60 for the tab to build.
            numWarning1 = new NumericUpDown {
                Location = new Point(innerPad + 108, y - 2), Width = 60,
                Minimum = 1, Maximum = 60,
                Value = Settings.Default.Warning1Minutes,
                Enabled = Settings.Default.Warning1Enabled,
            };
            grpPrayerWarnings.Controls.Add(numWarning1);
            // The handler is attached after the initializer set Value, so loading the stored value
            // does not run ValidateWarningOrder. Only later edits do, and this handler does not
            // raise onAnySettingChanged itself.
            numWarning1.ValueChanged += ValidateWarningOrder;
            
            var lblWarning1Unit = new Label {
                Name = "lblWarning1Unit",
                Text = "MinutesBeforeUnit".Localized(),
                Location = new Point(innerPad + 178, y + 2), AutoSize = true,
                ForeColor = Color.FromArgb(100, 100, 110)
            };
            grpPrayerWarnings.Controls.Add(lblWarning1Unit);
            
            // The minutes box follows the checkbox whether or not the form is loading. The order
            // check and the change callback are skipped while _loading is true, so values applied
            // during loading do not count as user edits. The handler is attached after Checked was
            // set in the initializer, so it does not fire for the initial value.
            chkWarning1.CheckedChanged += (s, e) => { 
                var chk = (NamazVaktiApp.UI.UIComponents.CustomCheckBox)s;
                numWarning1.Enabled = chk.Checked; 
                
                if (!_loading)
                {
                    // ValidateWarningOrder is called with a null sender, so this call does not
                    // point at any particular minutes box. It runs when a warning is switched on
                    // or off, because that changes which of the three minute values take part in
                    // the check.
                    ValidateWarningOrder(null, EventArgs.Empty);
                    onAnySettingChanged?.Invoke();
                }
            };

            // Rows are 30 px apart, so the three warning rows start at y 49, 79 and 109.
            y += 30; // Warning 1 ile Warning 2 arası 30px
            
            // Warning 2
            chkWarning2 = new NamazVaktiApp.UI.UIComponents.CustomCheckBox {
                Location = new Point(innerPad, y), Width = 18, Height = 18,
                Checked = Settings.Default.Warning2Enabled,
                FlatStyle = FlatStyle.Flat
            };
            grpPrayerWarnings.Controls.Add(chkWarning2);
            
            var lblWarning2 = new Label {
                Name = "lblWarning2",
                Text = "SecondWarning".Localized(),
                Location = new Point(innerPad + 22, y + 2), AutoSize = true,
                ForeColor = Color.FromArgb(70, 75, 85),
                Font = new Font("Segoe UI", 9)
            };
            grpPrayerWarnings.Controls.Add(lblWarning2);
            
            // The same 1 to 60 range applies here, so the stored Warning2Minutes must lie in that
            // range.
            numWarning2 = new NumericUpDown {
                Location = new Point(innerPad + 108, y - 2), Width = 60,
                Minimum = 1, Maximum = 60,
                Value = Settings.Default.Warning2Minutes,
                Enabled = Settings.Default.Warning2Enabled,
            };
            grpPrayerWarnings.Controls.Add(numWarning2);
            numWarning2.ValueChanged += ValidateWarningOrder;
            
            var lblWarning2Unit = new Label {
                Name = "lblWarning2Unit",
                Text = "MinutesBeforeUnit".Localized(),
                Location = new Point(innerPad + 178, y + 2), AutoSize = true,
                ForeColor = Color.FromArgb(100, 100, 110)
            };
            grpPrayerWarnings.Controls.Add(lblWarning2Unit);
            
            chkWarning2.CheckedChanged += (s, e) => { 
                var chk = (NamazVaktiApp.UI.UIComponents.CustomCheckBox)s;
                numWarning2.Enabled = chk.Checked; 
                
                if (!_loading)
                {
                    ValidateWarningOrder(null, EventArgs.Empty);
                    onAnySettingChanged?.Invoke();
                }
            };

            y += 30; // Warning 2 ile Warning 3 arası 30px

            // Warning 3
            chkWarning3 = new NamazVaktiApp.UI.UIComponents.CustomCheckBox {
                Location = new Point(innerPad, y), Width = 18, Height = 18,
                Checked = Settings.Default.Warning3Enabled,
                FlatStyle = FlatStyle.Flat
            };
            grpPrayerWarnings.Controls.Add(chkWarning3);
            
            var lblWarning3 = new Label {
                Name = "lblWarning3",
                Text = "ThirdWarning".Localized(),
                Location = new Point(innerPad + 22, y + 2), AutoSize = true,
                ForeColor = Color.FromArgb(70, 75, 85),
                Font = new Font("Segoe UI", 9)
            };
            grpPrayerWarnings.Controls.Add(lblWarning3);
            
            // The stored Warning3Minutes must also lie in 1 to 60, because Value is assigned after
            // the range is set.
            numWarning3 = new NumericUpDown {
                Location = new Point(innerPad + 108, y - 2), Width = 60,
                Minimum = 1, Maximum = 60,
                Value = Settings.Default.Warning3Minutes,
                Enabled = Settings.Default.Warning3Enabled,
            };
            grpPrayerWarnings.Controls.Add(numWarning3);
            numWarning3.ValueChanged += ValidateWarningOrder;
            
            var lblWarning3Unit = new Label {
                Name = "lblWarning3Unit",
                Text = "MinutesBeforeUnit".Localized(),
                Location = new Point(innerPad + 178, y + 2), AutoSize = true,
                ForeColor = Color.FromArgb(100, 100, 110)
            };
            grpPrayerWarnings.Controls.Add(lblWarning3Unit);
            
            chkWarning3.CheckedChanged += (s, e) => { 
                var chk = (NamazVaktiApp.UI.UIComponents.CustomCheckBox)s;
                numWarning3.Enabled = chk.Checked; 

                if (!_loading)
                {
                    ValidateWarningOrder(null, EventArgs.Empty);
                    onAnySettingChanged?.Invoke();
                }
            };

            // The note starts at y 141 and is 310 by 36 px, so its text wraps inside the group box
            // instead of widening it.
            y += 32;
            var lblNotiNote = new Label {
                Name = "lblNotiNote",
                Text = "WarningMinutesLabel".Localized(),
                Location = new Point(innerPad, y),
                Size = new Size(310, 36),
                ForeColor = Color.FromArgb(120, 120, 130),
                Font = new Font("Segoe UI", 8, FontStyle.Italic)
            };
            grpPrayerWarnings.Controls.Add(lblNotiNote);

            // The countdown group has the same top edge and size as the warnings group and is
            // shifted to rightX.
            var grpCountdown = new GroupBox {
                Text     = "CountdownStartTitle".Localized(),
                Location = new Point(rightX, 16),
                Size     = new Size(boxW, 184),
                Font     = new Font("Segoe UI Semibold", 10),
                ForeColor = Color.FromArgb(70, 75, 85),
                Name     = "grpCountdown"
            };
            tab.Controls.Add(grpCountdown);
            
            // y is restarted because positions inside this group are measured from grpCountdown's
            // own top edge.
            y = 25;
            // A fixed 300 by 40 size is used instead of AutoSize so the subtitle wraps onto two
            // lines. The y += 44 that follows clears both lines.
            var lblCountdownStartSubtitle = new Label {
                Text = "CountdownStartSubtitle".Localized(),
                Location = new Point(innerPad, y),
                Font = new Font("Segoe UI", 8),
                ForeColor = Color.FromArgb(100, 105, 115),
                Size = new Size(300, 40),
                Name = "lblCountdownStartSubtitle"
            };
            grpCountdown.Controls.Add(lblCountdownStartSubtitle);
            y += 44;

            // The range here starts at 0, unlike the warning boxes, so a stored
            // CountdownMinutesBefore of 0 is accepted. The stored value must lie in 0 to 10 or the
            // Value assignment throws. No handler is attached in this code.
            numCountdownMinutes = new NumericUpDown {
                Location = new Point(innerPad, y), Width = 60,
                Minimum = 0, Maximum = 10,
                Value = Settings.Default.CountdownMinutesBefore
            };
            grpCountdown.Controls.Add(numCountdownMinutes);
            
            var lblCountdownUnit = new Label {
                Name = "lblCountdownUnit",
                Text = "MinutesBeforeUnit".Localized(),
                Location = new Point(innerPad + 70, y + 3), AutoSize = true,
                ForeColor = Color.FromArgb(100, 100, 110)
            };
            grpCountdown.Controls.Add(lblCountdownUnit);
            
            y += 32;
            var lblCountdownNote = new Label {
                Name = "lblCountdownNote",
                Text = "CountdownDisabledNote".Localized(),
                Location = new Point(innerPad, y),
                Size = new Size(300, 40),
                ForeColor = Color.FromArgb(120, 120, 130),
                Font = new Font("Segoe UI", 8, FontStyle.Italic)
            };
            grpCountdown.Controls.Add(lblCountdownNote);

            /* ---------- Uygulama Mesaj Süreleri ---------- */
            var grpBannerDuration = new GroupBox {
                Text     = "BannerDuration".Localized(),
                Location = new Point(leftX, grpPrayerWarnings.Bottom + 12),
                Size     = new Size((rightX + boxW) - leftX, 80),
                Font     = new Font("Segoe UI Semibold", 10),
                ForeColor = Color.FromArgb(70, 75, 85),
                Name     = "grpBannerDuration"
            };
            tab.Controls.Add(grpBannerDuration);
            
            y = 28;
            // SoftOpacitySlider ile banner süresi (5-30 saniye arası)
            bannerSlider = new NamazVaktiApp.UI.Controls.SoftOpacitySlider {
                Location = new Point(innerPad, y),
                Width = 520,
                Height = 40,
                Minimum = 5,
                Maximum = 30,
                ValueFormat = v => $"{v} sn",
                Value = Settings.Default.BannerDuration
            };
            grpBannerDuration.Controls.Add(bannerSlider);
            
            // Değer göstergesi
            lblBannerValue = new Label {
                Text = $"{bannerSlider.Value} saniye",
                Location = new Point(innerPad + 530, y + 8),
                AutoSize = true,
                ForeColor = Color.FromArgb(100, 100, 110)
            };
            grpBannerDuration.Controls.Add(lblBannerValue);
            
            // Slider değiştiğinde etiketi güncelle
            bannerSlider.ValueChanged += (s, e) => {
                lblBannerValue.Text = $"{bannerSlider.Value} saniye";
            };

            // Helper method to apply theme-colored checkmarks
            void ApplyThemeToCheckBox(CheckBox chk)
            {
                chk.Paint += (s, e) => {
                    if (!chk.Checked) return;
                    
                    // Get theme color from settings
                    Color themeColor = Color.FromArgb(
                        Settings.Default.ThemeColorR,
                        Settings.Default.ThemeColorG,
                        Settings.Default.ThemeColorB
                    );
                    
                    // Draw checkbox with theme color
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    
                    // The 13 by 13 box at (0, 4) is first filled with the control's BackColor, so
                    // the custom box hides whatever was painted in that square. The border (1.5
                    // px) and the tick (2 px) are then drawn in the theme colour.
                    var rect = new Rectangle(0, 4, 13, 13);
                    using (var bgBrush = new SolidBrush(chk.BackColor))
                    {
                        e.Graphics.FillRectangle(bgBrush, rect);
                        
                        using (var borderPen = new Pen(themeColor, 1.5f))
                        {
                            e.Graphics.DrawRectangle(borderPen, rect);
                            
                            // Draw checkmark
                            using (var checkPen = new Pen(themeColor, 2f))
                            {
                                // The tick is two segments meeting at (6, 13): a short stroke down
                                // from (3, 10) and a longer one up to (11, 6), all in the
                                // checkbox's own pixel coordinates.
                                e.Graphics.DrawLine(checkPen, 3, 10, 6, 13);
                                e.Graphics.DrawLine(checkPen, 6, 13, 11, 6);
                            }
                        }
                    }
                };
            }
            
            // These calls compile because CustomCheckBox can be passed where a CheckBox is
            // expected. Only the three warning checkboxes get the themed drawing.
            ApplyThemeToCheckBox(chkWarning1);
            ApplyThemeToCheckBox(chkWarning2);
            ApplyThemeToCheckBox(chkWarning3);
            
            // Akıllı bildirim ayarlarını ekle
            AddSmartNotificationSettings(tab, grpBannerDuration, leftX, grpBannerDuration.Width);
        }
        
        /// <summary>
        /// Lays out a 400 px auto-mute column and a 340 px sound column side by side, with a
        /// full-width reciter group below them. Control values come from Settings.Default and are
        /// not written back here.
        /// </summary>
        private void CreateAudioControlTab(TabPage tab)
        {
            // Spacing constants (Soft UI standard)
            const int pad = 28;
            const int colSpacing = 20;
            
            // Calculate tab width to perfectly center the content
            // Tab control is roughly ~778px wide in scaled view, so we anchor content near x=28
            int leftX = pad;
            int leftW = 400;
            int rightX = leftX + leftW + colSpacing; // 28 + 400 + 20 = 448
            // The right column ends at 448 + 340 = 788, so the full-width reciter group further
            // down is 788 − 28 = 760 px wide.
            int rightW = 340;
            
            /* ---------- Otomatik Sessize Alma Ayarları ---------- */
            var grpAutoMute = new GroupBox {
                Text = "🔇 " + "AutoMuteGroup".Localized(),
                Location = new Point(leftX, pad),
                Size = new Size(leftW, 280),
                Font = new Font("Segoe UI Semibold", 10),
                ForeColor = Color.FromArgb(70, 75, 85),
                Name = "grpAutoMute"
            };
            tab.Controls.Add(grpAutoMute);
            
            int y = 25;
            // The description is leftW − 30 = 370 px wide and 40 px tall, so it wraps onto two
            // lines inside the 15 px side margins.
            var lblAutoMuteDesc = new Label {
                Text = "AutoMuteDescription".Localized(),
                Location = new Point(15, y),
                Size = new Size(leftW - 30, 40),
                Font = new Font("Segoe UI", 8),
                ForeColor = Color.FromArgb(100, 105, 115)
            };
            grpAutoMute.Controls.Add(lblAutoMuteDesc);
            
            y += 45;
            
            // The 370 by 135 panel has no border. Its Paint handler draws a rounded rectangle with
            // a radius of 8 in the panel's BackColor, with a light grey outline.
            var muteDetailsPanel = new Panel {
                Location = new Point(15, y),
                Width = leftW - 30,
                Height = 135,
                BackColor = Color.FromArgb(248, 249, 251),
                BorderStyle = BorderStyle.None
            };
            // Custom soft rounded rect drawing
            muteDetailsPanel.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The rectangle is one pixel smaller than the panel because an outline drawn on
                // the last row or column of pixels would be clipped. The using declarations
                // dispose of the path, pen and brush when the handler returns.
                using var path = GetRoundedRectPath(new Rectangle(0, 0, muteDetailsPanel.Width - 1, muteDetailsPanel.Height - 1), 8);
                using var pen = new Pen(Color.FromArgb(230, 232, 235), 1);
                using var fill = new SolidBrush(muteDetailsPanel.BackColor);
                e.Graphics.FillPath(fill, path);
                e.Graphics.DrawPath(pen, path);
            };
            grpAutoMute.Controls.Add(muteDetailsPanel);
            
            // subX and subY are measured inside muteDetailsPanel, not inside the group box. Labels
            // use subY + 3 so that their text lines up with the taller numeric box.
            int subY = 15;
            int subX = 15;
            var lblMuteBefore = new Label {
                Text = "MuteBefore".Localized(),
                Location = new Point(subX, subY + 3),
                AutoSize = true,
                ForeColor = Color.FromArgb(70, 75, 85),
                Font = new Font("Segoe UI", 9)
            };
            muteDetailsPanel.Controls.Add(lblMuteBefore);
            
            // Value is assigned after the 1 to 10 range, so the stored MuteBeforeMinutes must lie
            // in that range. This box is enabled when built and nothing here switches it off.
            numMuteBefore = new NumericUpDown {
                Location = new Point(subX + 150, subY),
                Width = 60,
                Minimum = 1,
                Maximum = 10,
                Value = Settings.Default.MuteBeforeMinutes,
                Enabled = true
            };
            muteDetailsPanel.Controls.Add(numMuteBefore);
            
            var lblMuteBeforeUnit = new Label {
                Text = "MinutesUnit".Localized(),
                Location = new Point(subX + 215, subY + 3),
                AutoSize = true,
                ForeColor = Color.FromArgb(100, 100, 110),
                Font = new Font("Segoe UI", 8)
            };
            muteDetailsPanel.Controls.Add(lblMuteBeforeUnit);

            // Rows are 40 px apart, so the second row is at subY 55 and the note at 95.
            subY += 40;
            var lblMuteAfter = new Label {
                Text = "MuteAfter".Localized(),
                Location = new Point(subX, subY + 3),
                AutoSize = true,
                ForeColor = Color.FromArgb(70, 75, 85),
                Font = new Font("Segoe UI", 9)
            };
            muteDetailsPanel.Controls.Add(lblMuteAfter);
            
            // The same 1 to 10 range applies, so the stored MuteAfterMinutes must also fall inside
            // it.
            numMuteAfter = new NumericUpDown {
                Location = new Point(subX + 150, subY),
                Width = 60,
                Minimum = 1,
                Maximum = 10,
                Increment = 1, // Step by 1 minute
                Value = Settings.Default.MuteAfterMinutes,
                Enabled = true
            };
            muteDetailsPanel.Controls.Add(numMuteAfter);

            var lblMuteAfterUnit = new Label {
                Text = "MinutesUnit".Localized(),
                Location = new Point(subX + 215, subY + 3),
                AutoSize = true,
                ForeColor = Color.FromArgb(100, 100, 110),
                Font = new Font("Segoe UI", 8)
            };
            muteDetailsPanel.Controls.Add(lblMuteAfterUnit);
            
            subY += 40;
            // The note at subY 95 is 32 px tall and ends at 127, inside the 135 px panel. A 7 pt
            // italic font keeps its text within the panel width minus 30.
            var lblAutoMuteNote = new Label {
                Text = "AutoMuteNote".Localized(),
                Location = new Point(subX, subY),
                Size = new Size(muteDetailsPanel.Width - 30, 32),
                ForeColor = Color.FromArgb(120, 120, 130),
                Font = new Font("Segoe UI", 7, FontStyle.Italic)
            };
            muteDetailsPanel.Controls.Add(lblAutoMuteNote);

            /* ---------- Notification Sound Settings ---------- */
            var grpNotificationSound = new GroupBox {
                Text = "🔔 " + "NotificationSound".Localized(),
                Location = new Point(rightX, pad),
                Size = new Size(rightW, 280),
                Font = new Font("Segoe UI Semibold", 10),
                ForeColor = Color.FromArgb(70, 75, 85),
                Name = "grpNotificationSound"
            };
            tab.Controls.Add(grpNotificationSound);
            
            y = 25;
            var lblNotificationSoundDesc = new Label {
                Text = "NotificationSoundDescription".Localized(),
                Location = new Point(15, y),
                Size = new Size(rightW - 30, 40),
                Font = new Font("Segoe UI", 8),
                ForeColor = Color.FromArgb(100, 105, 115)
            };
            grpNotificationSound.Controls.Add(lblNotificationSoundDesc);
            
            y += 45;
            // The 38 by 20 switch starts from EnableNotificationSound. Its label is placed at x 65
            // and one pixel higher so that the text is level with the switch.
            swNotificationSound = new ToggleSwitch {
                Location = new Point(15, y),
                Width = 38,
                Height = 20,
                Checked = Settings.Default.EnableNotificationSound,
                Name = "swNotificationSound"
            };
            var lblEnableSound = new Label {
                Text = "PlayNotificationSound".Localized(),
                Location = new Point(65, y - 1),
                AutoSize = true,
                ForeColor = Color.FromArgb(55, 60, 70),
                Font = new Font("Segoe UI Semibold", 9),
                Name = "lblEnableSound"
            };
            grpNotificationSound.Controls.Add(swNotificationSound);
            grpNotificationSound.Controls.Add(lblEnableSound);
            
            // After two 45 px steps y is 115. The 310 by 160 panel therefore ends at 275, just
            // inside the 280 px group.
            y += 45;
            var soundDetailsPanel = new Panel {
                Location = new Point(15, y),
                Width = rightW - 30,
                Height = 160,
                BackColor = Color.FromArgb(248, 249, 251),
                BorderStyle = BorderStyle.None
            };
            // The rounded background is drawn the same way as for muteDetailsPanel: inset by one
            // pixel, radius 8, filled with the panel's BackColor.
            soundDetailsPanel.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using var path = GetRoundedRectPath(new Rectangle(0, 0, soundDetailsPanel.Width - 1, soundDetailsPanel.Height - 1), 8);
                using var pen = new Pen(Color.FromArgb(230, 232, 235), 1);
                using var fill = new SolidBrush(soundDetailsPanel.BackColor);
                e.Graphics.FillPath(fill, path);
                e.Graphics.DrawPath(pen, path);
            };
            grpNotificationSound.Controls.Add(soundDetailsPanel);
            
            int soundY = 15;
            int soundX = 15;
            var lblVolume = new Label {
                Text = "SoundVolume".Localized(),
                Location = new Point(soundX, soundY),
                ForeColor = Color.FromArgb(70, 75, 85),
                Font = new Font("Segoe UI", 9),
                AutoSize = true
            };
            soundDetailsPanel.Controls.Add(lblVolume);
            
            // The text puts the percent sign before the number, so a stored volume of 75 shows as
            // "%75". The colour is the theme colour at build time.
            lblVolumeValue = new Label {
                Text = $"%{Settings.Default.NotificationVolume}",
                Location = new Point(soundX + 150, soundY),
                AutoSize = true,
                ForeColor = Color.FromArgb(Settings.Default.ThemeColorR, 
                                          Settings.Default.ThemeColorG, 
                                          Settings.Default.ThemeColorB),
                Font = new Font("Segoe UI Semibold", 9),
                Name = "lblVolumeValue"
            };
            soundDetailsPanel.Controls.Add(lblVolumeValue);
            
            soundY += 35;
            // The 0 to 100 slider is rightW − 60 = 280 px wide. It starts enabled only when
            // EnableNotificationSound is true, while the surrounding panel itself starts enabled.
            volumeSlider = new SoftOpacitySlider {
                Location = new Point(soundX, soundY),
                Width = rightW - 60,
                Height = 40,
                Minimum = 0,
                Maximum = 100,
                Value = Settings.Default.NotificationVolume,
                Enabled = Settings.Default.EnableNotificationSound
            };
            soundDetailsPanel.Controls.Add(volumeSlider);
            
            // soundY is 15 + 35 + 55 = 105, so the 36 px button ends at 141, inside the 160 px
            // panel.
            soundY += 55;
            // The left edge (310 − 140) / 2 = 85 centres the 140 px button in the 310 px panel.
            btnTestSound = new Button {
                Text = "🔊 " + "TestSound".Localized(),
                Location = new Point((soundDetailsPanel.Width - 140) / 2, soundY),
                Size = new Size(140, 36),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(Settings.Default.ThemeColorR, 
                                          Settings.Default.ThemeColorG, 
                                          Settings.Default.ThemeColorB),
                ForeColor = Color.White,
                Font = new Font("Segoe UI Semibold", 9),
                Cursor = Cursors.Hand,
                Enabled = Settings.Default.EnableNotificationSound,
                Name = "btnTestSound"
            };
            // The hover and pressed colours are 20% lighter and 20% darker than the theme colour.
            // They are computed once here, so they keep the colour that was current at build time.
            btnTestSound.FlatAppearance.BorderSize = 0;
            btnTestSound.FlatAppearance.MouseOverBackColor = ControlPaint.Light(btnTestSound.BackColor, 0.2f);
            btnTestSound.FlatAppearance.MouseDownBackColor = ControlPaint.Dark(btnTestSound.BackColor, 0.2f);
            
            // Çan rengi değiştiğinde ses toggle rengini de dinamik olarak güncelle
            void UpdateSoundToggleColor() {
                swNotificationSound.ActiveColor = Color.FromArgb(Settings.Default.BellIconColorR, Settings.Default.BellIconColorG, Settings.Default.BellIconColorB);
            }
            UpdateSoundToggleColor();

            // btnTestSound'a Anchor koymuyoruz; yerini elle ortalıyoruz
            btnTestSound.SizeChanged += (s, e) => {
                btnTestSound.Location = new Point((soundDetailsPanel.Width - btnTestSound.Width) / 2, btnTestSound.Top);
            };
            
            // The handler fills a rounded path with a radius of 6 in BackColor and draws the text
            // centred in white on top. The text stays white even when Enabled is false.
            btnTestSound.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using var path = GetRoundedRectPath(new Rectangle(0, 0, btnTestSound.Width - 1, btnTestSound.Height - 1), 6);
                using var fill = new SolidBrush(btnTestSound.BackColor);
                e.Graphics.FillPath(fill, path);
                TextRenderer.DrawText(e.Graphics, btnTestSound.Text, btnTestSound.Font, new Rectangle(0, 0, btnTestSound.Width, btnTestSound.Height), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            };
            
            // Any exception from PlayTestSound is caught and shown in an error message box, with
            // the exception message passed to the localized text, so it does not leave the click
            // handler.
            btnTestSound.Click += (s, e) => {
                try {
                    AudioManager.PlayTestSound();
                } catch (Exception ex) {
                    MessageBox.Show("snd.soundPlayFailed".Localized(ex.Message), "ui.error".LocalizedUpper(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            soundDetailsPanel.Controls.Add(btnTestSound);
            
            // Event handlers
            swNotificationSound.CheckedChanged += (s, e) =>
            {
                var toggle = (ToggleSwitch)s;
                soundDetailsPanel.Enabled = toggle.Checked;
                volumeSlider.Enabled = toggle.Checked;
                btnTestSound.Enabled = toggle.Checked;
            };
            
            // The volume label is rewritten on every slider move, and the theme colour is read
            // again each time so that a changed theme is picked up.
            volumeSlider.ValueChanged += (s, e) =>
            {
                lblVolumeValue.Text = $"%{volumeSlider.Value}";
                lblVolumeValue.ForeColor = Color.FromArgb(Settings.Default.ThemeColorR,
                                                             Settings.Default.ThemeColorG,
                                                             Settings.Default.ThemeColorB);
            };

            /* ---------- Reciter Settings ---------- */
            var grpReciter = new GroupBox {
                Text = "🎙\uFE0F " + "QuranReciter".Localized(),
                Location = new Point(leftX, grpAutoMute.Bottom + 20),
                Size = new Size((rightX + rightW) - leftX, 140),
                Font = new Font("Segoe UI Semibold", 10),
                ForeColor = Color.FromArgb(70, 75, 85),
                Name = "grpReciter"
            };
            tab.Controls.Add(grpReciter);
            
            int reciterY = 25;
            var lblReciterDesc = new Label {
                Text = "ReciterDescription".Localized(),
                Location = new Point(20, reciterY),
                Size = new Size(700, 25),
                Font = new Font("Segoe UI", 8),
                ForeColor = Color.FromArgb(100, 105, 115),
                Name = "lblReciterDesc"
            };
            grpReciter.Controls.Add(lblReciterDesc);
            
            // reciterY becomes 60, and the 60 px panels then end at 120 inside the 140 px group.
            reciterY += 35;
            // Reciters are placed left to right in the order GetAllReciters returns them, in one
            // row with no wrapping. Each step is 135 + 8 = 143 px, so with five reciters the last
            // panel ends at 20 + 5 × 143 − 8 = 727, inside the 760 px group.
            var reciters = ReciterRegistry.GetAllReciters();
            int reciterX = 20;
            int reciterW = 135;
            int reciterGap = 8;
            // The ?? operator replaces only null. An empty SelectedReciter is kept as it is and
            // matches no reciter, so then no panel is highlighted.
            string selectedReciterId = Settings.Default.SelectedReciter ?? "abdulbasit";
            
            foreach (var reciter in reciters)
            {
                // Only the panel whose Id matches selectedReciterId starts with the light-blue
                // background, and the rest are white. Tag and Name both carry the reciter's Id on
                // the panel.
                var reciterPanel = new Panel {
                    Location = new Point(reciterX, reciterY),
                    Size = new Size(reciterW, 60),
                    BackColor = reciter.Id == selectedReciterId ? Color.FromArgb(230, 245, 255) : Color.White,
                    Cursor = Cursors.Hand,
                    Tag = reciter.Id,
                    Name = "reciterPanel_" + reciter.Id
                };
                // All reciter panels share one Paint handler, ReciterPanel_Paint, instead of each
                // getting its own lambda.
                reciterPanel.Paint += ReciterPanel_Paint;
                
                var lblReciterName = new Label {
                    Text = reciter.GetLocalizedName(),
                    Location = new Point(0, 12),
                    Width = reciterW,
                    Height = 20,
                    Font = new Font("Segoe UI Semibold", 8.5f),
                    ForeColor = Color.FromArgb(50, 50, 60),
                    BackColor = Color.Transparent,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                reciterPanel.Controls.Add(lblReciterName);
                
                // The second line shows the Arabic name in a Traditional Arabic font. Both labels
                // have a transparent background so that the panel's selection colour shows through
                // them.
                var lblReciterNameAr = new Label {
                    Text = reciter.NameAR,
                    Location = new Point(0, 34),
                    Width = reciterW,
                    Height = 20,
                    Font = new Font("Traditional Arabic", 8.5f),
                    ForeColor = Color.FromArgb(100, 105, 115),
                    BackColor = Color.Transparent,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                reciterPanel.Controls.Add(lblReciterNameAr);
                
                // The two labels cover most of the 60 px panel, so the same handler is attached to
                // the panel and to both labels. Otherwise clicks on the text would not select.
                // reciterPanel is declared inside the loop, so each closure refers to its own panel.
                EventHandler onReciterClick = (s, e) => ReciterButton_Click(reciterPanel, grpReciter);
                reciterPanel.Click += onReciterClick;
                lblReciterName.Click += onReciterClick;
                lblReciterNameAr.Click += onReciterClick;
                // Hover handling is attached only to the panel. In WinForms, moving the pointer
                // from the panel onto one of its labels raises MouseLeave on the panel.
                reciterPanel.MouseEnter += (s, e) => ReciterButton_MouseEnter(reciterPanel);
                reciterPanel.MouseLeave += (s, e) => ReciterButton_MouseLeave(reciterPanel);
                
                grpReciter.Controls.Add(reciterPanel);
                // The next panel starts one panel width plus the gap to the right: 20, 163, 306
                // and so on.
                reciterX += reciterW + reciterGap;
            }
        }
    }
}
