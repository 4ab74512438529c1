/*
 * Shows the clock, the date, the place, today's six times and a countdown to the next one, and
 * opens the settings window from a right-click menu. The constructor builds the labels, applies
 * the settings and hooks Load, which fetches today and tomorrow and only then starts a one-second
 * timer. Each Tick redraws the clock and the countdown and, once the calendar date moves past the
 * loaded date, loads the times again. Changes made in the settings window come back through
 * OnSettingsChanged, which re-reads the settings and reloads only when the district changed.
 * FindNextPrayer is static and works only on the days and time it is given.
 */
using System.Globalization;
using NamazVaktiApp.Core.Models.New;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Forms;

namespace NamazVaktiApp.Views
{
    /// <summary>
    /// The main window: clock, date, location, today's six times and the time left to the next one.
    /// Its right-click menu leads to the settings window.
    /// </summary>
    public class PrayerTimesForm : Form
    {
        /// <summary>
        /// Display keys in the same order as the six times that TimesOf and ShowPrayerTable build,
        /// so one index serves both.
        /// </summary>
        private static readonly string[] PrayerKeys = { "Fajr", "Sunrise", "Dhuhr", "Asr", "Maghrib", "Isha" };

        private readonly NewPrayerTimeService _service;
        private readonly System.Windows.Forms.Timer _clockTimer = new() { Interval = 1000 };
        private readonly Label lblTime, lblDate, lblLocation, lblNextPrayer, lblStatus;
        private readonly TableLayoutPanel prayerTable;
        private readonly Label[] _nameLabels = new Label[6], _timeLabels = new Label[6];

        private VakitGun? _today, _tomorrow;
        /// <summary>
        /// The day and the district the current times belong to. Tick and OnSettingsChanged compare
        /// against these to decide whether to reload.
        /// </summary>
        private DateTime _loadedDate;
        private string _loadedIlceID;
        private SettingsForm? _settingsForm;

        /// <summary>
        /// Colour of the clock, the countdown and the next time's row, applied by InvalidateUI.
        /// </summary>
        public Color MainColor { get; set; }

        public PrayerTimesForm(NewPrayerTimeService service)
        {
            _service = service;
            Text = "AppTitle".Localized();
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                Padding = new Padding(16),
                MinimumSize = new Size(300, 0)
            };
            lblTime = NewLabel("lblTime", 26f, FontStyle.Bold);
            lblDate = NewLabel("lblDate", 10f, FontStyle.Regular);
            lblLocation = NewLabel("lblLocation", 10f, FontStyle.Italic);
            prayerTable = new TableLayoutPanel { Name = "prayerTable", ColumnCount = 2, AutoSize = true, Margin = new Padding(0, 10, 0, 10) };
            for (int i = 0; i < 6; i++)
            {
                _nameLabels[i] = NewLabel("lblPrayerName" + i, 11f, FontStyle.Regular);
                _timeLabels[i] = NewLabel("lblPrayerTime" + i, 11f, FontStyle.Bold);
                // The minimum width makes the time column start at the same place whatever the
                // names are.
                _nameLabels[i].MinimumSize = new Size(150, 0);
                prayerTable.Controls.Add(_nameLabels[i], 0, i);
                prayerTable.Controls.Add(_timeLabels[i], 1, i);
            }
            lblNextPrayer = NewLabel("lblNextPrayer", 11f, FontStyle.Bold);
            lblStatus = NewLabel("lblStatus", 9f, FontStyle.Italic);
            lblStatus.ForeColor = Color.FromArgb(200, 60, 60);
            lblStatus.Visible = false;
            layout.Controls.AddRange(new Control[] { lblTime, lblDate, lblLocation, prayerTable, lblNextPrayer, lblStatus });
            Controls.Add(layout);

            var menu = new ContextMenuStrip();
            // The items get Names so ReadSettings can relabel them through Items by name.
            menu.Items.Add(new ToolStripMenuItem("TraySettings".Localized(), null, (s, e) => OpenSettings()) { Name = "menuSettings" });
            menu.Items.Add(new ToolStripMenuItem("TrayExit".Localized(), null, (s, e) => Close()) { Name = "menuExit" });
            ContextMenuStrip = menu;
            // Every nested control gets the menu too, so right-clicking on a label also opens it.
            foreach (Control c in GetAll(this)) c.ContextMenuStrip = menu;

