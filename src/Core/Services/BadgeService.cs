/*
 * Defines the badge catalogue and decides which badges the user has newly earned, using the
 * singleton prayer tracker. GetAllBadges builds a fresh list and marks each badge earned if its id
 * is in the tracker's earned list. CheckAndAwardBadges evaluates one condition per badge id
 * against streak statistics, rolling windows of recent days, calendar weeks and months, Fridays,
 * Ramadan and qada counters. It asks the tracker to record each satisfied id and returns only the
 * badges recorded for the first time. Excused days stand in for prayed days up to a per-badge
 * limit, and nothing here removes a badge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace NamazVaktiApp.Core.Services
{
    /// <summary>
    /// NameKey and DescriptionKey are lookup keys, not display text. IsEarned is set by
    /// GetAllBadges, and EarnedDate is not set anywhere in this code.
    /// </summary>
    public class Badge
    {
        public string Id { get; set; } = "";
        public string Icon { get; set; } = "";
        public string NameKey { get; set; } = "";
        public string DescriptionKey { get; set; } = "";
        public bool IsEarned { get; set; }
        public DateTime? EarnedDate { get; set; }
    }

    public static class BadgeService
    {
        public static List<Badge> GetAllBadges()
        {
            var tracking = PrayerTrackingService.Instance;
            var earned = tracking.GetEarnedBadges();

            var allBadges = new List<Badge>
            {
                new Badge { Id = "first_prayer", Icon = "🌱", NameKey = "BadgeFirstPrayer", DescriptionKey = "BadgeFirstPrayerDesc" },
                new Badge { Id = "first_full_day", Icon = "⭐", NameKey = "BadgeFirstFullDay", DescriptionKey = "BadgeFirstFullDayDesc" },
                new Badge { Id = "streak_3", Icon = "🔥", NameKey = "BadgeStreak3", DescriptionKey = "BadgeStreak3Desc" },
                new Badge { Id = "streak_7", Icon = "🔥", NameKey = "BadgeStreak7", DescriptionKey = "BadgeStreak7Desc" },
                new Badge { Id = "streak_30", Icon = "💎", NameKey = "BadgeStreak30", DescriptionKey = "BadgeStreak30Desc" },
                new Badge { Id = "streak_90", Icon = "👑", NameKey = "BadgeStreak90", DescriptionKey = "BadgeStreak90Desc" },
                new Badge { Id = "streak_180", Icon = "🥇", NameKey = "BadgeStreak180", DescriptionKey = "BadgeStreak180Desc" },
                new Badge { Id = "streak_365", Icon = "🏆", NameKey = "BadgeStreak365", DescriptionKey = "BadgeStreak365Desc" },
                new Badge { Id = "fajr_7", Icon = "🌅", NameKey = "BadgeFajr7", DescriptionKey = "BadgeFajr7Desc" },
                new Badge { Id = "fajr_30", Icon = "🌄", NameKey = "BadgeFajr30", DescriptionKey = "BadgeFajr30Desc" },
                new Badge { Id = "isha_7", Icon = "🌙", NameKey = "BadgeIsha7", DescriptionKey = "BadgeIsha7Desc" },
                new Badge { Id = "prayers_100", Icon = "💯", NameKey = "BadgePrayers100", DescriptionKey = "BadgePrayers100Desc" },
                new Badge { Id = "prayers_500", Icon = "🎯", NameKey = "BadgePrayers500", DescriptionKey = "BadgePrayers500Desc" },
                new Badge { Id = "prayers_1000", Icon = "🌟", NameKey = "BadgePrayers1000", DescriptionKey = "BadgePrayers1000Desc" },
                new Badge { Id = "fullday_7", Icon = "🌟", NameKey = "BadgeFullDay7", DescriptionKey = "BadgeFullDay7Desc" },
                new Badge { Id = "fullday_30", Icon = "💫", NameKey = "BadgeFullDay30", DescriptionKey = "BadgeFullDay30Desc" },
                new Badge { Id = "dhuhr_7", Icon = "☀", NameKey = "BadgeDhuhr7", DescriptionKey = "BadgeDhuhr7Desc" },
                new Badge { Id = "asr_7", Icon = "🌤", NameKey = "BadgeAsr7", DescriptionKey = "BadgeAsr7Desc" },
                new Badge { Id = "maghrib_7", Icon = "🌇", NameKey = "BadgeMaghrib7", DescriptionKey = "BadgeMaghrib7Desc" },
                new Badge { Id = "perfect_week", Icon = "🎯", NameKey = "BadgePerfectWeek", DescriptionKey = "BadgePerfectWeekDesc" },
                new Badge { Id = "perfect_month", Icon = "🎖", NameKey = "BadgePerfectMonth", DescriptionKey = "BadgePerfectMonthDesc" },
                // Ramazan'daki tüm namazları kaçırma izni dahil 29 gün.
                new Badge { Id = "ramadan_complete", Icon = "🌙", NameKey = "BadgeRamadan", DescriptionKey = "BadgeRamadanDesc" },
                new Badge { Id = "days_tracked_30", Icon = "📅", NameKey = "BadgeDaysTracked30", DescriptionKey = "BadgeDaysTracked30Desc" },
                new Badge { Id = "days_tracked_100", Icon = "🗓", NameKey = "BadgeDaysTracked100", DescriptionKey = "BadgeDaysTracked100Desc" },
                new Badge { Id = "fajr_100", Icon = "🌄", NameKey = "BadgeFajr100", DescriptionKey = "BadgeFajr100Desc" },
                new Badge { Id = "friday_4", Icon = "🕌", NameKey = "BadgeFriday4", DescriptionKey = "BadgeFriday4Desc" },
                new Badge { Id = "friday_13", Icon = "🕋", NameKey = "BadgeFriday13", DescriptionKey = "BadgeFriday13Desc" },
                new Badge { Id = "friday_26", Icon = "🌠", NameKey = "BadgeFriday26", DescriptionKey = "BadgeFriday26Desc" },
                new Badge { Id = "comeback_3", Icon = "💪", NameKey = "BadgeComeback", DescriptionKey = "BadgeComebackDesc" },
                new Badge { Id = "consistency_12", Icon = "📈", NameKey = "BadgeConsistency", DescriptionKey = "BadgeConsistencyDesc" },
                new Badge { Id = "qada_paid_1", Icon = "🤝", NameKey = "BadgeQadaFirst", DescriptionKey = "BadgeQadaFirstDesc" },
                new Badge { Id = "qada_cleared", Icon = "✨", NameKey = "BadgeQadaClear", DescriptionKey = "BadgeQadaClearDesc" }
            };

            // New Badge objects are built on every call, so setting IsEarned inside Select does
            // not carry over between calls, and the result keeps the catalogue order above.
            return allBadges.Select(b => { b.IsEarned = earned.Contains(b.Id); return b; }).ToList();
        }

        // Bir pencere "tamam" sayılır eğer her gün kılındıysa ya da sadece izinli
        // günler (en fazla maxExcused) kılınmamışsa — izin kaydı namazı yerine
        // geçer; parçalı + izinli takipçi rozetlerden kimseyi mahrum bırakmasın.
        private static bool WindowOk(List<(DateTime date, DailyPrayerRecord record)> days, int maxExcused,
            Func<DailyPrayerRecord, bool> prayerOk)
        {
            // Example with maxExcused 2 over 7 days: 5 qualifying days plus 2 excused days pass,
            // and 3 excused days fail. A single missed day that is not excused fails immediately.
            int excusedCount = 0;
            foreach (var (_, r) in days)
            {
                if (prayerOk(r)) continue;
                if (!r.Excused) return false;
                excusedCount++;
            }
            // The second test rejects a window in which every day is excused, so at least one day
            // must actually qualify.
            return excusedCount <= maxExcused && excusedCount < days.Count;
        }

        // Takvim haftası (Pzt–Paz) / takvim ayı — "son N gün" değil tam takvim
        // dönemi; kılınabilmiş son dönem de uygun kabul edilir.
        private static bool HasPerfectCalendarWeek(PrayerTrackingService tracking)
        {
            var today = DateTime.Today;
            // Sunday (0) gives 6 and Monday (1) gives 0, so thisMonday is the Monday on or before
            // today.
            int mondayOffset = ((int)today.DayOfWeek + 6) % 7; // Pzt=0 ... Paz=6
            var thisMonday = today.AddDays(-mondayOffset);
            // Scans the current week and up to 52 earlier ones, allowing 2 excused days per week.
            // When today is Sunday, the current week is included even though today's record may
            // still be incomplete.
            for (int w = 0; w < 53; w++)
            {
                var monday = thisMonday.AddDays(-7 * w);
                if (monday.AddDays(6) > today) continue; // dönemi bitmemiş haftalara dokunma
                var days = Enumerable.Range(0, 7)
                    .Select(i => { var d = monday.AddDays(i); return (d, tracking.GetRecord(d)); })
                    .ToList();
                if (WindowOk(days, 2, r => r.IsFullDay)) return true;
            }
            return false;
        }

        private static bool HasPerfectCalendarMonth(PrayerTrackingService tracking)
        {
            var today = DateTime.Today;
            var firstOfThisMonth = new DateTime(today.Year, today.Month, 1);
            // Scans the current month and the 11 before it. The current month counts only when
            // today is its last day. Up to 4 excused days are allowed, e.g. a 31-day month with 27
            // full days and 4 excused days passes.
            for (int m = 0; m < 12; m++)
            {
                var first = firstOfThisMonth.AddMonths(-m);
                int daysInMonth = DateTime.DaysInMonth(first.Year, first.Month);
                if (first.AddDays(daysInMonth - 1) > today) continue; // aktif/gelecek ay
                var days = Enumerable.Range(0, daysInMonth)
                    .Select(i => { var d = first.AddDays(i); return (d, tracking.GetRecord(d)); })
                    .ToList();
                if (WindowOk(days, 4, r => r.IsFullDay)) return true;
            }
            return false;
        }

        private static bool FridaysOk(PrayerTrackingService tracking, int fridays, int maxExcused)
        {
            var today = DateTime.Today;
            // Gives the days back to the latest Friday on or before today. On Saturday (6) this is
            // (6 - 5 + 7) % 7 = 1, and on Friday it is 0, so today counts when it is Friday.
            int daysSinceFriday = ((int)today.DayOfWeek - (int)DayOfWeek.Friday + 7) % 7;
            var lastFriday = today.AddDays(-daysSinceFriday);
            int excused = 0;
            for (int i = 0; i < fridays; i++)
            {
                var r = tracking.GetRecord(lastFriday.AddDays(-7 * i));
                if (r.IsFullDay) continue;
                // Each Friday that is not full must be excused and within the allowance. For
                // friday_4 the allowance is 1, so 2 excused Fridays among the last 4 fail.
                if (r.Excused && ++excused <= maxExcused) continue;
                return false;
            }
            return true;
        }

        private static bool HasComeback(PrayerTrackingService tracking)
        {
            // Days arrive oldest first. A run of full days ends at a missed, non-excused day other
            // than today, and it counts as one recovery if it reached 3. Excused days neither
            // extend nor break a run.
            var days = tracking.GetLastDays(365);
            int run = 0;
            int recoveries = 0;
            foreach (var (date, r) in days)
            {
                if (r.IsFullDay)
                {
                    run++;
                }
                else if (!r.Excused && date != DateTime.Today)
                {
                    if (run >= 3) recoveries++;
                    run = 0;
                }
            }
            if (run >= 3) recoveries++; // bugün seriyi bitirmediyse yeniden başlamış demek
            // Example: 3 full days, one missed day, then 4 full days ending today. The miss
            // records recovery 1, the final run of 4 adds recovery 2, and the result is true.
            return recoveries >= 2;
        }

        private static bool ConsistentForWeeks(PrayerTrackingService tracking, int weeks)
        {
            // Splits the last weeks × 7 days, oldest first, into consecutive 7-day blocks. Each
            // block needs at least 30 of 35 prayers and no more than 2 excused days.
            var days = tracking.GetLastDays(weeks * 7);
            for (int w = 0; w < weeks; w++)
            {
                int sum = 0;
                int excusedCount = 0;
                for (int i = 0; i < 7; i++)
                {
                    var r = days[w * 7 + i].record;
                    // An excused day counts as at least 5 prayers. Example: 2 excused days (10)
                    // plus 5 days of 4 prayers each (20) give 30, which passes.
                    if (r.Excused) { excusedCount++; sum += Math.Max(r.CompletedCount, 5); }
                    else sum += r.CompletedCount;
                }
                if (excusedCount > 2 || sum < 30) return false;
            }
            return true;
        }

        private static bool RamadanComplete(PrayerTrackingService tracking, string? ramadanStart)
        {
            // A null, empty or malformed start date fails to parse, and the badge is not earned.
            if (!DateTime.TryParseExact(ramadanStart, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var start))
                return false;
            int full = 0, excused = 0;
            // Looks at up to 30 days from the start and stops at the first future date, so the
            // badge cannot be earned before 29 days have passed.
            for (int i = 0; i < 30; i++)
            {
                var d = start.AddDays(i);
                if (d > DateTime.Today) break;
                var r = tracking.GetRecord(d);
                if (r.IsFullDay) full++;
                else if (r.Excused) excused++;
            }
            // Ramazan'daki tüm namazları kaçırma izni de tam sayılır (29 gün).
            return full >= 22 && full + Math.Min(excused, 7) >= 29;
        }

        public static List<Badge> CheckAndAwardBadges()
        {
            var tracking = PrayerTrackingService.Instance;
            var streaks = tracking.GetStreakInfo();
            var data = tracking.GetRawData();
            // Taken before any awarding, so the returned badges still carry IsEarned false for
            // those earned in this call.
            var allBadges = GetAllBadges();
            var newlyEarned = new List<Badge>();

            // These windows end at today, so today's unfinished record is part of every window.
            var last7 = tracking.GetLastDays(7);
            var last30 = tracking.GetLastDays(30);
            var last100 = tracking.GetLastDays(100);

            // Rolling windows allow 2 excused days in 7 and 6 excused days in 30.
            var w7Full = WindowOk(last7, 2, r => r.IsFullDay);
            var w30Full = WindowOk(last30, 6, r => r.IsFullDay);
            // Counts every stored day with at least one prayer, with no time window. Excused days
            // without prayers are not counted.
            int trackedDayCount = data.Records.Values.Count(r => r.CompletedCount > 0);

            // All conditions are evaluated on every call. fajr_100 needs Fajr on each of the last
            // 100 days including today, with no excused allowance. qada_cleared needs at least one
            // paid qada and none outstanding. A condition that turns false never revokes a badge.
            var conditions = new Dictionary<string, bool>
            {
                ["first_prayer"] = streaks.TotalPrayersCompleted >= 1,
                ["first_full_day"] = data.Records.Values.Any(r => r.IsFullDay),
                ["streak_3"] = streaks.CurrentStreak >= 3,
                ["streak_7"] = streaks.CurrentStreak >= 7,
                ["streak_30"] = streaks.CurrentStreak >= 30,
                ["streak_90"] = streaks.CurrentStreak >= 90,
                ["streak_180"] = streaks.CurrentStreak >= 180,
                ["streak_365"] = streaks.CurrentStreak >= 365,
                ["fajr_7"] = WindowOk(last7, 2, r => r.Fajr),
                ["isha_7"] = WindowOk(last7, 2, r => r.Isha),
                ["dhuhr_7"] = WindowOk(last7, 2, r => r.Dhuhr),
                ["asr_7"] = WindowOk(last7, 2, r => r.Asr),
                ["maghrib_7"] = WindowOk(last7, 2, r => r.Maghrib),
                ["fullday_7"] = w7Full,
                ["fullday_30"] = w30Full,
                ["fajr_30"] = WindowOk(last30, 6, r => r.Fajr),
                ["perfect_week"] = HasPerfectCalendarWeek(tracking),
                ["perfect_month"] = HasPerfectCalendarMonth(tracking),
                ["fajr_100"] = last100.Count(d => d.record.Fajr) >= 100,
                ["prayers_100"] = streaks.TotalPrayersCompleted >= 100,
                ["prayers_500"] = streaks.TotalPrayersCompleted >= 500,
                ["prayers_1000"] = streaks.TotalPrayersCompleted >= 1000,
                ["days_tracked_30"] = trackedDayCount >= 30,
                ["days_tracked_100"] = trackedDayCount >= 100,
                ["ramadan_complete"] = RamadanComplete(tracking, data.RamadanStart),
                ["friday_4"] = FridaysOk(tracking, 4, 1),
                ["friday_13"] = FridaysOk(tracking, 13, 2),
                ["friday_26"] = FridaysOk(tracking, 26, 3),
                ["comeback_3"] = HasComeback(tracking),
                ["consistency_12"] = ConsistentForWeeks(tracking, 12),
                ["qada_paid_1"] = data.QadaPaidTotal >= 1,
                ["qada_cleared"] = data.QadaPaidTotal >= 1 && data.QadaPrayers.Total == 0,
            };

            foreach (var (id, shouldAward) in conditions)
            {
                // CheckAndAwardBadge returns true only the first time an id is stored, and each
                // new award saves the tracking file.
                if (shouldAward && tracking.CheckAndAwardBadge(id))
                {
                    var badge = allBadges.FirstOrDefault(b => b.Id == id);
                    if (badge != null)
                        newlyEarned.Add(badge);
                }
            }

            return newlyEarned;
        }
    }
}
