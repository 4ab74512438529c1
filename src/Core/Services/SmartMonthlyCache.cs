/*
 * Keeps a month of district prayer times in one JSON file under the user's application data folder
 * and answers date questions from it. Load, Save and Clear share one lock, so file access from
 * several threads is serialized. The date queries reload the file on every call, so they always
 * see the last save. NeedsRefresh and ShouldFetchNextMonth decide when new data must be fetched,
 * and the caller then hands that data to Save.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using NamazVaktiApp.Core.Models;
using NamazVaktiApp.Helpers;

namespace NamazVaktiApp.Core.Services
{
    /// <summary>
    /// İlk açılışta İLÇE VAKİTLERİ çekilir ve kaydedilir
    /// Tüm hesaplamalar (kalan süre, sayaçlar) bu cache'ten yapılır
    /// </summary>
    public static class SmartMonthlyCache
    {
        // İş parcacığı modeli
        private static readonly object _fileLock = new object();

        #region Cache Yönetimi
        
        private static readonly string CacheFolder = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "NamazVaktiApp"
        );
        
        private static readonly string CacheFile = Path.Combine(CacheFolder, "monthly_prayer_cache.json");

        /// <summary>
        /// Monthly Cache'ten veri yükle
        /// </summary>
        public static Core.Models.New.MonthlyCacheModel? Load()
        {
            lock (_fileLock)
            {
                try
                {
                    // Any exception while reading or deserializing comes back as null, which
                    // NeedsRefresh treats as a reason to refetch.
                    return SafeFile.ReadWithRecovery(CacheFile,
                        json => JsonSerializer.Deserialize<Core.Models.New.MonthlyCacheModel>(json));
                }
                catch
                {
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Monthly Cache'e kaydet
        /// </summary>
        public static void Save(Core.Models.New.MonthlyCacheModel cache)
        {
            lock (_fileLock)
            {
                try
                {
                    var options = new JsonSerializerOptions { WriteIndented = true };
                    string json = JsonSerializer.Serialize(cache, options);
                    // A failed save is only logged, so callers get no error and the next Load
                    // returns whatever is on disk.
                    SafeFile.WriteAllTextAtomic(CacheFile, json);
                }
                catch (Exception ex)
                {
                    StartupLog.Write($"Monthly cache save failed: {ex.Message}");
                }
            }
        }
        
        /// <summary>
        /// Cache'i temizle (ilçe değiştiğinde)
        /// </summary>
        public static void Clear()
        {
            lock (_fileLock)
            {
                // The .bak and .tmp companions are deleted along with the main file, so no older
                // copy of the cache is left beside it. Each deletion swallows its own failure, so
                // the remaining deletions still run.
                foreach (var f in new[] { CacheFile, CacheFile + ".bak", CacheFile + ".tmp" })
                {
                    try { if (File.Exists(f)) File.Delete(f); } catch { }
                }
            }
        }

        #endregion

        #region Akıllı Hesaplamalar (Cache'ten)

        /// <summary>Tarih string'ini DateTime'a çevirir (dd.MM.yyyy); başarısız olursa false.</summary>
        public static bool TryParseDate(string? text, out DateTime date)
        {
            // Only a dotted form with a two-digit day, a two-digit month and a four-digit year
            // parses. A day or month written without a leading zero returns false, and so does
            // null.
            return DateTime.TryParseExact(text, "dd.MM.yyyy",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out date);
        }

        /// <summary>Tarih string'ini DateTime'a çevirir; geçersizse DateTime.MaxValue döner (sıralama için).</summary>
        public static DateTime ParseDateOrMax(string? text)
        {
            // Unparseable text maps to MaxValue, so such entries sort after every real date.
            return TryParseDate(text, out var date) ? date : DateTime.MaxValue;
        }

        /// <summary>
        /// Cache yenileme gerekli mi?
        /// </summary>
        public static bool NeedsRefresh(string ilceID)
        {
            var cache = Load();
            
            // Cache yok → yenile
            if (cache == null)
                return true;
            
            // İlçe değişmiş → yenile
            if (cache.IlceID != ilceID)
                return true;
            
            // Cache geçersiz → yenile
            if (!cache.IsValid())
                return true;
            
            return false;
        }
        
        /// <summary>
        /// Bugünün vakitlerini getir
        /// </summary>
        public static Core.Models.New.VakitGun? GetToday()
        {
            return GetForDate(DateTime.Now);
        }

        public static Core.Models.New.VakitGun? GetForDate(DateTime date)
        {
            return Load()?.GetVakitForDate(date);
        }

        /// <summary>
        /// Yarının vakitlerini getir
        /// </summary>
        public static Core.Models.New.VakitGun? GetTomorrow()
        {
            return GetForDate(DateTime.Now.AddDays(1));
        }
        
        /// <summary>
        /// Bugünden itibaren N gün sonrasına kadar olan vakitleri getir
        /// </summary>
        public static List<Core.Models.New.VakitGun> GetNextDays(int days)
        {
            var cache = Load();
            if (cache?.Vakitler == null)
                return new List<Core.Models.New.VakitGun>();

            // The window runs from the start of today up to, but not including, today plus days.
            // With days = 3 it covers today and the next two days, and days <= 0 yields an empty
            // list. Entries with unparseable dates are dropped, and the result is sorted by date
            // rather than by file order.
            var today = DateTime.Now.Date;
            var end = today.AddDays(days);

            return cache.Vakitler
                .Select(v => new { Vakit = v, Parsed = TryParseDate(v.MiladiTarihKisa, out var d), Date = d })
                .Where(x => x.Parsed && x.Date >= today && x.Date < end)
                .OrderBy(x => x.Date)
                .Select(x => x.Vakit)
                .ToList();
        }
        
        /// <summary>
        /// Ayın son haftasında mıyız? (ay sonuna 7 gün veya daha az)
        /// </summary>
        public static bool IsLastWeekOfMonth()
        {
            var now = DateTime.Now;
            // Counts whole days from now until midnight at the start of the month's last day. In a
            // 31-day month at noon on the 24th the span is 6.5 days, truncated to 6, so it counts
            // as the last week. Noon on the 23rd gives 7 and also counts; noon on the 22nd gives 8
            // and does not.
            var daysUntilMonthEnd = (new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month)) - now).Days;
            return daysUntilMonthEnd <= 7;
        }
        
        /// <summary>
        /// Bir sonraki ay verilerini çekmeli miyiz?
        /// </summary>
        public static bool ShouldFetchNextMonth()
        {
            var cache = Load();
            if (cache == null)
                return false;

            if (!IsLastWeekOfMonth())
                return false;

            // Fetching is suggested only when a cache exists, the last week has begun and the
            // cache lacks the next month's first day. AddMonths handles the rollover from December
            // to January.
            var nextMonth = DateTime.Now.AddMonths(1);
            var nextMonthFirstDay = new DateTime(nextMonth.Year, nextMonth.Month, 1);
            return cache.GetVakitForDate(nextMonthFirstDay) == null;
        }
        
        #endregion
    }
}
