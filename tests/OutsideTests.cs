/*
 * Exercises the code that calls outside services against the server at StubUrl: weather, update
 * checks and recitation downloads. Update tests change the version.json that the server returns by
 * posting a new document to it. The first Serve in a test saves the text that was served before,
 * and Dispose posts it back, so later tests see the original. The constructor resets state and
 * deletes the downloaded Quran audio folder, so every download test starts empty. Reflection is
 * used to age the weather cache and to redirect the reciters' base address.
 */
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using NamazVaktiApp.Core.Models;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;

namespace NamazVaktiApp.Tests
{
    public class OutsideTests : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly string VersionUrl = TestSupport.StubUrl + "version.json";
        private static readonly Version Current = VersionChecker.CurrentVersion;
        /// <summary>
        /// A major version one above the running app, so it is always newer. For example, a current
        /// version of 1.4.0 gives "2.2.3".
        /// </summary>
        private static readonly string Newer = new Version(Current.Major + 1, 2, 3).ToString();
        /// <summary>
        /// The downloads land in a subfolder of this folder named after the reciter, as the
        /// assertions on alafasy/003.mp3 show.
        /// </summary>
        private static readonly string Quran = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NamazVaktiApp", "Audio", "quran");
        private string? _servedBefore;

        public OutsideTests()
        {
            TestSupport.ResetState();
            if (Directory.Exists(Quran)) Directory.Delete(Quran, true);
        }

        public void Dispose() { if (_servedBefore != null) Post(_servedBefore); }

        private void Serve(object doc)
        {
            // ??= stores only the first served text. Several Serve calls in one test therefore
            // still restore the version.json from before that test.
            _servedBefore ??= Http.GetStringAsync(VersionUrl).GetAwaiter().GetResult();
            Post(JsonSerializer.Serialize(doc));
        }

        /// <summary>
        /// Blocks on the post and throws if the server refuses the document, so the test fails at
        /// once.
        /// </summary>
        private static void Post(string json) =>
            Http.PostAsync(VersionUrl, new StringContent(json, Encoding.UTF8, "application/json")).GetAwaiter().GetResult().EnsureSuccessStatusCode();

        private static UpdateInfo Info(string v, bool mandatory = false) =>
            new UpdateInfo { LatestVersion = Version.Parse(v), IsMandatory = mandatory };

        [Fact]
        public async Task WeatherComesByCityAndByCoordinatesAndAFailureGivesNull()
        {
            TestSupport.SaveDistrict();
            var istanbul = await new WeatherService().GetWeatherAsync("İSTANBUL");
            // Under the default language the description comes in Turkish. After SetLanguage("en")
            // the same service answers in English.
            Assert.Equal((18.0, "parçalı bulutlu", "☁️"), (istanbul.Temperature, istanbul.Description, istanbul.Icon));

            LocalizationManager.SetLanguage("en", false);
            var ankara = await new WeatherService().GetWeatherAsync(39.9334, 32.8597);
            Assert.Equal((13.0, "clear sky", "☀️"), (ankara.Temperature, ankara.Description, ankara.Icon));

            // An unknown city, or the coordinates 0,0, make the service return null instead of
            // throwing.
            Assert.Null(await new WeatherService().GetWeatherAsync("ATLANTİS"));
            Assert.Null(await new WeatherService().GetWeatherAsync(0.0, 0.0));
        }

