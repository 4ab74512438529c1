/*
 * Saves the time of the last successful sync to a file under roaming app data, written in
 * round-trip format. It reads that time back as localized relative text: minutes under an hour,
 * hours under a day, days otherwise.
 */
using System.Globalization;
using NamazVaktiApp.Localization;

namespace NamazVaktiApp.Helpers
{
    /// <summary>
    /// Remembers when prayer times were last fetched, in a file so it outlives a restart.
    /// </summary>
    public static class TimeAgoHelper
    {
        private static readonly string SyncFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NamazVaktiApp", "last_sync.txt");

        public static void MarkSyncSuccess()
        {
            // Failures are logged and not rethrown, so a failed write never breaks the sync that
            // called this.
            try { SafeFile.WriteAllTextAtomic(SyncFile, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)); }
            catch (Exception ex) { StartupLog.Write($"Sync time save failed: {ex.Message}"); }
        }

        public static string GetRelativeText()
        {
            var text = SafeFile.ReadWithRecovery(SyncFile, s => s);
            // A missing, empty or unparsable file all lead to "NeverSynced".
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var last))
                return "NeverSynced".Localized();

            // For example, 90 minutes gives HoursAgo(1) and 25 hours gives DaysAgo(1). A stored
            // time in the future makes the span negative, which takes the first branch, where
            // Math.Max turns it into 0 minutes.
            var ago = DateTime.Now - last;
            if (ago.TotalHours < 1) return "MinutesAgo".Localized(Math.Max(0, (int)ago.TotalMinutes));
            if (ago.TotalDays < 1) return "HoursAgo".Localized((int)ago.TotalHours);
            return "DaysAgo".Localized((int)ago.TotalDays);
        }
    }
}
