/*
 * Exercises the prayer tracking store, its streak statistics, qada counts and badges, and how it
 * survives restarts and damaged files. PrayerTrackingService is a singleton that reads its file on
 * first use. Clearing its static field by reflection therefore acts as a program restart, and
 * every assert after Restart reads what was saved. Days are given as offsets back from one fixed
 * Today, and Full and Excuse mark whole days.
 */
using System.Reflection;
using NamazVaktiApp.Core.Services;

namespace NamazVaktiApp.Tests
{
    public class TrackingTests : IDisposable
    {
        private static readonly string[] Prayers = { "Fajr", "Dhuhr", "Asr", "Maghrib", "Isha" };
        private static readonly string DataFile = Path.Combine(TestSupport.AppData, "prayer_tracking.json");
        /// <summary>
        /// Read once, so every day offset in the class refers to the same date.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        public TrackingTests()
        {
            TestSupport.ResetState();
            Restart();
        }

        /// <summary>
        /// Clears the singleton so the next Instance reads the file again; this also runs after
        /// each test.
        /// </summary>
        public void Dispose() => typeof(PrayerTrackingService)
            .GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);

        /// <summary>Drops the singleton, as a new start of the program would; the next Instance reads the file.</summary>
        private PrayerTrackingService Restart()
        {
            Dispose();
            return PrayerTrackingService.Instance;
        }

        private PrayerTrackingService Fresh()
        {
            // Deleting the data folder first makes the next Instance start with no records.
            if (Directory.Exists(TestSupport.AppData)) Directory.Delete(TestSupport.AppData, true);
            return Restart();
        }

        private static void Full(PrayerTrackingService t, params int[] daysAgo)
        {
            foreach (int d in daysAgo)
                foreach (var p in Prayers) t.SetPrayer(Today.AddDays(-d), p, true);
        }

        private static void Excuse(PrayerTrackingService t, params int[] daysAgo)
        {
            foreach (int d in daysAgo) t.SetExcused(Today.AddDays(-d), true);
        }

        private static List<string> Award() => BadgeService.CheckAndAwardBadges().Select(b => b.Id).ToList();

        [Fact]
        public void TrackingIsKeptInAppDataAndReadBackAfterRestart()
        {
            var t = PrayerTrackingService.Instance;
            Full(t, 1);
            t.SetPrayer(Today, "Fajr", true);
            Excuse(t, 2);
            t.AddQada("Asr", 3);
            t.ReduceQada("Asr");
            t.SetRamadanStart(new DateTime(2025, 3, 1));

            var after = Restart();

            Assert.True(File.Exists(DataFile));
            Assert.True(after.GetPrayer(Today, "Fajr"));
            Assert.False(after.GetPrayer(Today, "Isha"));
            Assert.True(after.IsExcused(Today.AddDays(-2)));
            var s = after.GetStreakInfo();
            // Yesterday's five prayers plus today's Fajr make 6 over 2 tracked days, and 6 of 10
            // is 60.0. The excused day does not count as tracked, and the unfinished today leaves
            // the streak at 1.
            Assert.Equal((1, 2, 6, 60.0), (s.CurrentStreak, s.TotalDaysTracked, s.TotalPrayersCompleted, s.CompletionRate));
            Assert.Equal(2, after.GetQadaRecord().Asr);
            // Adding 3 and paying 1 leaves 2 Asr owed and 1 paid in total.
            Assert.Equal(1, after.GetRawData().QadaPaidTotal);
            Assert.Equal("2025-03-01", after.GetRawData().RamadanStart);
        }

        [Fact]
        public void BadgesAreEarnedOnceAndListedAsEarned()
        {
            var t = PrayerTrackingService.Instance;
            Full(t, 1);
            t.SetPrayer(Today, "Fajr", true);

            Assert.Equal(new[] { "first_prayer", "first_full_day" }, Award());
            // A second check awards nothing, because earned badges are not given again.
            Assert.Empty(Award());
            Restart();
            Assert.Equal(new[] { "first_prayer", "first_full_day" },
                BadgeService.GetAllBadges().Where(b => b.IsEarned).Select(b => b.Id));
        }

