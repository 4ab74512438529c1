/*
 * Starts the program from its service container and follows which windows open with and without a
 * saved district. It then checks smaller pieces that startup relies on: the banner, the color
 * fade, the atomic file with its backup and settings persistence. SettingsWatcher acts on each
 * settings window from a timer, so it also works inside modal loops, while DialogAnswerer answers
 * the retry prompt and records its captions. ResetState runs before each test so saved settings do
 * not leak between them.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using NamazVaktiApp.Core.Models.New;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Forms;
using NamazVaktiApp.UI.UIComponents;
using NamazVaktiApp.Views;
using static NamazVaktiApp.Tests.TestSupport;

namespace NamazVaktiApp.Tests
{
    public class StartupTests
    {
        public StartupTests() => ResetState();

        [Fact]
        public void WithSavedDistrictTheMainWindowOpensStraightAway()
        {
            // A saved district lets the startup window hand over to the main window without asking
            // for settings.
            SaveDistrict();
            using var services = Program.BuildServices();
            var startup = services.GetRequiredService<StartupForm>();
            startup.Show();

            var main = services.GetRequiredService<PrayerTimesForm>();
            PumpUntil(() => main.Visible && !startup.Visible);
            Assert.Empty(Application.OpenForms.OfType<SettingsForm>());
            // Waits until the first prayer time label has left its placeholder, which shows the
            // times were loaded.
            PumpUntil(() => Find<Label>(main, "lblPrayerTime0").Text != "--:--");
        }

        [Fact]
        public void WithoutDistrictSettingsOpensOnAppearanceAndClosingItAsksToRetry()
        {
            // Yes: settings again; a district saved there shows the main window.
            using (var services = Program.BuildServices())
            using (var yes = new DialogAnswerer(DialogResult.Yes))
            using (var watcher = new SettingsWatcher(f => { if (yes.Captions.Count == 0) f.Close(); else SaveIn(f, "KADIKÖY"); }))
            {
                // The first settings window is closed while no prompt has been answered yet; after
                // Yes, the second one gets a district picked and saved.
                services.GetRequiredService<StartupForm>().Show();
                PumpUntil(() => services.GetRequiredService<PrayerTimesForm>().Visible);
                // Only one retry prompt appears, and both settings windows opened on the
                // appearance tab.
                Assert.Equal(new[] { "LocationRequiredTitle".Localized() }, yes.Captions);
                Assert.Equal(new[] { "TabAppearance".Localized(), "TabAppearance".Localized() }, watcher.Tabs);
                // The district picked in SaveIn is now the saved one.
                Assert.Equal("9542", Settings.Default.SelectedIlceID);
            }

            // No: the program ends; Application.Exit closes every window.
            ResetState();
            using (var services = Program.BuildServices())
            using (var no = new DialogAnswerer(DialogResult.No))
            using (var watcher = new SettingsWatcher(f => f.Close()))
            {
                var startup = services.GetRequiredService<StartupForm>();
                startup.Show();
                // Answering No disposes the startup window, which ends the wait.
                PumpUntil(() => startup.IsDisposed);
                Assert.Single(no.Captions);
                Assert.Single(watcher.Tabs);
                Assert.Empty(Application.OpenForms);
            }
        }

        [Fact]
        public void BannerAndColorFadeRunWithTheSettingsTheyRead()
        {
            Settings.Default.BannerDuration = 1;
            using var banner = new NotificationBanner();
            banner.ShowMessage("İkindi");
            // With a one-second duration, the banner must fade fully in and then hide, each within
            // 3000 ms.
            PumpUntil(() => banner.Visible && banner.Opacity >= 1.0, 3000);
            PumpUntil(() => !banner.Visible, 3000);

            var label = new Label();
            new ColorFadeHelper(label).FadeTo(ColorHelper.LoadSavedThemeColor(), 100);
            // The fade must end on the saved theme color, compared as ARGB with the setting.
            PumpUntil(() => label.ForeColor.ToArgb() == Settings.Default.ThemeColor, 3000);
        }

        [Fact]
        public void SafeFileKeepsThePreviousCopyAndRecoversFromIt()
        {
            string path = Path.Combine(AppData, "sub", "data.txt");
            // The parser maps "null" to null, text starting with ok to itself and anything else to
            // a FormatException, which gives the three failure kinds tested below.
            Func<string, string?> parse = text => text == "null" ? null : text.StartsWith("ok") ? text : throw new FormatException();
            SafeFile.WriteAllTextAtomic(path, "ok 1");
            SafeFile.WriteAllTextAtomic(path, "ok 2");
            // The second write keeps the first text as the previous copy, and the recovery below
            // falls back to it.
            Assert.Equal("ok 2", SafeFile.ReadWithRecovery(path, parse));
            // No temporary file remains after an atomic write.
            Assert.False(File.Exists(path + ".tmp"));

            foreach (var broken in new[] { "null", "garbage", null }) // parses to null, throws, missing
            {
                if (broken == null) File.Delete(path); else File.WriteAllText(path, broken);
                // Each broken main file falls back to the previous copy, ok 1.
                Assert.Equal("ok 1", SafeFile.ReadWithRecovery(path, parse));
            }
            File.WriteAllText(path + ".bak", "garbage");
            // With both copies broken, the read gives null rather than throwing.
            Assert.Null(SafeFile.ReadWithRecovery(path, parse));
        }

        [Fact]
        public void SettingsSurviveSaveAndReload()
        {
            Settings.Default.ThemeColorR = 13;
            Settings.Default.ThemeColorG = 110;
            Settings.Default.ThemeColorB = 253;
            Settings.Default.SelectedIlceID = "9206";
            Settings.Default.Opacity = 0.75;
            Settings.Default.Save();

            var reread = new Settings();
            // ThemeColor is built from the three saved components.
            Assert.Equal(Color.FromArgb(13, 110, 253).ToArgb(), reread.ThemeColor);
            Assert.Equal(0.75, reread.Opacity);
            Assert.True(reread.HasLocationSelected());
            Assert.Equal(("tr", "abdulbasit"), (reread.Language, reread.SelectedReciter)); // never assigned
        }

        // Picks Türkiye › İstanbul › the district and presses Save.
        private static void SaveIn(SettingsForm form, string district)
        {
            void Pick<T>(string name, Func<T, bool> which)
            {
                var box = Find<ComboBox>(form, name);
                // The box fills only after loading, so pumping waits for items before one is
                // picked.
                PumpUntil(() => box.Items.Count > 0);
                box.SelectedItem = box.Items.Cast<T>().Single(which);
            }
            Pick<UlkeResponse>("cmbUlke", u => u.UlkeID == "2");
            Pick<SehirResponse>("cmbSehir", s => s.SehirID == "539");
            Pick<IlceResponse>("cmbIlce", i => i.IlceAdi == district);
            ((Button)typeof(SettingsForm).GetField("btnSave", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).PerformClick();
        }

        // Acts on each settings window as it shows (noting its tab), from a timer, so also inside
        // ShowDialog's loop. A failure closes the window; Dispose throws it.
        private sealed class SettingsWatcher : IDisposable
        {
            private readonly System.Windows.Forms.Timer _timer = new() { Interval = 50 };
            private readonly List<Form> _seen = new();
            private Exception? _failure;
            public List<string> Tabs { get; } = new();

            public SettingsWatcher(Action<SettingsForm> act)
            {
                _timer.Tick += (s, e) =>
                {
                    // Only visible settings windows not yet handled count, so each window is acted
                    // on once.
                    var form = Application.OpenForms.OfType<SettingsForm>().FirstOrDefault(f => f.Visible && !_seen.Contains(f));
                    if (form == null) return;
                    _seen.Add(form);
                    // The timer stops while the window is handled, since Pump and act run messages
                    // and a tick could otherwise re-enter.
                    _timer.Stop();
                    Pump(100);
                    // The tab in front is noted before act can change it.
                    Tabs.Add(form.Controls.OfType<TabControl>().Single().SelectedTab.Text);
                    // Only the first failure is kept, and closing the window lets startup go on
                    // instead of waiting on it.
                    try { act(form); }
                    catch (Exception ex) { _failure ??= ex; form.Close(); }
                    _timer.Start();
                };
                _timer.Start();
            }

            public void Dispose()
            {
                _timer.Dispose();
                // Throwing here raises the timer's failure at the end of the using block.
                if (_failure != null) throw new Exception("Acting on the settings window failed", _failure);
            }
        }
    }
}
