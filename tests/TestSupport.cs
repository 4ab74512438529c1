using System.Diagnostics;
using System.Reflection;
using System.Threading;
using NamazVaktiApp.Localization;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NamazVaktiApp.Tests
{
    /// <summary>
    /// Shared test plumbing. test.sh gives the run a HOME of its own, a display, the stand-in
    /// server and the ALSA file stand-in; this class resets what the program keeps between tests.
    /// </summary>
    public static class TestSupport
    {
        public static readonly string AppData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NamazVaktiApp");

        public static readonly string StubUrl = Environment.GetEnvironmentVariable("NAMAZVAKTI_STUB_URL") ?? "http://127.0.0.1:5187/";

        /// <summary>Default settings, Turkish, and none of the files the program keeps in app data.</summary>
        public static void ResetState()
        {
            FormsOnThisThread();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            Settings.Default.Reset();
            Settings.Default.Reload();
            LocalizationManager.SetLanguage("tr", false);
            if (Directory.Exists(AppData)) Directory.Delete(AppData, true);
        }

        /// <summary>
        /// Mono's WinForms context posts every await continuation to one control, made on the first
        /// thread that used WinForms; xunit may run a test on another thread, so it is made again.
        /// </summary>
        private static void FormsOnThisThread()
        {
            var field = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            if (field.GetValue(null) is Control current && !current.InvokeRequired) return;
            // Making a control installs the WinForms context on this thread; an async test keeps its own.
            var context = SynchronizationContext.Current;
            var control = new Control();
            control.CreateControl();
            field.SetValue(null, control);
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>A district of the stand-in's data saved as the user's location (Kadıköy, İstanbul).</summary>
        public static void SaveDistrict(string ilceID = "9542", string ilceAdi = "KADIKÖY", string sehirAdi = "İSTANBUL")
        {
            Settings.Default.SelectedIlceID = ilceID;
            Settings.Default.SelectedIlceAdi = ilceAdi;
            Settings.Default.SelectedSehirAdi = sehirAdi;
            Settings.Default.SelectedUlkeAdi = "TÜRKİYE";
            Settings.Default.Save();
        }

        /// <summary>Runs the message loop until the condition holds; fails after the timeout.</summary>
        public static void PumpUntil(Func<bool> condition, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("Condition not reached in " + timeoutMs + " ms");
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        public static void Pump(int ms)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers every message box that opens while it lives, and keeps their captions; the
        /// message loop must run (PumpUntil) for it to act.
        /// </summary>
        public sealed class DialogAnswerer : IDisposable
        {
            private readonly System.Windows.Forms.Timer _timer = new() { Interval = 50 };
            public List<string> Captions { get; } = new List<string>();

            public DialogAnswerer(DialogResult answer)
            {
                _timer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        Captions.Add(box.Text);
                        box.DialogResult = answer;
                    }
                };
                _timer.Start();
            }

            public void Dispose() => _timer.Dispose();
        }

        public static T Find<T>(Control root, string name) where T : Control =>
            (T)root.Controls.Find(name, true).Single();
    }
}
