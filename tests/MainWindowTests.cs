/*
 * Drives the real main window, built by Program.BuildServices, with a district saved by
 * SaveDistrict before each test. Prayer times arrive asynchronously, so each test shows the form
 * and then pumps the message loop until the labels reach the expected text. Settings are changed
 * through the window opened from the main window's right-click menu, which proves each change
 * reaches the main window at once. FindNextPrayer is also called directly with hand-made days.
 */
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using NamazVaktiApp.Core.Models.New;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;
using NamazVaktiApp.UI.Forms;
using NamazVaktiApp.Views;
using static NamazVaktiApp.Tests.TestSupport;

namespace NamazVaktiApp.Tests
{
    public class MainWindowTests : IDisposable
    {
        private readonly ServiceProvider _services = Program.BuildServices();
        /// <summary>
        /// The window is resolved on every use, and the assertions rely on each call returning the
        /// same window that was shown.
        /// </summary>
        private PrayerTimesForm Main => _services.GetRequiredService<PrayerTimesForm>();

        public MainWindowTests()
        {
            ResetState();
            SaveDistrict();
        }

        /// <summary>
        /// Disposing the provider also disposes the disposable services it created, the forms among
        /// them.
        /// </summary>
        public void Dispose() => _services.Dispose();

        [Fact]
        public void ShowsTodaysTimesOfTheSavedDistrictTheClockAndTheNextPrayer()
        {
            // Today's and tomorrow's rows are read from the same server the app queries, so the
            // expected times match whatever it serves.
            var (today, tomorrow) = StubDays("9542");
            Main.Show();
            PumpUntil(() => Times().SequenceEqual(TimesOf(today)));
            Assert.Contains("KADIKÖY", Text("lblLocation"));
            string clock = Text("lblTime");
            Assert.Matches(@"^\d\d:\d\d:\d\d$", clock);
            // Waits, with 3000 as the limit, until the clock text changes. This proves the clock
            // ticks rather than being drawn once.
            PumpUntil(() => Text("lblTime") != clock, 3000);

            var (index, time) = PrayerTimesForm.FindNextPrayer(today, tomorrow, DateTime.Now);
            // The index 0 to 5 selects one of the six localization keys, in the same order as the
            // six time labels.
            string name = "Fajr Sunrise Dhuhr Asr Maghrib Isha".Split()[index].Localized();
            var next = Regex.Match(Text("lblNextPrayer"), $"^{"NextPrayer".Localized()}: {name} {time:HH:mm} · (\\d+:\\d\\d:\\d\\d)");
            Assert.True(next.Success, Text("lblNextPrayer"));
            // The countdown shown must agree with the next prayer time minus the current time
            // within 3 seconds either way. This allows for delay while pumping and for rounding to
            // whole seconds.
            Assert.InRange((time - DateTime.Now - TimeSpan.Parse(next.Groups[1].Value)).TotalSeconds, -3, 3);
        }

        [Fact]
        public void DisplaySwitchOpacityThemeAndAlwaysOnTopChangeTheWindowAtOnce()
        {
            var settings = OpenSettings();
            var date = Find<Label>(Main, "lblDate");
            Assert.True(date.Visible);
            Find<ToggleSwitch>(settings, "swShowDate").Checked = false;
            Assert.False(date.Visible);

            Find<GroupBox>(settings, "grpOpacity").Controls.OfType<SoftOpacitySlider>().Single().Value = 60;
            // A slider value of 60 must become an Opacity of 0.6, compared to two decimals.
            Assert.Equal(0.6, Main.Opacity, 2);

            var blue = Find<Panel>(settings, "colorBtn_Blue");
            // OnClick is protected on Control, so the colour panel is clicked through reflection.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(blue, new object[] { EventArgs.Empty });
            Assert.Equal(blue.BackColor.ToArgb(), Main.MainColor.ToArgb());
            Assert.Equal(blue.BackColor.ToArgb(), Find<Label>(Main, "lblTime").ForeColor.ToArgb());

            Find<ToggleSwitch>(settings, "swAlwaysOnTop").Checked = true;
            Assert.True(Main.TopMost);
        }