            // Runs after the menu is assigned because it relabels the menu items.
            ReadSettings();
            _clockTimer.Tick += (s, e) => Tick();
            // The timer starts only after the first load, so the first Tick already has times to
            // show.
            Load += async (s, e) =>
            {
                await LoadTimesAsync();
                _clockTimer.Start();
            };
            FormClosed += (s, e) =>
            {
                _clockTimer.Stop();
                // Closing this window ends the whole application.
                Application.Exit();
            };
        }

        /// <summary>Repaints everything drawn in MainColor.</summary>
        public void InvalidateUI()
        {
            lblTime.ForeColor = MainColor;
            lblNextPrayer.ForeColor = MainColor;
            // Rebuilds the table so the next time's row takes the new colour.
            ShowPrayerTable();
            Invalidate(true);
        }

        /// <summary>
        /// The first of today's six times still ahead of now; after Yatsı, tomorrow's İmsak (today's
        /// İmsak a day later when tomorrow is not known).
        /// </summary>
        public static (int Index, DateTime Time) FindNextPrayer(VakitGun today, VakitGun? tomorrow, DateTime now)
        {
            // Take today's times as 05:12, 06:40, 13:05, 16:20, 19:30 and 20:50. At 17:00 the loop
            // returns index 4 at 19:30. The comparison is strict, so at exactly 19:30 it moves on
            // to index 5.
            var times = TimesOf(today, now.Date);
            for (int i = 0; i < times.Length; i++)
                if (times[i] > now) return (i, times[i]);

            // At 23:00 every time has passed, so the result is index 0 at tomorrow's first time.
            DateTime nextImsak = tomorrow != null ? TimesOf(tomorrow, now.Date.AddDays(1))[0] : times[0].AddDays(1);
            return (0, nextImsak);
        }

