/*
 * Refreshes every caption in the settings window after a language change, with UpdateAllTexts as
 * the entry point. It first sets the tab titles and bottom buttons and reapplies the form title,
 * then calls one updater per tab plus two extra helpers. Most updaters locate controls by name
 * with a recursive Controls.Find and change the text only when a matching control of the expected
 * type is found, so absent controls are skipped. Some controls are located by position, by font
 * and size, or by their current text instead. The audio updater also stores the volume value label
 * in the lblVolumeValue field, and the notifications updater reads the bannerSlider and
 * lblBannerValue fields.
 */
using NamazVakti.UI.Components;
using NAudio.Wave;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using static NamazVaktiApp.Localization.LocalizationExtensions;

namespace NamazVaktiApp.UI.Forms
{
    public partial class SettingsForm : ModernForm
    {
        /// <summary>
        /// Can be called repeatedly: each call overwrites the captions from the current
        /// localization, so running it after a language switch retranslates the open form without
        /// rebuilding it. The per-tab helpers index TabPages directly, so they expect all six pages
        /// to exist even though only the title block checks the count.
        /// </summary>
        private void UpdateAllTexts()
        {
            // Sekme başlıklarını güncelle
            if (tabControl.TabPages.Count >= 6)
            {
                // Titles are assigned by fixed position, so page order must stay General,
                // Appearance, Notifications, Audio, Adhan, Shortcuts. With fewer than six pages,
                // no title is changed.
                tabControl.TabPages[0].Text = "TabGeneral".Localized();
                tabControl.TabPages[1].Text = "TabAppearance".Localized();
                tabControl.TabPages[2].Text = "TabNotifications".Localized();
                tabControl.TabPages[3].Text = "TabAudio".Localized();
                tabControl.TabPages[4].Text = "TabAdhan".Localized();
                tabControl.TabPages[5].Text = "TabShortcuts".Localized();
            }

            // Alt butonlar
            btnSave.Text = "Save".Localized();
            btnApply.Text = "Apply".Localized();
            btnCancel.Text = "Cancel".Localized();

            // Form başlığını yeniden uygula
            this.FormTitle = AppVersionHelper.GetFullAppTitle();

            // Genel Sekmesi
            UpdateGeneralTabTexts();

            // Görünüm Sekmesi
            UpdateAppearanceTabTexts();

            // Audio Sekmesi
            UpdateAudioTabTexts();

            // Ezan Sekmesi
            UpdateAdhanTabTexts();

            // Ekstra: Görünüm içindeki alt metinler
            UpdateExtraDisplayTexts();

            // Notifications Sekmesi
            UpdateNotificationsTabTexts();

            // Kısayollar Sekmesi
            UpdateShortcutsTabTexts();
        }

        /// <summary>
        /// Handles the first tab mostly through UpdateTextByName, passing a control name, the
        /// localized text and an emoji prefix, or null where no prefix is wanted. It then refreshes
        /// the theme colour display from the saved settings.
        /// </summary>
        private void UpdateGeneralTabTexts()
        {
            var tab = tabControl.TabPages[0];
            UpdateTextByName(tab, "grpLanguage", "Language".Localized(), "🌐 ");
            UpdateTextByName(tab, "grpSystem", "SystemSettings".Localized(), "📌 ");
            UpdateTextByName(tab, "grpDoubleClick", "DoubleClickBehavior".Localized(), "🖱️ ");
            UpdateTextByName(tab, "grpTheme", "ThemeSettings".Localized(), "🎨 ");
            UpdateTextByName(tab, "lblStartup", "WindowsStartup".Localized(), null);
            UpdateTextByName(tab, "lblAlwaysOnTop", "AlwaysOnTop".Localized(), null);
            UpdateTextByName(tab, "lblDoubleClickDesc", "DoubleClickDescription".Localized(), null);
            UpdateTextByName(tab, "radioDashboard", "OpenDashboard".Localized(), "🏠 ");
            UpdateTextByName(tab, "radioCalendar", "OpenCalendar".Localized(), "📅 ");
            UpdateTextByName(tab, "radioSettings", "OpenSettings".Localized(), "⚙️ ");
            UpdateTextByName(tab, "radioNothing", "DoNothing".Localized(), "🚫 ");
            UpdateTextByName(tab, "lblThemeDesc", "ThemeShortDescription".Localized(), null);
            UpdateTextByName(tab, "lblGeneralNote", "GeneralSettingsNote".Localized(), null);
            UpdateTextByName(tab, "lblRamadanInfoGeneral", "RamadanThemeInfoShort".Localized(), "💡 ");

            // The RGB label is rebuilt from the three saved colour components rather than
            // translated. For example, R=0, G=128, B=255 produces "RGB(0, 128, 255)".
            var grpTheme = tab.Controls.Find("grpTheme", true).FirstOrDefault() as GroupBox;
            if (grpTheme != null)
            {
                var rgbLabel = grpTheme.Controls.Find("themeRGBLabel", true).FirstOrDefault() as Label;
                if (rgbLabel != null)
                    rgbLabel.Text = $"RGB({Settings.Default.ThemeColorR}, {Settings.Default.ThemeColorG}, {Settings.Default.ThemeColorB})";

                var colorBox = grpTheme.Controls.Find("themeColorBox", true).FirstOrDefault() as Panel;
                colorBox?.Invalidate(); // Rengi yeniden çiz
            }
        }