        [Fact]
        public void SavingAnotherDistrictShowsItsTimes()
        {
            var expected = TimesOf(StubDays("9207").Today);
            var settings = OpenSettings();
            var sehir = Find<ComboBox>(settings, "cmbSehir");
            var ilce = Find<ComboBox>(settings, "cmbIlce");
            PumpUntil(() => ilce.Items.Count > 0);
            // Picking ANKARA starts a reload of the district list, so the code waits until
            // district 9207 is in it before selecting it.
            sehir.SelectedItem = sehir.Items.Cast<SehirResponse>().Single(c => c.SehirAdi == "ANKARA");
            PumpUntil(() => ilce.Items.Cast<IlceResponse>().Any(d => d.IlceID == "9207"));
            ilce.SelectedItem = ilce.Items.Cast<IlceResponse>().Single(d => d.IlceID == "9207");
            ((Button)typeof(SettingsForm).GetField("btnSave", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings)).PerformClick();

            PumpUntil(() => Times().SequenceEqual(expected));
            Assert.Contains("ÇANKAYA", Text("lblLocation"));
        }

        [Fact]
        public void AfterYatsiTheNextPrayerIsTomorrowsImsak()
        {
            var today = new VakitGun { Imsak = "05:00", Gunes = "06:30", Ogle = "12:30", Ikindi = "15:30", Aksam = "18:00", Yatsi = "19:30" };
            var day = new DateTime(2025, 3, 10);
            // At 19:00 with Yatsi at 19:30, the next prayer is index 5 at 19:30 the same day.
            Assert.Equal((5, day.AddHours(19.5)), PrayerTimesForm.FindNextPrayer(today, null, day.AddHours(19)));
            // At 21:00, after Yatsi, the next prayer is tomorrow's Imsak. 05:02 is 302 minutes
            // past midnight of the next day.
            Assert.Equal((0, day.AddDays(1).AddMinutes(302)), PrayerTimesForm.FindNextPrayer(today, new VakitGun { Imsak = "05:02" }, day.AddHours(21)));
            // With no row for tomorrow, today's Imsak of 05:00 is used on the next day.
            Assert.Equal((0, day.AddDays(1).AddHours(5)), PrayerTimesForm.FindNextPrayer(today, null, day.AddHours(21)));
        }

        // The settings window from the main window's right-click menu, its saved values put in.
        private SettingsForm OpenSettings()
        {
            Main.Show();
            // Waits until the first time label leaves "--:--", so the window has loaded before its
            // menu is used.
            PumpUntil(() => Text("lblPrayerTime0") != "--:--");
            Main.ContextMenuStrip.Items["menuSettings"].PerformClick();
            PumpUntil(() => Application.OpenForms.OfType<SettingsForm>().Any(f => f.Visible));
            // Gives the settings window a further 200 ms after it becomes visible, before any of
            // its controls are touched.
            Pump(200);
            return Application.OpenForms.OfType<SettingsForm>().Single();
        }

        private static (VakitGun Today, VakitGun Tomorrow) StubDays(string ilceID)
        {
            using var http = new HttpClient();
            // .Result blocks the test thread until the server answers.
            var days = JsonSerializer.Deserialize<List<VakitGun>>(http.GetStringAsync(StubUrl + "api/vakitler/" + ilceID).Result);
            // Days are matched by their dd.MM.yyyy key in the invariant culture. Single throws if
            // the served month lacks that day or repeats it.
            VakitGun Day(int n) => days.Single(v => v.MiladiTarihKisa == DateTime.Today.AddDays(n).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            return (Day(0), Day(1));
        }

        private static string[] TimesOf(VakitGun d) => new[] { d.Imsak, d.Gunes, d.Ogle, d.Ikindi, d.Aksam, d.Yatsi };

        private string[] Times() => Enumerable.Range(0, 6).Select(i => Text("lblPrayerTime" + i)).ToArray();

        private string Text(string label) => Find<Label>(Main, label).Text;
    }
}
