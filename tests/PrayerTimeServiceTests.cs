/*
 * Tests NewPrayerTimeService together with SmartMonthlyCache. A month of days is fetched once and
 * later calls read the persisted cache, and location lists are kept in memory per id. A failing
 * API is retried before a stale cache is served. Cache date keys, the window starting today and
 * the month-end rules must hold under any culture. SaveCache writes hand-made caches in which
 * every Imsak is "01:23", so reads from the cache can be told apart from fresh fetches.
 */
using System.Diagnostics;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using NamazVaktiApp.Core.Models.New;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;

namespace NamazVaktiApp.Tests
{
    public class PrayerTimeServiceTests
    {
        /// <summary>
        /// District ids: NewYork and London are served, while requests for Unknown fail, which
        /// forces the retry path.
        /// </summary>
        private const string NewYork = "15530", London = "14096", Unknown = "99999";

        public PrayerTimeServiceTests() => TestSupport.ResetState();

        /// <summary>
        /// The invariant dd.MM.yyyy form that cached days use as keys. Key(1) is tomorrow's
        /// Gregorian date in that form.
        /// </summary>
        private static string Key(int days) =>
            DateTime.Today.AddDays(days).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

        /// <summary>
        /// Each cache is dated three days back and carries the "01:23" mark on every row.
        /// </summary>
        private static void SaveCache(string ilceID, params string[] dates) =>
            SmartMonthlyCache.Save(new MonthlyCacheModel
            {
                GeneratedAt = DateTime.Now.AddDays(-3),
                IlceID = ilceID,
                IlceAdi = "X",
                Vakitler = dates.Select(d => new VakitGun { MiladiTarihKisa = d, Imsak = "01:23", IlceID = ilceID }).ToList(),
            });

        private static NewPrayerTimeService Service(ServiceProvider services) =>
            services.GetRequiredService<NewPrayerTimeService>();

        [Fact]
        public async Task AMonthIsFetchedOnceThenTodayTomorrowAndTheNextDaysComeFromTheCache()
        {
            using var services = Program.BuildServices();
            var service = Service(services);

            var today = await service.GetTodayAsync(NewYork, "NEW YORK");
            Assert.Equal(Key(0), today.MiladiTarihKisa);
            // Fetching today stores all 30 days. The sync time is now, so the relative text reads
            // as zero minutes ago.
            Assert.Equal(30, SmartMonthlyCache.Load().Vakitler.Count);
            Assert.Equal("MinutesAgo".Localized(0), TimeAgoHelper.GetRelativeText());

            // Mark every cached day: whatever carries the mark was read from the cache, not refetched.
            var cache = SmartMonthlyCache.Load();
            cache.Vakitler.ForEach(v => v.Imsak = "01:23");
            SmartMonthlyCache.Save(cache);

            // The marked Imsak comes back, so today was read from the cache and not fetched again.
            Assert.Equal("01:23", (await service.GetTodayAsync(NewYork, "NEW YORK")).Imsak);
            var tomorrow = await service.GetTomorrowAsync(NewYork, "NEW YORK");
            Assert.Equal((Key(1), "01:23"), (tomorrow.MiladiTarihKisa, tomorrow.Imsak));
            var week = await service.GetNext7DaysAsync(NewYork, "NEW YORK");
            // The seven days start today and run in date order.
            Assert.Equal(Enumerable.Range(0, 7).Select(Key), week.Select(v => v.MiladiTarihKisa));
            var month = await service.GetNext30DaysAsync(NewYork, "NEW YORK");
            Assert.Equal(30, month.Count);
            Assert.All(month.Concat(week), v => Assert.Equal("01:23", v.Imsak));
            Assert.All(await service.LoadPrayerTimesAsync(NewYork, "NEW YORK"), v => Assert.Equal("01:23", v.Imsak));
        }

        [Fact]
        public async Task LocationListsAreKeptPerIdUntilTheClientCacheIsCleared()
        {
            using var services = Program.BuildServices();
            var service = Service(services);
            var ulkeler = await service.GetUlkelerAsync();
            var sehirler = await service.GetSehirlerAsync("2");
            var ilceler = await service.GetIlcelerAsync("539");

            // Getting the same list back means the second call was answered from memory, keyed by
            // the country or city id.
            Assert.Same(ulkeler, await service.GetUlkelerAsync());
            Assert.Same(sehirler, await service.GetSehirlerAsync("2"));
            Assert.Same(ilceler, await service.GetIlcelerAsync("539"));
            Assert.Contains(await service.GetIlcelerAsync("506"), i => i.IlceAdi == "ÇANKAYA");

            // Clearing drops all three lists. The fresh lists are new objects but hold the same
            // ids.
            service.ClearLocationCache();

            Assert.NotSame(ulkeler, await service.GetUlkelerAsync());
            Assert.NotSame(sehirler, await service.GetSehirlerAsync("2"));
            var again = await service.GetIlcelerAsync("539");
            Assert.NotSame(ilceler, again);
            Assert.Equal(ilceler.Select(i => i.IlceID), again.Select(i => i.IlceID));
        }