        private static DateTime[] TimesOf(VakitGun day, DateTime date)
        {
            // Each "HH:mm" string is placed on the given date. A string that does not parse
            // becomes midnight of that date.
            return new[] { day.Imsak, day.Gunes, day.Ogle, day.Ikindi, day.Aksam, day.Yatsi }
                .Select(t => DateTime.TryParseExact(t, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                    ? date.Add(time.TimeOfDay) : date)
                .ToArray();
        }

        private async Task LoadTimesAsync()
        {
            // The date and district are recorded before the awaits, so ticks during the load do
            // not start another load.
            _loadedDate = DateTime.Today;
            _loadedIlceID = Settings.Default.SelectedIlceID;
            try
            {
                _today = await _service.GetTodayAsync(_loadedIlceID, Settings.Default.SelectedIlceAdi);
                // Both calls share one try, so a failure in either clears both days and the table
                // shows dashes.
                _tomorrow = await _service.GetTomorrowAsync(_loadedIlceID, Settings.Default.SelectedIlceAdi);
            }
            catch (Exception ex)
            {
                StartupLog.Write($"Prayer times could not be loaded: {ex.Message}");
                _today = _tomorrow = null;
            }
            // The form may have closed during the awaits.
            if (IsDisposed) return;

            // The error text is set every time but is shown only when today's times are missing.
            lblStatus.Text = "PrayerTimesLoadError".Localized();
            lblStatus.Visible = _today == null;
            ShowLocation();
            ShowPrayerTable();
            Tick();
        }

        private void Tick()
        {
            var now = DateTime.Now;
            // _loadedDate is default only before the first load starts, and in that case no reload
            // is triggered.
            if (now.Date != _loadedDate && _loadedDate != default)
            {
                // The reload runs without being awaited. It ends with its own Tick, so this one
                // stops here.
                _ = LoadTimesAsync();
                return;
            }
            // Clock and date use the culture of the current language, which decides the month and
            // weekday names.
            var culture = new CultureInfo(LocalizationManager.CurrentLanguage);
            lblTime.Text = now.ToString("HH:mm:ss", culture);
            lblDate.Text = now.ToString("d MMMM yyyy, dddd", culture);
            ShowNextPrayer(now);
        }

        private void ShowLocation()
        {
            // Same English-name rule as GetDashboardCityName in the settings window.
            var city = LocalizationManager.CurrentLanguage != "tr" && !string.IsNullOrEmpty(Settings.Default.SelectedSehirAdiEn)
                ? Settings.Default.SelectedSehirAdiEn : Settings.Default.SelectedSehirAdi;
            lblLocation.Text = $"📍 {Settings.Default.SelectedIlceAdi}, {city}";
        }

        private void ShowPrayerTable()
        {
            // -1 when no times are loaded, so no row is highlighted.
            int next = _today != null ? FindNextPrayer(_today, _tomorrow, DateTime.Now).Index : -1;
            var times = _today == null ? null : new[] { _today.Imsak, _today.Gunes, _today.Ogle, _today.Ikindi, _today.Aksam, _today.Yatsi };
            for (int i = 0; i < 6; i++)
            {
                _nameLabels[i].Text = PrayerKeys[i].Localized();
                // A missing day, or a null time string, shows --:--.
                _timeLabels[i].Text = times?[i] ?? "--:--";
                _nameLabels[i].ForeColor = _timeLabels[i].ForeColor = i == next ? MainColor : Color.FromArgb(50, 50, 60);
            }
        }

        private void ShowNextPrayer(DateTime now)
        {
            if (_today == null)
            {
                lblNextPrayer.Text = "";
                return;
            }
            var (index, time) = FindNextPrayer(_today, _tomorrow, now);
            // Hours come from TotalHours so they do not wrap at a day. At 23:00 with the next time
            // at 05:12, left is 6:12:00 and is shown as 06:12:00.
            var left = time - now;
            lblNextPrayer.Text = $"{"NextPrayer".Localized()}: {PrayerKeys[index].Localized()} {time:HH:mm} · " +
                                 $"{(int)left.TotalHours:D2}:{left.Minutes:D2}:{left.Seconds:D2} {"TimeRemaining".Localized()}";
        }

        /// <summary>Display switches, opacity, always-on-top and theme from the settings.</summary>
        private void ReadSettings()
        {
            lblTime.Visible = Settings.Default.ShowTime;
            lblDate.Visible = Settings.Default.ShowDate;
            lblLocation.Visible = Settings.Default.ShowLocation;
            prayerTable.Visible = Settings.Default.ShowPrayerTable;
            lblNextPrayer.Visible = Settings.Default.ShowNextPrayer;
            Opacity = Settings.Default.Opacity;
            TopMost = Settings.Default.AlwaysOnTop;
            MainColor = ColorHelper.LoadSavedThemeColor();
            Text = "AppTitle".Localized();
            ContextMenuStrip.Items["menuSettings"].Text = "TraySettings".Localized();
            ContextMenuStrip.Items["menuExit"].Text = "TrayExit".Localized();
            InvalidateUI();
        }

        private void OpenSettings()
        {
            // Only one settings window exists at a time; a second request brings the open one to
            // the front.
            if (_settingsForm != null && !_settingsForm.IsDisposed)
            {
                _settingsForm.Activate();
                return;
            }
            // The opacity callback lets the settings window set this window's Opacity directly.
            // OnSettingsChanged is passed as the change callback.
            _settingsForm = new SettingsForm(_service, false, opacity => Opacity = opacity, OnSettingsChanged);
            _settingsForm.Show(this);
        }

        private void OnSettingsChanged()
        {
            ReadSettings();
            ShowLocation();
            Tick();
            // Times are fetched again only when the saved district differs from the one that was
            // loaded.
            if (Settings.Default.SelectedIlceID != _loadedIlceID)
                _ = LoadTimesAsync();
        }

        private static Label NewLabel(string name, float size, FontStyle style) => new Label
        {
            Name = name,
            AutoSize = true,
            Font = new Font("Segoe UI", size, style),
            ForeColor = Color.FromArgb(50, 50, 60)
        };

        /// <summary>
        /// Walks depth-first, listing each control before its own children. For this form it yields
        /// the layout, then the labels, with the table followed by its twelve labels.
        /// </summary>
        private static IEnumerable<Control> GetAll(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => GetAll(c).Prepend(c));
    }
}
