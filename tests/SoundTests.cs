/*
 * Plays tones through the app's sound paths and reads back the raw samples written to the file
 * named by NAMAZVAKTI_ALSA_OUT. Each test overwrites a bundled sound with a generated tone and
 * acts through the settings window or AdhanPlayer. It then compares every 16-bit sample with the
 * tone scaled by the volume. Where playback must be paced or stopped midway, that path becomes a
 * named pipe, so the player writes only as fast as the test reads. Dispose writes back every
 * bundled file captured at construction and removes the output path.
 */
using System.Reflection;
using NAudio.Wave;
using NamazVaktiApp.Core.Api;
using NamazVaktiApp.Core.Models;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;
using NamazVaktiApp.UI.Forms;
using static NamazVaktiApp.Tests.TestSupport;

namespace NamazVaktiApp.Tests
{
    /// <summary>Plays 8 kHz 16-bit mono tones put in place of the bundled sounds, restored after each test.</summary>
    public class SoundTests : IDisposable
    {
        private static readonly string AlsaOut = Environment.GetEnvironmentVariable("NAMAZVAKTI_ALSA_OUT");
        private static readonly string Sounds = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Sounds");
        /// <summary>
        /// Snapshot taken before any test changes the sounds; Dispose writes these bytes back.
        /// </summary>
        private readonly Dictionary<string, byte[]> _bundled = Directory.GetFiles(Sounds).ToDictionary(f => f, File.ReadAllBytes);

        public SoundTests() => ResetState();

        public void Dispose()
        {
            foreach (var file in _bundled) File.WriteAllBytes(file.Key, file.Value);
            File.Delete(AlsaOut);
        }

        [Fact]
        public void TestSoundPlaysAtTheSavedVolumeAndIsOffWithTheSoundSwitch()
        {
            Settings.Default.NotificationVolume = 40;
            PutTone("notification.wav", 24000);
            var settings = OpenSettings();
            OnItsTab(settings, "btnTestSound").PerformClick();

            // Mono keeps the device open, so the last buffer of the sound may not be in the file yet.
            byte[] played = File.ReadAllBytes(AlsaOut);
            // 24000 samples are 48000 bytes; the lower bound allows for up to half of them not
            // being in the file yet.
            Assert.InRange(played.Length, 24000, 48000);
            AssertTone(played, 40);
            Find<ToggleSwitch>(settings, "swNotificationSound").Checked = false;
            // Turning the sound switch off disables the test button.
            Assert.False(Find<Button>(settings, "btnTestSound").Enabled);
        }

        [Fact]
        public void AdhanTestTurnsToStopAndBackAndTheSliderSetsAndSavesTheVolume()
        {
            PutTone("adhan.wav", 80000);
            var settings = OpenSettings();
            var button = OnItsTab(settings, "btnTestAdhan");
            // The volume is set before playing, so the tone read back must already be scaled by
            // 30.
            Find<SoftOpacitySlider>(settings, "adhanVolumeSlider").Value = 30;
            using (var pipe = Pipe())
            {
                button.PerformClick();
                Assert.Equal("■ " + "AdhanTestStop".Localized(), button.Text);
                // 48000 bytes are the first 24000 of the tone's 80000 samples, read while the
                // button shows Stop.
                AssertTone(Read(pipe, 48000), 30);
                button.PerformClick();
                Assert.Equal("▶ " + "AdhanTestPlay".Localized(), button.Text);
            }
            settings.Close();
            // A new Settings object reads the stored value, which proves the slider's volume had
            // been saved by the time the window closed.
            Assert.Equal(30, new Settings().AdhanVolume);
        }

        [Fact]
        public void AdhanStopEndsThePlaybackMidway()
        {
            PutTone("adhan.wav", 200000);
            using var pipe = Pipe();
            var play = AdhanPlayer.PlayAsync();
            // When the playback ends, a byte of the test's own lets a waiting read return.
            var woken = play.ContinueWith(_ => { using var w = new FileStream(AlsaOut, FileMode.Open, FileAccess.Write, FileShare.ReadWrite); w.WriteByte(0); });
            long read = 0;
            while (read < 4096 && !play.IsCompleted) read += Read(pipe, 1).Length; // the adhan is playing
            AdhanPlayer.Stop();
            while (!play.IsCompleted) read += Read(pipe, 1).Length;
            woken.Wait();
            play.Wait();
            Assert.InRange(read, 4096, 200000); // well before the end of its 400000 bytes
        }