        [Fact]
        public async Task WeatherIsReusedForThirtyMinutesPerCityQueryAndLanguage()
        {
            var weather = new WeatherService();
            var first = await weather.GetWeatherAsync("ANKARA");
            // Getting the same instance back shows that the second call was answered from the
            // cache.
            Assert.Same(first, await weather.GetWeatherAsync("ANKARA"));

            LocalizationManager.SetLanguage("en", false);
            // After the language change ANKARA is fetched again with English text, and a different
            // city is a separate entry. The reuse therefore depends on both the query and the
            // language.
            Assert.Equal("clear sky", (await weather.GetWeatherAsync("ANKARA")).Description);
            Assert.Equal("light rain", (await weather.GetWeatherAsync("İZMİR")).Description);

            // Abroad, the stored English city name is the query and so the key.
            Settings.Default.SelectedUlkeAdi = "ALMANYA";
            Settings.Default.SelectedSehirAdiEn = "COLOGNE";
            // With a foreign country saved, the İZMİR argument no longer decides the query:
            // COLOGNE is used, so the answer differs from İzmir's "light rain".
            var cologne = await weather.GetWeatherAsync("İZMİR");
            Assert.Equal("overcast clouds", cologne.Description);

            // Setting _lastFetch 31 minutes back puts it past the 30-minute limit, so the next
            // call must fetch a new instance.
            typeof(WeatherService).GetField("_lastFetch", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(weather, DateTime.Now.AddMinutes(-31));
            Assert.NotSame(cologne, await weather.GetWeatherAsync("İZMİR"));
        }

        [Fact]
        public async Task CheckNowReportsAnAvailableUpToDateOrFailedCheck()
        {
            // minSupported equals latest, so the running version is below the minimum and the
            // update is reported as mandatory. The served downloadUrlTr is not what comes back,
            // because DownloadUrl holds a different page address.
            Serve(new { latest = Newer, minSupported = Newer, downloadUrlTr = "https://notfenneria.com/setup.exe", notesTr = "Yeni" });
            var (status, info) = await VersionChecker.CheckNowAsync(IntPtr.Zero);
            Assert.Equal(UpdateCheckStatus.UpdateAvailable, status);
            Assert.Equal((Newer, true, "Yeni"), (info.LatestVersion.ToString(), info.IsMandatory, info.Notes));
            Assert.Equal("https://blog.fenneria.com/namaz-vakitleri-uygulamasi/", info.DownloadUrl);

            // ToString(3) gives major.minor.build, the same as the running version, so the result
            // is UpToDate.
            Serve(new { latest = Current.ToString(3) });
            Assert.Equal(UpdateCheckStatus.UpToDate, (await VersionChecker.CheckNowAsync(IntPtr.Zero)).Status);

            // No usable "latest"; the blog fallback is out of reach here.
            Settings.Default.LastUpdateCheck = DateTime.MinValue;
            Serve(new { latest = "soon" });
            Assert.Equal(UpdateCheckStatus.Failed, (await VersionChecker.CheckNowAsync(IntPtr.Zero)).Status);
            Assert.Equal(DateTime.MinValue, Settings.Default.LastUpdateCheck);
        }

        [Fact]
        public async Task VersionJsonTextIsParsedAndATrustedDownloadKept()
        {
            LocalizationManager.SetLanguage("en", false);
            Serve(new { latest = "v" + Newer + ".4-beta", minSupported = Current.ToString(3),
                        downloadUrlEn = "https://www.fenneria.com/setup.exe", notesEn = "Fixes" });
            var (_, info) = await VersionChecker.CheckNowAsync(IntPtr.Zero);
            Assert.Equal(Version.Parse(Newer), info.LatestVersion);
            Assert.False(info.IsMandatory);
            Assert.Equal(("https://www.fenneria.com/setup.exe", "Fixes"), (info.DownloadUrl, info.Notes));
        }

        [Fact]
        public async Task ScheduledCheckWaitsOutItsInterval()
        {
            Serve(new { latest = Newer });
            Settings.Default.LastUpdateCheck = DateTime.Now.AddMinutes(-30);
            // The last check was 30 minutes ago and the interval is one hour, so the call returns
            // null without checking.
            Assert.Null(await VersionChecker.CheckForUpdatesAsync(IntPtr.Zero, TimeSpan.FromHours(1)));

            Settings.Default.LastUpdateCheck = DateTime.Now.AddHours(-2);
            var before = DateTime.Now;
            // Two hours ago is past the interval, so the call checks, returns the info and stamps
            // LastUpdateCheck with the current time.
            Assert.Equal(Newer, (await VersionChecker.CheckForUpdatesAsync(IntPtr.Zero, TimeSpan.FromHours(1))).LatestVersion.ToString());
            Assert.True(Settings.Default.LastUpdateCheck >= before);

            // A stored time ahead of the clock does not block.
            Settings.Default.LastUpdateCheck = DateTime.Now.AddHours(1);
            Assert.NotNull(await VersionChecker.CheckForUpdatesAsync(IntPtr.Zero, TimeSpan.FromHours(1)));
        }

        [Fact]
        public void SkippedAndSnoozedVersionsStayQuietUntilANewerOne()
        {
            Settings.Default.UpdateCheckDisabled = true;
            // Ignoring a version also turns UpdateCheckDisabled off. After ignoring 2.1.0, that
            // version and lower ones stay quiet, 2.1.1 notifies, and a mandatory update notifies
            // even when it is lower.
            VersionChecker.IgnoreVersion(Info("2.1.0"));
            Assert.False(Settings.Default.UpdateCheckDisabled);
            Assert.False(VersionChecker.ShouldNotify(Info("2.1.0")));
            Assert.False(VersionChecker.ShouldNotify(Info("2.0.9")));
            Assert.True(VersionChecker.ShouldNotify(Info("2.1.1")));
            Assert.True(VersionChecker.ShouldNotify(Info("2.0.0", mandatory: true)));
            // A loosely written stored value such as "v2.1 beta" must still silence 2.1.0.
            Settings.Default.LastIgnoredVersion = "v2.1 beta";
            Assert.False(VersionChecker.ShouldNotify(Info("2.1.0")));

            VersionChecker.SnoozeVersion(Info("2.2.0"));
            // A snooze lasts about 24 hours. During it the snoozed version is quiet but a newer
            // one notifies, and once the snooze time has passed the same version notifies again.
            Assert.InRange(Settings.Default.UpdateSnoozeUntil - DateTime.Now, TimeSpan.FromHours(23.9), TimeSpan.FromHours(24));
            Assert.False(VersionChecker.ShouldNotify(Info("2.2.0")));
            Assert.True(VersionChecker.ShouldNotify(Info("2.2.1")));
            Settings.Default.UpdateSnoozeUntil = DateTime.Now.AddMinutes(-1);
            Assert.True(VersionChecker.ShouldNotify(Info("2.2.0")));
        }

        [Fact]
        public async Task RecitationDownloadsPerReciterThroughAPartFile()
        {
            var audio = new AudioService();
            string path = Path.Combine(Quran, "alafasy", "003.mp3");
            // Each progress report samples whether the .part file exists and the final .mp3 does
            // not yet exist. This proves the data is written to the .part file until the download
            // is complete.
            var progress = new Recorder { PartOnly = () => File.Exists(path + ".part") && !File.Exists(path) };
            // Index 2 is written to the file 003.mp3. Its announced size of 4099 bytes must equal
            // the size of the file written.
            Assert.Equal(4099, await audio.GetAudioSize("quran", 2, "alafasy"));

            Assert.True(await audio.DownloadAudio("quran", 2, "alafasy", progress));
            Assert.Equal(4099, new FileInfo(path).Length);
            Assert.False(File.Exists(path + ".part"));
            Assert.Equal(100, progress.Seen.Last().Percent);
            Assert.All(progress.Seen, seen => Assert.True(seen.PartOnly));
            Assert.True(audio.AudioExists("quran", 2, "alafasy"));
            // Audio is kept per reciter, so alafasy's file does not count for husary.
            Assert.False(audio.AudioExists("quran", 2, "husary"));

            Assert.True(audio.DeleteAudio("quran", 2, "alafasy"));
            // A second delete of the same file returns false.
            Assert.False(audio.DeleteAudio("quran", 2, "alafasy"));
        }

        [Fact]
        public async Task AShortOrFailedDownloadLeavesNothing()
        {
            // The reciters' common address is read once per process; pointed for this call at one
            // whose every URL asks for a body cut short (.../ar.alafasy/3.mp3?short=1&rest=...).
            var cdnBase = typeof(ReciterRegistry).GetField("CdnBase", BindingFlags.NonPublic | BindingFlags.Static);
            // The original value is kept and restored in finally, so later tests get the real
            // address even when the assertion fails.
            var cdn = (string)cdnBase.GetValue(null);
            cdnBase.SetValue(null, cdn + "ar.alafasy/3.mp3?short=1&rest=");
            try
            {
                // A body cut shorter than announced must make DownloadAudio return false.
                Assert.False(await new AudioService().DownloadAudio("quran", 2, "alafasy"));
            }
            finally
            {
                cdnBase.SetValue(null, cdn);
            }

            // Surah 201 is not served (404). Neither attempt may leave an .mp3 or a .part.
            Assert.False(await new AudioService().DownloadAudio("quran", 200, "alafasy"));
            // GetFiles throws if the folder is missing. Both attempts must therefore leave the
            // reciter folder in place, with no file in it.
            Assert.Empty(Directory.GetFiles(Path.Combine(Quran, "alafasy")));
        }

        private sealed class Recorder : IProgress<int>
        {
            /// <summary>
            /// Defaults to true, so a Recorder made without a check counts every report as passing.
            /// </summary>
            public Func<bool> PartOnly = () => true;
            public List<(int Percent, bool PartOnly)> Seen = new();
            /// <summary>
            /// The check runs at the moment each report arrives, not after the download has
            /// finished.
            /// </summary>
            public void Report(int value) => Seen.Add((value, PartOnly()));
        }
    }
}