        /// <summary>
        /// Each label's own Name is used as its localization key, so a description label must be
        /// named exactly after its resource key. Labels showing key combinations or icons are
        /// excluded by the checks in the loop below.
        /// </summary>
        private void UpdateShortcutsTabTexts()
        {
            var tab = tabControl.TabPages[5];

            // Ana grubu bul ve güncelle
            var grpShortcuts = tab.Controls.Find("grpShortcuts", true).FirstOrDefault() as GroupBox;
            if (grpShortcuts != null)
            {
                grpShortcuts.Text = $"⌨️ {"KeyboardShortcuts".Localized()}";
            }

            // Üstteki açıklama etiketini güncelle
            var noteLabel = tab.Controls.Find("lblShortcutsNote", true).FirstOrDefault() as Label;
            if (noteLabel != null)
            {
                noteLabel.Text = "ShortcutsNote".Localized();
            }

            // Scroll edilebilir Panel'i bul (AutoScroll = true)
            var scrollPanel = grpShortcuts?.Controls
                .OfType<Panel>()
                .FirstOrDefault(p => p.AutoScroll == true);

            // Descends a fixed nesting: the group, its first direct AutoScroll panel, that panel's
            // first panel, then that panel's first panel holding the row labels. The method stops
            // at the first level that is missing. If grpShortcuts itself was not found, the
            // null-conditional makes scrollPanel null, so the method returns here.
            if (scrollPanel == null)
                return;

            // ScrollPanel içindeki container
            var container = scrollPanel.Controls.OfType<Panel>().FirstOrDefault();
            if (container == null)
                return;

            // Container içindeki satır paneli
            var gridPanel = container.Controls.OfType<Panel>().FirstOrDefault();
            if (gridPanel == null)
                return;

            // Satır panelindeki Label'ları bul ve göster/açıklama metinlerini güncelle
            // Simge etiketlerinin adı iconLabel_X, tuş etiketlerininki keyLabel_X
            foreach (var label in gridPanel.Controls.OfType<Label>())
            {
                // Monospace fonttan düşenleri (shortcut tuş kombinasyonu) atla
                if (label.Font.Name == "Consolas" || label.Name.StartsWith("keyLabel_"))
                    continue;

                // İkon label'larını atla (null veya empty name)
                if (string.IsNullOrEmpty(label.Name) || label.Name.StartsWith("iconLabel_"))
                    continue;

                // Label'ı Name'ine göre bul ve Localized() çağır
                var localizedText = label.Name.Localized();

                // Text henüz güncellenmemişse güncelle
                if (label.Text != localizedText)
                {
                    label.Text = localizedText;
                }
            }
        }