        [Fact]
        public void AdhanModeChosenInTheSelectorIsSavedAndShownOnReopen()
        {
            var selector = Find<PrayerAudioSelector>(OpenSettings(), "adhanSelector");
            // The click lands 5 pixels inside the segment returned for arguments 2 and 0, which
            // the test takes as Asr's mute-system choice.
            var asrMute = (Rectangle)Call(selector, "SegmentBounds", 2, 0);
            Call(selector, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, asrMute.X + 5, asrMute.Y + 5, 0));
            Assert.Equal(PrayerAudioMode.MuteSystem, PrayerAudioManager.GetMode(PrayerAudioManager.Load(), "Asr"));

            selector.FindForm().Close();
            var reopened = Find<PrayerAudioSelector>(OpenSettings(), "adhanSelector");
            // The reopened selector must get its mode from the store, since the first window is
            // closed.
            Assert.Equal(PrayerAudioMode.MuteSystem, Call(reopened, "GetMode", "Asr"));
        }

        [Fact]
        public void ModeStoreGivesDefaultsAndKeepsWhatIsSaved()
        {
            var modes = PrayerAudioManager.Load();
            Assert.Equal(new[] { "Fajr", "Dhuhr", "Asr", "Maghrib", "Isha" }, modes.Select(m => m.Prayer));
            Assert.All(modes, m => Assert.Equal(PrayerAudioMode.PlayAdhan, m.Mode));

            // Saving only Isha still loads five entries, because the missing prayers come back as
            // PlayAdhan.
            PrayerAudioManager.Save(new List<PrayerAudioConfig> { new() { Prayer = "Isha", Mode = PrayerAudioMode.NoAction } });
            modes = PrayerAudioManager.Load();
            Assert.Equal(5, modes.Count);
            Assert.Equal(PrayerAudioMode.NoAction, PrayerAudioManager.GetMode(modes, "Isha"));
            Assert.Equal(PrayerAudioMode.PlayAdhan, PrayerAudioManager.GetMode(modes, "Fajr"));
        }

        private static SettingsForm OpenSettings()
        {
            var settings = new SettingsForm(new NewPrayerTimeService(new NewApiClient()));
            settings.Show();
            // A further 200 ms of pumping after the window shows lets it finish loading before it
            // is used.
            PumpUntil(() => settings.Visible);
            Pump(200);
            return settings;
        }

        // The named button, its tab brought to the front as a user would.
        private static Button OnItsTab(SettingsForm settings, string name)
        {
            Control page = Find<Button>(settings, name);
            while (page is not TabPage) page = page.Parent;
            ((TabControl)page.Parent).SelectedTab = (TabPage)page;
            Pump(100);
            return Find<Button>(settings, name);
        }

        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

        /// <summary>
        /// A sine of amplitude 12000 stepping 0.3 radians per sample: sample 0 is 0, and sample 5
        /// is 12000 times sin 1.5, truncated to 11969.
        /// </summary>
        private static short Tone(int i) => (short)(12000 * Math.Sin(i * 0.3));

        private static void PutTone(string fileName, int samples)
        {
            using (var writer = new WaveFileWriter(Path.Combine(Sounds, fileName), new WaveFormat(8000, 16, 1)))
                writer.WriteSamples(Enumerable.Range(0, samples).Select(Tone).ToArray(), 0, samples);
            // Removes earlier output so that only this test's playback is read.
            File.Delete(AlsaOut);
        }

        // Each 16-bit sample played is the tone's, scaled by the volume.
        private static void AssertTone(byte[] played, int volume)
        {
            for (int i = 0; i < played.Length / 2; i++)
                Assert.InRange(BitConverter.ToInt16(played, 2 * i), Tone(i) * volume / 100 - 2, Tone(i) * volume / 100 + 2);
        }

        // A pipe in place of the ALSA file: playback goes only as fast as the test reads.
        private static FileStream Pipe()
        {
            // Opening the FIFO for both reading and writing returns at once instead of waiting for
            // a writer on the other end.
            System.Diagnostics.Process.Start("mkfifo", AlsaOut).WaitForExit();
            return new FileStream(AlsaOut, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        private static byte[] Read(Stream pipe, int count)
        {
            var bytes = new byte[count];
            // Loops because a read can return fewer bytes than asked.
            for (int n = 0; n < count;) n += pipe.Read(bytes, n, count - n);
            return bytes;
        }
    }
}