        [Fact]
        public async Task AFailingApiIsRetriedThenTheStaleCacheIsServedAndWithoutOneTheServiceThrows()
        {
            using var services = Program.BuildServices();
            var service = Service(services);
            // The stale cache for Unknown holds only the days three and two days before today.
            SaveCache(Unknown, Key(-3), Key(-2));

            var watch = Stopwatch.StartNew();
            var stale = await service.LoadPrayerTimesAsync(Unknown, "X");
            Assert.True(watch.ElapsedMilliseconds >= 2900, "3 attempts, waiting 1 s then 2 s");
            // Once every attempt has failed, the stale rows are returned as they are, past days
            // included. The relative text then reads as never synced.
            Assert.Equal(new[] { Key(-3), Key(-2) }, stale.Select(v => v.MiladiTarihKisa));
            Assert.Equal("NeverSynced".Localized(), TimeAgoHelper.GetRelativeText());

            SmartMonthlyCache.Clear();
            // With no cache to fall back on, a plain Exception carrying the Turkish message is
            // thrown.
            var ex = await Assert.ThrowsAsync<Exception>(() => service.LoadPrayerTimesAsync(Unknown, "X"));
            Assert.Equal("Namaz vakitleri yüklenemedi. Lütfen internet bağlantınızı kontrol edin.", ex.Message);
        }

        [Fact]
        public async Task ADistrictChangeOrACacheWithoutTodayRefetches()
        {
            using var services = Program.BuildServices();
            var service = Service(services);
            // With no cache at all, a refresh is needed.
            Assert.True(SmartMonthlyCache.NeedsRefresh(NewYork));

            SaveCache(NewYork, Key(0));
            Assert.False(SmartMonthlyCache.NeedsRefresh(NewYork));
            // A cache for another district needs a refresh. Loading London then replaces the whole
            // cache with London's rows.
            Assert.True(SmartMonthlyCache.NeedsRefresh(London));
            var london = await service.LoadPrayerTimesAsync(London, "LONDRA");
            Assert.All(london, v => Assert.Equal(London, v.IlceID));
            Assert.Equal(London, SmartMonthlyCache.Load().IlceID);

            // A cache whose days all lie before today needs a refresh even for the same district.
            // The refetch brings 30 days and leaves a valid cache.
            SaveCache(NewYork, Key(-2), Key(-1));
            Assert.True(SmartMonthlyCache.NeedsRefresh(NewYork));
            Assert.Equal(30, (await service.LoadPrayerTimesAsync(NewYork, "NEW YORK")).Count);
            Assert.True(SmartMonthlyCache.Load().IsValid());
        }

        [Fact]
        public void CachedDatesAreDdMmYyyyGregorianInAnyCultureAndTheWindowStartsToday()
        {
            var culture = CultureInfo.CurrentCulture;
            // th-TH uses the Buddhist calendar, whose year runs 543 ahead. A culture-dependent
            // format would therefore write different keys, and the cache must still read its
            // invariant Gregorian ones.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH"); // Buddhist calendar: year 2569
            try
            {
                var iso = DateTime.Today.AddDays(2).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // The rows are saved out of order, with one key in ISO form.
                SaveCache(NewYork, Key(3), iso, Key(-1), Key(7), Key(0), Key(1));

                Assert.Equal(Key(0), SmartMonthlyCache.GetToday().MiladiTarihKisa);
                // From today within seven days, only parseable keys count: Key(-1) is past, Key(7)
                // is outside days 0 to 6, and the ISO row does not parse. That leaves today,
                // tomorrow and day 3, in date order.
                Assert.Equal(new[] { Key(0), Key(1), Key(3) }, SmartMonthlyCache.GetNextDays(7).Select(v => v.MiladiTarihKisa));
                Assert.True(SmartMonthlyCache.TryParseDate(Key(0), out var date) && date == DateTime.Today);
                // A key that does not parse as dd.MM.yyyy becomes DateTime.MaxValue.
                Assert.Equal(DateTime.MaxValue, SmartMonthlyCache.ParseDateOrMax("2026-01-05"));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void TheNextMonthIsWantedOnlyInTheLastWeekAndWhileTheCacheLacksItsFirstDay()
        {
            var now = DateTime.Now;
            // For example, the 24th of a 31-day month gives 7 days left. At 7 or 8 days left the
            // answer depends on the hour, so it is not asserted.
            int daysLeft = DateTime.DaysInMonth(now.Year, now.Month) - now.Day;
            if (daysLeft <= 6 || daysLeft >= 9) // the two days in between depend on the hour
                Assert.Equal(daysLeft <= 6, SmartMonthlyCache.IsLastWeekOfMonth());
            Assert.False(SmartMonthlyCache.ShouldFetchNextMonth()); // no cache

            var first = new DateTime(now.Year, now.Month, 1).AddMonths(1);
            SaveCache(NewYork, Key(0), first.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            // The next month is not wanted while the cache already holds that month's first day.
            Assert.False(SmartMonthlyCache.ShouldFetchNextMonth());

            SaveCache(NewYork, Key(0));
            // Otherwise the answer follows IsLastWeekOfMonth.
            Assert.Equal(SmartMonthlyCache.IsLastWeekOfMonth(), SmartMonthlyCache.ShouldFetchNextMonth());
        }
    }
}