        /// <summary>
        /// Each group title gets a fixed emoji prefix plus its localized heading. Labels inside a
        /// group are searched only within that group, so identical names in other groups are not
        /// affected.
        /// </summary>
        private void UpdateAppearanceTabTexts()
        {
            var tab = tabControl.TabPages[1];

            // Display grubu
            var grpDisplay = tab.Controls.Find("grpDisplay", true).FirstOrDefault() as GroupBox;
            if (grpDisplay != null)
            {
                grpDisplay.Text = "📺 " + "DisplaySettings".Localized();

                var label = grpDisplay.Controls.Find("lblShowTime", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "ShowTime".Localized();

                label = grpDisplay.Controls.Find("lblShowDate", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "ShowDate".Localized();

                label = grpDisplay.Controls.Find("lblShowLocation", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "ShowLocation".Localized();

                label = grpDisplay.Controls.Find("lblShowPrayerTable", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "ShowPrayerTimes".Localized();

                label = grpDisplay.Controls.Find("lblShowNextPrayer", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "ShowNextPrayer".Localized();

                // Hızlı Erişim checkbox'ı
                label = grpDisplay.Controls.Find("lblShowQuickAccess", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "TrayShowQuickAccess".Localized();

                label = grpDisplay.Controls.Find("lblDisplayNote", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "💡 " + "AppearanceNote".Localized();
            }

            // Location grubu
            var grpLocation = tab.Controls.Find("grpLocation", true).FirstOrDefault() as GroupBox;
            if (grpLocation != null)
            {
                grpLocation.Text = "📍 " + "LocationSelection".Localized();

                // Control names are used exactly as they appear. Only the keys they map to,
                // Country, City and District, are localized.
                var label = grpLocation.Controls.Find("lblUlke", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "Country".Localized();

                label = grpLocation.Controls.Find("lblSehir", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "City".Localized();

                label = grpLocation.Controls.Find("lblIlce", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "District".Localized();

                label = grpLocation.Controls.Find("lblLocationNote", true).FirstOrDefault() as Label;
                if (label != null)
                    label.Text = "💡 " + "LocationNoteNewApi".Localized();
                // The refresh button sits in the location group and is retitled with the same
                // prefix-plus-key pattern as the labels.
                var btnRefresh = grpLocation.Controls.Find("btnRefreshLocation", true).FirstOrDefault() as Button;
                if (btnRefresh != null)
                    btnRefresh.Text = "🔄 " + "RefreshLocationData".Localized();
            }

            // Opacity grubu
            var grpOpacity = tab.Controls.Find("grpOpacity", true).FirstOrDefault() as GroupBox;
            // Only the opacity group's title is localized here; no controls inside it are touched.
            if (grpOpacity != null)
            {
                grpOpacity.Text = "💎 " + "WindowOpacity".Localized();
            }
        }

        /// <summary>
        /// This tab mixes three lookup styles: by name, by font size and height, and by the text a
        /// label currently shows. Any layout change must keep the values these lookups expect.
        /// </summary>
        private void UpdateAudioTabTexts()
        {
            var tab = tabControl.TabPages[3];

            // Otomatik Mute grubu
            var grpAutoMute = tab.Controls.Find("grpAutoMute", true).FirstOrDefault() as GroupBox;
            if (grpAutoMute != null)
            {
                grpAutoMute.Text = "🔇 " + "AutoMuteGroup".Localized();

                // This search looks only at direct children of the group, not nested ones. It
                // takes the first label whose font size is exactly 8 and whose height is exactly
                // 40. Changing either value in the layout means the description is no longer found
                // and keeps its old text.
                var descLabel = grpAutoMute.Controls.OfType<Label>().FirstOrDefault(l =>
                    l.Font.Size == 8F && l.Size.Height == 40);
                if (descLabel != null)
                    descLabel.Text = "AutoMuteDescription".Localized();

                var lblMuteEnable = grpAutoMute.Controls.Find("lblAutoMuteEnable", true).FirstOrDefault() as Label;
                if (lblMuteEnable != null)
                    lblMuteEnable.Text = "AutoMuteEnable".Localized();

                // Labels in the first direct panel are classified by the words they currently
                // contain, in Turkish or English, and the first match wins. For example, "5
                // minutes before" takes the MuteBefore branch, not the minutes branch. Because
                // matching depends on the current text, a label whose new translation contains
                // none of these words is not matched on a later call.
                var panel = grpAutoMute.Controls.OfType<Panel>().FirstOrDefault();
                if (panel != null)
                {
                    foreach (Control control in panel.Controls)
                    {
                        if (control is Label label)
                        {
                            if (label.Text.Contains("önce") || label.Text.Contains("before") || label.Text.Contains("Mute before"))
                                label.Text = "MuteBefore".Localized();
                            else if (label.Text.Contains("sonra") || label.Text.Contains("after") || label.Text.Contains("Unmute"))
                                label.Text = "MuteAfter".Localized();
                            else if (label.Text.Contains("dakika") || label.Text.Contains("minute"))
                                label.Text = "MinutesUnit".Localized();
                            else if (label.Text.Contains("💡"))
                                label.Text = "AutoMuteNote".Localized();
                        }
                    }
                }
            }

            // Bildirim Sesi grubu
            var grpNotificationSound = tab.Controls.Find("grpNotificationSound", true).FirstOrDefault() as GroupBox;
            if (grpNotificationSound != null)
            {
                grpNotificationSound.Text = "🔔 " + "NotificationSound".Localized();

                var descLabel = grpNotificationSound.Controls.OfType<Label>().FirstOrDefault(l =>
                    l.Font.Size == 8F && l.Size.Height == 40);
                if (descLabel != null)
                    descLabel.Text = "NotificationSoundDescription".Localized();

                var lblEnableSound = grpNotificationSound.Controls.Find("lblEnableSound", true).FirstOrDefault() as Label;
                if (lblEnableSound != null)
                    lblEnableSound.Text = "PlayNotificationSound".Localized();

                var panel = grpNotificationSound.Controls.OfType<Panel>().FirstOrDefault();
                if (panel != null)
                {
                    foreach (Control control in panel.Controls)
                    {
                        if (control is Label label)
                        {
                            // A label with either name or with "Volume" or "Ses" in its text
                            // becomes the volume caption. This check comes before the
                            // lblVolumeValue case, so the value label is reached only when its
                            // text contains neither word.
                            if (label.Name == "lblVolume" || label.Text.Contains("Volume") || label.Text.Contains("Ses"))
                                label.Text = "SoundVolume".Localized();
                            else if (label.Name == "lblVolumeValue")
                            {
                                // Keeps a reference to the found label in the form's field. Its
                                // text shows the slider value, or the saved volume when
                                // volumeSlider is null; for example, 75 gives "%75".
                                lblVolumeValue = label;
                                lblVolumeValue.Text = $"%{volumeSlider?.Value ?? Settings.Default.NotificationVolume}";
                            }
                        }
                        else if (control is Button button && button.Name == "btnTestSound")
                        {
                            button.Text = "🔊 " + "TestSound".Localized();
                        }
                    }
                }
            }

            // Kari Seçimi grubu
            var grpReciter = tab.Controls.Find("grpReciter", true).FirstOrDefault() as GroupBox;
            // Only the group title and the description label are localized; other controls inside
            // the reciter group are not touched.
            if (grpReciter != null)
            {
                grpReciter.Text = "🎙️ " + "QuranReciter".Localized();

                var lblReciterDesc = grpReciter.Controls.Find("lblReciterDesc", true).FirstOrDefault() as Label;
                if (lblReciterDesc != null)
                    lblReciterDesc.Text = "ReciterDescription".Localized();
            }
        }

        /// <summary>
        /// The local Set helper searches the whole tab recursively and only changes labels. A name
        /// that is missing, or that belongs to a non-Label control, is ignored.
        /// </summary>
        private void UpdateNotificationsTabTexts()
        {
            var tab = tabControl.TabPages[2];

            void Set(string name, string key)
            {
                var lbl = tab.Controls.Find(name, true).FirstOrDefault() as Label;
                if (lbl != null) lbl.Text = key.Localized();
            }


            // Group başlıkları
            var grpPrayerWarn = tab.Controls.Find("grpPrayerWarnings", true).FirstOrDefault() as GroupBox;
            if (grpPrayerWarn != null) grpPrayerWarn.Text = $"⏰ {"PrayerWarnings".Localized()}";

            var grpCountdown = tab.Controls.Find("grpCountdown", true).FirstOrDefault() as GroupBox;
            if (grpCountdown != null) grpCountdown.Text = $"⏱️ {"CountdownSettings".Localized()}";

            var grpBanner = tab.Controls.Find("grpBannerDuration", true).FirstOrDefault() as GroupBox;
            if (grpBanner != null) grpBanner.Text = $"⏲️ {"BannerDuration".Localized()}";

            // Alt metinler
            Set("lblPrayerWarningsSubtitle", "PrayerWarningsSubtitle");
            // The three warning unit labels deliberately share one key, MinutesBeforeUnit, so they
            // always read the same.
            Set("lblWarning1", "FirstWarning");
            Set("lblWarning2", "SecondWarning");
            Set("lblWarning3", "ThirdWarning");
            Set("lblWarning1Unit", "MinutesBeforeUnit");
            Set("lblWarning2Unit", "MinutesBeforeUnit");
            Set("lblWarning3Unit", "MinutesBeforeUnit");
            Set("lblNotiNote", "WarningMinutesLabel");

            // The countdown unit uses the same MinutesBeforeUnit key as the warning units above.
            Set("lblCountdownStartSubtitle", "CountdownStartSubtitle");
            Set("lblCountdownUnit", "MinutesBeforeUnit");
            Set("lblCountdownNote", "CountdownDisabledNote");

            // Akıllı Bildirimler açıklaması
            UpdateSmartNotificationTexts();

            // Banner slider value label
            if (lblBannerValue != null)
                lblBannerValue.Text = $"{bannerSlider.Value} {"SecondsUnit".Localized()}";
        }

        /// <summary>
        /// Updates the adhan group title, the grid's column headers and prayer names, and the note
        /// label on the fifth page.
        /// </summary>
        private void UpdateAdhanTabTexts()
        {
            var tab = tabControl.TabPages[4];

            var grpAdhan = tab.Controls.Find("grpAdhan", true).FirstOrDefault() as GroupBox;
            if (grpAdhan != null)
            {
                grpAdhan.Text = "🕌 " + "AdhanSettings".Localized();
            }

            var dgv = tab.Controls.Find("dgvAdhan", true).FirstOrDefault() as DataGridView;
            if (dgv != null)
            {
                // Kolon başlıklarını güncelle
                dgv.Columns["colMute"].HeaderText = "MuteSystemOption".Localized();
                // Columns are looked up by name, so colMute, colAdhan and colNone must all exist
                // once the grid is found. Otherwise setting HeaderText on the missing column
                // throws.
                dgv.Columns["colAdhan"].HeaderText = "PlayAdhanOption".Localized();
                dgv.Columns["colNone"].HeaderText = "NoActionOption".Localized();

                // Satırları güncelle - Tag'den anahtar al
                var prayerKeys = new Dictionary<string, string>
                {
                    { "Fajr", "PrayerFajr" },
                    { "Dhuhr", "PrayerDhuhr" },
                    { "Asr", "PrayerAsr" },
                    { "Maghrib", "PrayerMaghrib" },
                    { "Isha", "PrayerIsha" }
                };

                // Each row's Tag holds an untranslated prayer identifier that is mapped to a
                // resource key. For example, the Tag "Asr" gives "PrayerAsr".Localized() in
                // colPrayer. Rows with no Tag, a non-string Tag or an unknown identifier keep
                // their current value.
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    // Tag'den vakit anahtarını al
                    if (row.Tag is string prayerKey && prayerKeys.TryGetValue(prayerKey, out var localizationKey))
                    {
                        row.Cells["colPrayer"].Value = localizationKey.Localized();
                    }
                }
            }

            // The note label is searched across the whole tab, not only inside grpAdhan, and gets
            // a 💡 prefix.
            var lblAdhanNote = tab.Controls.Find("lblAdhanNote", true).FirstOrDefault() as Label;
            if (lblAdhanNote != null)
            {
                lblAdhanNote.Text = "💡 " + "AdhanNote".Localized();
            }
        }

        /// <summary>
        /// Collects every descendant recursively, listing each child's own descendants before the
        /// direct children. For example, a container holding A, which holds B, yields B and then A.
        /// The sequence is lazy, so it is rebuilt each time it is enumerated.
        /// </summary>
        private IEnumerable<Control> GetAllControls(Control container)
        {
            var controls = container.Controls.Cast<Control>();
            return controls.SelectMany(ctrl => GetAllControls(ctrl)).Concat(controls);
        }
    }
}
