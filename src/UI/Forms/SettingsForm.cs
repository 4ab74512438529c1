/*
 * Runs the live dashboard parts of the settings window and rebuilds its language-dependent lists.
 * Three timers start once the form is shown. One moves a "Now" badge to the current prayer card
 * every 5 s. One fetches weather every 30 minutes. One updates a countdown to the next prayer
 * every second. The prayer card and countdown paths both get today's times from
 * GetTodayPrayerTimingsAsync, which retries and shows at most one error box per outage. They turn
 * the time strings into clock times with ParsePrayerTime. Dashboard controls are found by name
 * through the tab pages instead of being kept in fields. OnLanguageChanged uses the _loading flag
 * to return at once on re-entry while it resets radio buttons, refills the location combo boxes
 * and re-labels the UI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Layout;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using NamazVakti.UI.Components;
using NamazVaktiApp;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.UI.Controls;
using NamazVaktiApp.Localization;
using System.Drawing.Text;

namespace NamazVaktiApp.UI.Forms
{
    public partial class SettingsForm : NamazVakti.UI.Components.ModernForm
    {
        /// <summary>
        /// FindControlByName searches only this control's tab pages, so a control must sit inside a
        /// tab page for the timers to find it by name.
        /// </summary>
        private TabControl tabControl;
        
        // Genel tab controls
        private ToggleSwitch swAlwaysOnTop;
        private ToggleSwitch swShowTime, swShowDate, swShowLocation;
        private ToggleSwitch swShowPrayerTable, swShowNextPrayer, swShowQuickAccess;
        private ComboBox cmbUlke, cmbSehir, cmbIlce;
        private SoftOpacitySlider opacitySlider, bannerSlider;
        private Label lblBannerValue, lblOpacityValue;

        // Footer buttons
        private Button btnSave, btnCancel, btnApply;
        private ProgressBar progressUlke;

        private Action<double> onOpacityChanged;
        private Action onAnySettingChanged;
        private Timer countdownTimer;
        /// <summary>
        /// Set for the whole of OnLanguageChanged so that a nested call made while it changes
        /// Checked states and combo items returns immediately.
        /// </summary>
        private bool _loading = false;
        private bool _forceLocationTab = false;
        private Panel footerPanel;

        // Calendar controls
        private DataGridView dgvCalendar;

        // Notifications tab controls
        private NumericUpDown numMuteBefore;
        private NumericUpDown numMuteAfter;
        private NumericUpDown numWarningMinutes;
        private NumericUpDown numCountdownMinutes;
        
        // Warning times
        private CheckBox chkWarning1, chkWarning2, chkWarning3;
        private NumericUpDown numWarning1, numWarning2, numWarning3;
        private PrayerAudioSelector adhanSelector;

        /// <summary>
        /// Source of today's prayer times for the badge and countdown paths; the settings-changed
        /// wrapper also refreshes theme controls only once this is set.
        /// </summary>
        private NewPrayerTimeService _newService;
        /// <summary>
        /// The three location lists back the combo boxes; RefreshLocationComboBoxes refills a combo
        /// only when its list has at least one entry.
        /// </summary>
        private List<NamazVaktiApp.Core.Models.New.UlkeResponse> ulkeler = new();
        private List<NamazVaktiApp.Core.Models.New.SehirResponse> sehirler = new();
        private List<NamazVaktiApp.Core.Models.New.IlceResponse> ilceler = new();
        private Timer activePrayerTimer;
        private Timer weatherTimer;
        private WeatherService _weatherService;

        private DataGridView dgvAdhan;
        private ToggleSwitch swNotificationSound;
        private SoftOpacitySlider volumeSlider;
        private Label lblVolumeValue;
        private Button btnTestSound;
        private bool _isCapturingShortcut = false;
        private ToggleSwitch swCompactTable;
        private ToggleSwitch swShowTrayRemaining;
        private Button btnTestAdhan;
        private bool _adhanTestRunning = false;
        private SoftOpacitySlider adhanVolumeSlider;
        private Label lblAdhanVolume;
        private Label lblAdhanVolumeValue;
        private ToggleSwitch swUseWindowsNotifications;
        private ToggleSwitch swAskPrayed;
        private ToggleSwitch swEveningReminders;
        private ComboBox cmbAskPrayedDelay;
        private Label lblAskPrayedDelayUnit;
        /// <summary>
        /// The settings-changed wrapper refreshes theme-sensitive controls only when the stored
        /// theme color's ARGB value equals this color's ARGB value.
        /// </summary>
        private Color _lastAppliedThemeColor = Color.Empty;
        /// <summary>
        /// Set when the connection error box is shown and cleared by any successful fetch, so one
        /// outage produces a single box.
        /// </summary>
        private bool _apiErrorShown;

        public SettingsForm(NewPrayerTimeService newService, bool forceLocationTab = false, Action<double> onOpacityChanged = null, Action onAnySettingChanged = null)
        {
            _forceLocationTab = forceLocationTab;
            this.onOpacityChanged = onOpacityChanged;
            // The caller's callback always runs first; the theme refresh follows only when the
            // service is set and the stored color matches the last applied one.
            this.onAnySettingChanged = () => {
                onAnySettingChanged?.Invoke();
                // Modern tema uygulama - sadece rengi destekleyen ögeleri güncelle
                // Diğer ayarları değiştirirken isteğe bağlı tema sıfırlanmasına karşı koruma
                if (_newService != null && Settings.Default.ThemeColor == _lastAppliedThemeColor.ToArgb())
                {
                    this.RefreshThemeSensitiveControls();
                }
            };
            this._newService = newService;
            this._weatherService = new WeatherService();

            UseMicaEffect = true;
            UseDarkMode = false;
            ShowTitleBar = true;
            FormTitle = AppVersionHelper.GetFullAppTitle();
            // Builds the controls that the timers later look up by name, so it must run before the
            // Shown handler starts them.
            InitializeComponentModern();
            
            // Timers start only after the window is shown and a short pause, so the first lookups
            // see the finished control tree.
            this.Shown += async (sender, e) => 
            {
                await Task.Delay(100);
                if (IsDisposed) return; // closed meanwhile: no timers for a disposed form
                InitializeActivePrayerTimer();
                InitializeWeatherTimer();
                InitializeCountdownTimer();
            };
        }

        #region Timer Methods

        // Ana Sayfa: prayerLists sayfasında aktif vakit kartını güncelle
        private void InitializeActivePrayerTimer()
        {
            // İlk kez hemen güncelle
            Task.Run(async () =>
            {
                // The first badge update runs after 5 s on a pool thread;
                // UpdateActivePrayerCardAsync moves the work onto the UI thread.
                await Task.Delay(5000);
                await UpdateActivePrayerCardAsync();
            });

            // Periyodik güncelleme - her 5 saniyede kontrol
            activePrayerTimer = new Timer();
            // A Windows Forms timer ticks on the UI thread, so this handler can touch controls
            // directly without marshalling.
            activePrayerTimer.Interval = 5000;
            activePrayerTimer.Tick += async (s, e) => 
            { 
                await UpdateActivePrayerCardAsync();
                // Refreshed on every tick so the relative "last sync" text keeps aging while the
                // window stays open.
                UpdateLastSyncLabel();
            };
            activePrayerTimer.Start();
        }

        private void UpdateLastSyncLabel()
        {
            // Searches every nested child of the form, not only direct children, and takes the
            // first label with that name.
            var lbl = Controls.Find("lblLastSync", true).FirstOrDefault() as Label;
            if (lbl != null)
            {
                lbl.Text = NamazVaktiApp.Helpers.TimeAgoHelper.GetRelativeText();
            }
        }

        private async Task UpdateActivePrayerCardAsync()
        {
            try
            {
                // From a pool thread the core work is posted to the UI thread, and this task
                // finishes once the work is posted, not when it completes.
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(async () => await UpdateActivePrayerCardCoreAsync()));
                    return;
                }
                await UpdateActivePrayerCardCoreAsync();
            }
            catch (Exception)
            {
            }
        }

        private async Task UpdateActivePrayerCardCoreAsync()
        {
            // The card panels must sit directly inside dashboardContentPanel, which must sit
            // directly inside dashboardScrollPanel; otherwise nothing changes.
            var scrollPanel = FindControlByName("dashboardScrollPanel") as Panel;
            if (scrollPanel == null) return;

            var contentPanel = scrollPanel.Controls.OfType<Panel>().FirstOrDefault(p => p.Name == "dashboardContentPanel");
            if (contentPanel == null) return;

            // Aktif vakit hesapla
            int activeIndex = await GetActivePrayerIndexAsync();

            // Kart sayısı kontrol et
            int actualCardCount = 0;
            // Only panels tagged with an int count as prayer cards; fewer than six means the
            // dashboard is not built yet, and the update stops.
            foreach (var c in contentPanel.Controls)
            {
                if (c is Panel card && card.Tag is int)
                    actualCardCount++;
            }

            if (actualCardCount < 6) return;

            // Tüm kartları güncelle
            for (int i = 0; i < 6; i++)
            {
                // Card i is the panel tagged i; only the card at activeIndex shows the badge, so
                // an index of -1 hides every badge.
                var card = FindPrayerCard(contentPanel, i);
                if (card != null)
                {
                    UpdateCardBadge(card, i == activeIndex);
                    card.Tag = i; // the index stays the tag, so the next refresh finds the card again
                    card.Invalidate();
                }
            }
        }

        // Aktif vakit indeksi bul
        private async Task<int> GetActivePrayerIndexAsync()
        {
            try
            {
                // No district selected means no times, so -1 is returned and every badge is
                // hidden.
                if (string.IsNullOrEmpty(Settings.Default.SelectedIlceID))
                    return -1;

                var newTimings = await GetTodayPrayerTimingsAsync();
                if (newTimings == null)
                    return -1;

                DateTime now = DateTime.Now;
                DateTime today = now.Date;

                // The order Imsak to Yatsi matches card tags 0 to 5, so the returned index
                // addresses the card directly.
                DateTime[] prayerTimes = new[]
                {
                    ParsePrayerTime(today, newTimings.Imsak),
                    ParsePrayerTime(today, newTimings.Gunes),
                    ParsePrayerTime(today, newTimings.Ogle),
                    ParsePrayerTime(today, newTimings.Ikindi),
                    ParsePrayerTime(today, newTimings.Aksam),
                    ParsePrayerTime(today, newTimings.Yatsi)
                };

                // Şu anki vakti bul
                int activeIndex = -1;
                // Stops at the first time still ahead, leaving the last passed time; at 14:00 with
                // Ogle 13:05 and Ikindi 16:20 the result is 2.
                for (int i = 0; i < prayerTimes.Length; i++)
                {
                    if (now >= prayerTimes[i])
                        activeIndex = i;
                    else
                        break;
                }

                // Before Imsak no time has passed yet, and the previous night's Yatsi is still
                // current; at 03:00 with Imsak 05:10 the result is 5.
                if (activeIndex == -1)
                    return 5; // Yatsı

                return activeIndex;
            }
            catch
            {
                return -1;
            }
        }

        // Kart bul
        private Panel FindPrayerCard(Panel contentPanel, int cardIndex)
        {
            // The first panel whose int tag equals the index wins; untagged panels are ignored.
            return contentPanel.Controls.OfType<Panel>().FirstOrDefault(card => 
                card.Tag is int tagIndex && tagIndex == cardIndex);
        }

        // NOW badge ekle/kaldır
        private void UpdateCardBadge(Panel card, bool isActive)
        {
            // The badge is looked up by name, so each card gets at most one; after creation it is
            // only shown or hidden.
            var nowLabel = card.Controls.OfType<Label>().FirstOrDefault(l => l.Name == "badgeNow");

            if (isActive)
            {
                if (nowLabel == null)
                {
                    nowLabel = CreateBadgeLabel();
                    card.Controls.Add(nowLabel);
                    nowLabel.BringToFront();
                }
                nowLabel.Visible = true;
            }
            else
            {
                if (nowLabel != null)
                    nowLabel.Visible = false;
            }
        }

        // NOW badge oluştur
        private Label CreateBadgeLabel()
        {
            // The theme color is read once at creation, and the badge keeps that color in both
            // BackColor and its Paint handler.
            Color themeColor = Color.FromArgb(
                Settings.Default.ThemeColorR,
                Settings.Default.ThemeColorG,
                Settings.Default.ThemeColorB);

            // The fixed size and location place the badge at the same spot on every card,
            // independent of the card's width.
            var lblNow = new Label
            {
                Text = "Now".Localized(),
                Name = "badgeNow",
                Font = new Font("Segoe UI", 7, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = themeColor,
                AutoSize = false,
                Size = new Size(42, 18),
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(170, 12)
            };

            // Owner paint draws a rounded theme-colored shape with radius 3 and centered white
            // text, so the square corners of the label's background stay hidden.
            lblNow.Paint += (s, e) =>
            {
                Rectangle rect = new Rectangle(0, 0, lblNow.Width, lblNow.Height);
                using (GraphicsPath path = GetRoundedRectPath(rect, 3))
                {
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    using (SolidBrush brush = new SolidBrush(themeColor))
                    {
                        e.Graphics.FillPath(brush, path);
                        using (StringFormat drawFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        {
                            using (SolidBrush textBrush = new SolidBrush(Color.White))
                            {
                                e.Graphics.DrawString("Now".Localized(), lblNow.Font, textBrush, rect, drawFormat);
                            }
                        }
                    }
                }
            };

            return lblNow;
        }

        // Hava durumu timer
        private void InitializeWeatherTimer()
        {
            // İlk kez hemen güncelle
            BeginInvoke(new Action(async () =>
            {
                // The first weather fetch comes after 1 s instead of waiting for the first
                // 30-minute tick, on the UI thread where the labels it reads and writes live.
                await Task.Delay(1000);
                await UpdateWeatherDisplay();
            }));

            weatherTimer = new Timer();
            // 1,800,000 ms equals 30 × 60 × 1000.
            weatherTimer.Interval = 1800000; // 30 dakika
            weatherTimer.Tick += async (s, e) => await UpdateWeatherDisplay();
            weatherTimer.Start();
        }

        // Hava durumunu göster
        private async Task UpdateWeatherDisplay()
        {
            try
            {
                // Without the weather label nothing is updated, not even the city name.
                var lblCityWeather = FindControlByName("lblCityWeather") as Label;
                if (lblCityWeather == null) return;

                // Bugün kartındaki şehir adı da güncelle
                var lblCityName = FindControlByName("lblCityName") as Label;
                if (lblCityName != null)
                {
                    // The city name refreshes on every weather pass whether or not the weather
                    // fetch succeeds.
                    lblCityName.Text = GetDashboardCityName();
                }

                // Dinamik şehir adını al
                if (_weatherService != null && !string.IsNullOrEmpty(Settings.Default.SelectedSehirAdi))
                {
                    try
                    {
                        string cityName = Settings.Default.SelectedSehirAdi;
                        var wx = await _weatherService.GetWeatherAsync(cityName);
                        
                        if (wx != null)
                        {
                            // For example, an icon followed by "18°C" when the service reports 18
                            // degrees.
                            lblCityWeather.Text = $"{wx.Icon} {wx.Temperature}°C";
                        }
                        else
                        {
                            lblCityWeather.Text = "🌤️";
                        }
                    }
                    catch (Exception)
                    {
                        lblCityWeather.Text = "🌤️";
                    }
                }
                else
                {
                    lblCityWeather.Text = "🌤️";
                }
            }
            catch (Exception)
            {
            }
        }

        // Ezan vakti sayacı timer'ını başlat
        private void InitializeCountdownTimer()
        {
            // Each 1 s tick goes through GetNextPrayerTimeAsync and so through
            // GetTodayPrayerTimingsAsync every second.
            countdownTimer = new Timer();
            countdownTimer.Interval = 1000;
            countdownTimer.Tick += async (s, e) => await UpdateCountdownDisplayAsync();
            countdownTimer.Start();
        }

        // Ezan vakti sayacını güncelle
        private async Task UpdateCountdownDisplayAsync()
        {
            try
            {
                var lblText = FindControlByName("lblCountdownText") as Label;
                var lblTimer = FindControlByName("lblCountdownTimer") as Label;

                if (lblText == null || lblTimer == null) return;

                // Günlük vakitleri al
                var nextPrayer = await GetNextPrayerTimeAsync();

                // With no district or no fetched times, the placeholders show in gray instead of a
                // stale countdown.
                if (nextPrayer == null)
                {
                    lblText.Text = "⏰  " + "NoPrayerInfo".Localized();
                    lblTimer.Text = "--:--:--";
                    lblTimer.ForeColor = Color.FromArgb(100, 100, 110);
                    return;
                }

                // DateTime.Now is read again here, after the next prayer was chosen, so the
                // difference can reach zero if that moment passes in between.
                TimeSpan timeRemaining = nextPrayer.Value.time - DateTime.Now;

                // Zero or less shows the green "prayer time" state. Otherwise the color turns red
                // at 5 minutes or less and orange at 15 minutes or less.
                if (timeRemaining.TotalSeconds > 0)
                {
                    // Kalan süreyi göster
                    int hours = (int)timeRemaining.TotalHours;
                    // Hours come from TotalHours, while minutes and seconds are components; 1 h 5
                    // min 30 s displays as "01:05:30".
                    int minutes = timeRemaining.Minutes;
                    int seconds = timeRemaining.Seconds;

                    lblText.Text = $"⏰  {nextPrayer.Value.name} " + "TimeRemaining".Localized();
                    lblTimer.Text = $"{hours:D2}:{minutes:D2}:{seconds:D2}";

                    // Zaman azaldıkça renk değiştir
                    if (timeRemaining.TotalMinutes <= 5)
                        lblTimer.ForeColor = Color.FromArgb(255, 68, 68); // Kırmızı
                    else if (timeRemaining.TotalMinutes <= 15)
                        lblTimer.ForeColor = Color.FromArgb(255, 140, 0); // Turuncu
                    else
                        lblTimer.ForeColor = Color.FromArgb(50, 50, 60); // Default
                }
                else
                {
                    // Ezan vakti geldi
                    lblText.Text = $"✓  {nextPrayer.Value.name} " + "PrayerTime".Localized();
                    lblTimer.Text = "00:00:00";
                    lblTimer.ForeColor = Color.FromArgb(34, 139, 34); // Açık yeşil
                }
            }
            catch (Exception)
            {
            }
        }

        // Bir sonraki vakti bul
        private async Task<(string name, DateTime time)?> GetNextPrayerTimeAsync()
        {
            try
            {
                // With no district selected, null is returned and the countdown shows its
                // placeholders.
                if (string.IsNullOrEmpty(Settings.Default.SelectedIlceID))
                    return null;

                var newTimings = await GetTodayPrayerTimingsAsync();
                if (newTimings == null) return null;

                DateTime now = DateTime.Now;
                DateTime today = now.Date;

                DateTime[] prayerTimes = new[]
                {
                    ParsePrayerTime(today, newTimings.Imsak),
                    ParsePrayerTime(today, newTimings.Gunes),
                    ParsePrayerTime(today, newTimings.Ogle),
                    ParsePrayerTime(today, newTimings.Ikindi),
                    ParsePrayerTime(today, newTimings.Aksam),
                    ParsePrayerTime(today, newTimings.Yatsi)
                };

                // Names line up by index with prayerTimes. When every time today has passed,
                // today's Imsak plus one day stands for tomorrow's Fajr.
                string[] prayerNames = new[] { 
                    "Fajr".Localized(), "Sunrise".Localized(), "Dhuhr".Localized(), 
                    "Asr".Localized(), "Maghrib".Localized(), "Isha".Localized() 
                };

                // Bir sonraki vakti bul
                for (int i = 0; i < prayerTimes.Length; i++)
                {
                    // A strict comparison, so a time equal to now counts as already passed and the
                    // next one is chosen.
                    if (prayerTimes[i] > now)
                    {
                        return (prayerNames[i], prayerTimes[i]);
                    }
                }

                // Eğer bugünün tüm vakitleri geçtiyse, yarının Fajr'ı
                return (prayerNames[0], prayerTimes[0].AddDays(1));
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region Helper Methods

        // Yeni API'den günlük vakitleri al
        private async Task<NamazVaktiApp.Core.Models.New.VakitGun> GetTodayPrayerTimingsAsync()
        {
            const int maxRetries = 3;
            int delayMs = 1000;

            // Up to three attempts. A null result also retries, waiting 1 s, 2 s and then 4 s, so
            // three null results take about 7 s before null is returned. An exception on the third
            // attempt shows the error box, unless one was shown since the last success, and
            // returns at once, without the last delay.
            for (int retry = 0; retry < maxRetries; retry++)
            {
                try
                {
                    // Checked on each attempt, so clearing the district during the retry delays
                    // stops further attempts.
                    if (string.IsNullOrEmpty(Settings.Default.SelectedIlceID))
                        return null;

                    // Both the district ID and the district name from settings go to the service.
                    var times = await _newService.GetTodayAsync(
                        Settings.Default.SelectedIlceID,
                        Settings.Default.SelectedIlceAdi);

                    if (times != null)
                    {
                        // A success re-arms the error box, so a later outage can show a new one.
                        _apiErrorShown = false;
                        return times;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions on the first two attempts fall through to the delay and retry
                    // without a message.
                    if (retry == maxRetries - 1)
                    {
                        // The countdown calls this every second: one box stands for an outage
                        // until a fetch succeeds again.
                        if (_apiErrorShown) return null;
                        _apiErrorShown = true;
                        // The localized text holds a literal backslash-n, which becomes a real
                        // line break before display.
                        ModernMessageBox.Show(
                            string.Format("ApiConnectionError".Localized(), ex.Message).Replace("\\n", Environment.NewLine),
                            "ConnectionErrorTitle".Localized(),
                            NamazVakti.UI.Components.ModernMessageBoxButtons.OK,
                            NamazVakti.UI.Components.ModernMessageBoxIcon.Error);
                        return null;
                    }
                }

                // Reached after a null result or an exception on an earlier attempt; delayMs goes
                // from 1000 to 2000 to 4000.
                await Task.Delay(delayMs);
                delayMs *= 2;
            }

            return null;
        }

        // Parse time string to DateTime
        private DateTime ParsePrayerTime(DateTime date, string timeStr)
        {
            try
            {
                // An empty string yields midnight of the date, which is always earlier than now,
                // so that time counts as passed all day.
                if (string.IsNullOrEmpty(timeStr)) return date;
                // Text from the first "(" onward is dropped; "05:42" becomes 05:42:00 on the date,
                // and an unparsable or out-of-range part falls back to midnight.
                string cleanTime = timeStr.Split('(')[0].Trim();
                var timeParts = cleanTime.Split(':');
                if (timeParts.Length >= 2)
                {
                    int hour = int.Parse(timeParts[0]);
                    int minute = int.Parse(timeParts[1]);
                    return new DateTime(date.Year, date.Month, date.Day, hour, minute, 0);
                }
                return date;
            }
            catch
            {
                return date;
            }
        }

        // Kontrol etme
        private Control FindControlByName(string name)
        {
            // Pages are searched in tab order, each depth-first, and the first control with a
            // matching name is returned.
            foreach (TabPage tab in tabControl.TabPages)
            {
                Control c = FindControlRecursive(tab, name);
                if (c != null)
                    return c;
            }
            return null;
        }

        private Control FindControlRecursive(Control parent, string name)
        {
            // The parent is tested before its children, so a tab page itself can match.
            if (parent.Name == name) return parent;
            
            foreach (Control child in parent.Controls)
            {
                Control found = FindControlRecursive(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        #endregion

        #region Form Handlers
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Guards against re-entry while the radio buttons and combo boxes below are changed.
            if (_loading) return;

            _loading = true;
            try
            {

                // Dil Seçim RadioButtonlarını Manuel Güncelle
                var radioTr = FindRadioButton("radioTurkish");
                var radioEn = FindRadioButton("radioEnglish");
                string currentLang = LocalizationManager.CurrentLanguage;
                
                // Only "tr" and "en" check a button; any other language leaves both unchecked.
                if (radioTr != null) radioTr.Checked = (currentLang == "tr");
                if (radioEn != null) radioEn.Checked = (currentLang == "en");

                // Çift Tıklama Aksiyonlarını Manuel Güncelle (RadioButton grubu olduğu için isimlerine göre)
                var radioDashboard = FindRadioButton("radioDashboard");
                var radioCalendar = FindRadioButton("radioCalendar");
                var radioSettings = FindRadioButton("radioSettings");
                var radioNothing = FindRadioButton("radioNothing");

                // A null setting counts as OpenDashboard; all four are cleared first, so an
                // unknown value leaves none checked.
                string currentDblClick = Settings.Default.DoubleClickAction ?? "OpenDashboard";

                if (radioDashboard != null) radioDashboard.Checked = false;
                if (radioCalendar != null) radioCalendar.Checked = false;
                if (radioSettings != null) radioSettings.Checked = false;
                if (radioNothing != null) radioNothing.Checked = false;

                switch (currentDblClick)
                {
                    case "OpenDashboard": if (radioDashboard != null) radioDashboard.Checked = true; break;
                    case "OpenCalendar": if (radioCalendar != null) radioCalendar.Checked = true; break;
                    case "OpenSettings": if (radioSettings != null) radioSettings.Checked = true; break;
                    case "DoNothing": if (radioNothing != null) radioNothing.Checked = true; break;
                }

                // Konum ComboBox'larını Yeniden Doldur
                RefreshLocationComboBoxes();

                // Tüm UI metinlerini güncelle
                UpdateAllTexts();
            }
            finally
            {
                // Runs even if the body throws; the calendar reload and repaint follow after the
                // flag is cleared.
                _loading = false;
                if (dgvCalendar != null) LoadMonthlyCalendar();
                // Invalidate(true) marks every child for repaint, and Update paints them now
                // instead of at the next idle moment.
                this.Invalidate(true);
                this.Update();
            }
        }

        /// <summary>
        /// Selections are saved first because Items.Clear drops them; they are restored by ID after
        /// the refill.
        /// </summary>
        private void RefreshLocationComboBoxes()
        {
            var selectedUlke = cmbUlke.SelectedItem as NamazVaktiApp.Core.Models.New.UlkeResponse;
            var selectedSehir = cmbSehir.SelectedItem as NamazVaktiApp.Core.Models.New.SehirResponse;
            var selectedIlce = cmbIlce.SelectedItem as NamazVaktiApp.Core.Models.New.IlceResponse;

            // Ülkeleri güncelle
            if (ulkeler != null && ulkeler.Count > 0)
            {
                // The selection handler is removed during the refill so clearing and reselecting
                // does not trigger it. Removing Format before adding it leaves exactly one
                // subscription.
                cmbUlke.SelectedIndexChanged -= CmbUlke_SelectedIndexChanged;
                cmbUlke.Format -= CmbUlke_Format;
                cmbUlke.Format += CmbUlke_Format;
                
                cmbUlke.BeginUpdate();
                cmbUlke.Items.Clear();
                // Items are sorted by their localized name for the current language, so the order
                // can change when the language changes.
                foreach (var u in ulkeler.OrderBy(u => u.GetLocalizedName())) cmbUlke.Items.Add(u);
                if (selectedUlke != null)
                {
                    // Matching by ID finds the saved selection even when it is a different object
                    // from the list entry.
                    var match = ulkeler.FirstOrDefault(u => u.UlkeID == selectedUlke.UlkeID);
                    if (match != null) cmbUlke.SelectedItem = match;
                }
                cmbUlke.EndUpdate();
                
                cmbUlke.SelectedIndexChanged += CmbUlke_SelectedIndexChanged;
            }

            // Şehirleri güncelle
            if (sehirler != null && sehirler.Count > 0)
            {
                cmbSehir.SelectedIndexChanged -= CmbSehir_SelectedIndexChanged;
                cmbSehir.Format -= CmbSehir_Format;
                cmbSehir.Format += CmbSehir_Format;

                cmbSehir.BeginUpdate();
                cmbSehir.Items.Clear();
                foreach (var s in sehirler.OrderBy(s => s.GetLocalizedName())) cmbSehir.Items.Add(s);
                if (selectedSehir != null)
                {
                    var match = sehirler.FirstOrDefault(s => s.SehirID == selectedSehir.SehirID);
                    if (match != null) cmbSehir.SelectedItem = match;
                }
                cmbSehir.EndUpdate();

                cmbSehir.SelectedIndexChanged += CmbSehir_SelectedIndexChanged;
            }

            // İlçeleri güncelle
            if (ilceler != null && ilceler.Count > 0)
            {
                // Unlike the country and city boxes, its selection handler stays attached while
                // the items are refilled and reselected.
                cmbIlce.Format -= CmbIlce_Format;
                cmbIlce.Format += CmbIlce_Format;

                cmbIlce.BeginUpdate();
                cmbIlce.Items.Clear();
                foreach (var i in ilceler.OrderBy(i => i.GetLocalizedName())) cmbIlce.Items.Add(i);
                if (selectedIlce != null)
                {
                    var match = ilceler.FirstOrDefault(i => i.IlceID == selectedIlce.IlceID);
                    if (match != null) cmbIlce.SelectedItem = match;
                }
                cmbIlce.EndUpdate();
            }

            // Renderleri zorla
            cmbUlke.Refresh();
            cmbSehir.Refresh();
            cmbIlce.Refresh();
        }
        #endregion
    }
}