        [Fact]
        public void StreakSkipsExcusedDaysAndAnOpenToday()
        {
            var t = PrayerTrackingService.Instance;
            t.SetPrayer(Today, "Fajr", true);
            t.SetPrayer(Today, "Dhuhr", true);
            Full(t, 1, 3, 4, 6, 7, 8, 9);
            Excuse(t, 2);
            t.SetPrayer(Today.AddDays(-5), "Fajr", true);
            t.SetPrayer(Today.AddDays(-5), "Asr", true);

            var s = t.GetStreakInfo();
            // Today is unfinished and skipped, days 1, 3 and 4 are full, and excused day 2 is
            // skipped, giving a streak of 3; day 5 has only two prayers and ends it. Days 6 to 9
            // give the longest streak, 4. Prayers are 2 + 7×5 + 2 = 39 over 9 tracked days, and 39
            // of 45 is 86.7.
            Assert.Equal((3, 4, 9, 39, 86.7), (s.CurrentStreak, s.LongestStreak, s.TotalDaysTracked, s.TotalPrayersCompleted, s.CompletionRate));

            // Lifting the excuse of a day without prayers makes it a missed day again.
            t.SetExcused(Today.AddDays(-2), false);
            // The day had no prayers, so lifting its excuse removes its record entirely.
            Assert.False(t.GetRawData().Records.ContainsKey(Today.AddDays(-2).ToString("yyyy-MM-dd")));
            // Day 2 now counts as missed, so the current streak stops after day 1.
            Assert.Equal((1, 4), (t.GetStreakInfo().CurrentStreak, t.GetStreakInfo().LongestStreak));
        }

        [Fact]
        public void QadaClampsAtZeroAndCountsOnlyWhatWasPaid()
        {
            var t = PrayerTrackingService.Instance;
            t.AddQada("Fajr", 2);
            t.AddQada("Isha");
            // Paying 5 of 2 clamps Fajr at 0 and counts only the 2 paid; the next Fajr payment and
            // the unknown Witr pay nothing.
            t.ReduceQada("Fajr", 5);
            t.ReduceQada("Fajr");
            t.ReduceQada("Witr");

            Assert.Equal((0, 1, 2), (t.GetQadaRecord().Fajr, t.GetQadaRecord().Total, t.GetRawData().QadaPaidTotal));
            Assert.Equal(new[] { "qada_paid_1" }, Award());
            t.ReduceQada("Isha");
            // Paying the last Isha brings the total owed to 0 and the paid count to 3.
            Assert.Equal(new[] { "qada_cleared" }, Award());
            Assert.Equal(3, Restart().GetRawData().QadaPaidTotal);
        }

        [Fact]
        public void BadgeWindowsAcceptAFewExcusedDays()
        {
            // Last seven days (today included): five full, two excused.
            var t = PrayerTrackingService.Instance;
            // Days 3 and 6 are excused inside the seven-day window.
            Full(t, 0, 1, 2, 4, 5);
            Excuse(t, 3, 6);
            Assert.Contains("fullday_7", Award());

            // A third excused day is one too many for the window, not for the streak.
            t = Fresh();
            Full(t, 0, 1, 2, 4);
            Excuse(t, 3, 5, 6);
            var ids = Award();
            Assert.DoesNotContain("fullday_7", ids);
            // The excused days do not break the streak, so streak_3 is still earned.
            Assert.Contains("streak_3", ids);

            // Ramadan: 22 full days and 7 excused days up to today.
            t = Fresh();
            t.SetRamadanStart(Today.AddDays(-28));
            // Days 7 to 28 back are the 22 full days; with days 0 to 6 excused, they cover the 29
            // days from the Ramadan start to today.
            Full(t, Enumerable.Range(7, 22).ToArray());
            Excuse(t, 0, 1, 2, 3, 4, 5, 6);
            Assert.Contains("ramadan_complete", Award());
        }

        [Fact]
        public void DamagedFileIsRecoveredFromTheBackup()
        {
            var t = PrayerTrackingService.Instance;
            t.SetPrayer(Today, "Fajr", true);
            t.SetPrayer(Today, "Dhuhr", true);
            // Leaves truncated JSON in the main file.
            File.WriteAllText(DataFile, "{ \"Records\": {");

            var recovered = Restart();
            // The backup holds the state before the last save: Fajr but not Dhuhr.
            Assert.True(recovered.GetPrayer(Today, "Fajr"));
            Assert.False(recovered.GetPrayer(Today, "Dhuhr"));
            recovered.SetPrayer(Today, "Asr", true);
            // Saving after recovery writes a readable file again, so Fajr and Asr give 2.
            Assert.Equal(2, Restart().GetRecord(Today).CompletedCount);

            File.WriteAllText(DataFile, "garbage");
            File.WriteAllText(DataFile + ".bak", "garbage");
            // With both copies unreadable, the service starts empty.
            Assert.Equal(0, Restart().GetRecord(Today).CompletedCount);
        }
    }
}
