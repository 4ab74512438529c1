/*
 * Supplies daily prayer time entries for a district, reading them from SmartMonthlyCache when
 * possible and fetching them through NewApiClient otherwise. LoadPrayerTimesAsync is the central
 * path: it returns cached data unless the cache reports it needs a refresh, tries the API up to
 * three times, falls back to whatever cache exists, and saves fresh results before starting a
 * background merge of further dates. The day-based getters read the cache first, call
 * LoadPrayerTimesAsync only when the cache cannot answer, and then read the cache again. The
 * country, city and district lookups pass straight through to the API client.
 */
using NamazVaktiApp.Core.Api;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Core.Models.New;

namespace NamazVaktiApp.Core.Services;

public class NewPrayerTimeService
{
    private readonly NewApiClient _api;

    public NewPrayerTimeService(NewApiClient api)
    {
        _api = api;
    }

    /// <summary>
    /// Load prayer times — smart cache first, then API if needed
    /// Prevents excessive API calls
    /// </summary>
    public async Task<List<VakitGun>> LoadPrayerTimesAsync(string ilceID, string ilceAdi)
    {
        // 1. Check smart cache first
        if (!SmartMonthlyCache.NeedsRefresh(ilceID))
        {
            // Reached only when NeedsRefresh reports the cache as current for this district; an
            // empty or unreadable cache still falls through to the API.
            var cached = SmartMonthlyCache.Load();
            if (cached?.Vakitler != null && cached.Vakitler.Count > 0)
                return cached.Vakitler;
        }

        // 2. Fetch from API with retry (max 3 attempts)
        List<VakitGun>? vakitler = null;
        int maxAttempts = 3;

        // Stops early on the first non-empty result. A null or empty reply without an exception
        // goes straight to the next attempt with no delay.
        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                vakitler = await _api.GetVakitlerAsync(ilceID);
                if (vakitler != null && vakitler.Count > 0)
                    break;
            }
            catch (Exception ex)
            {
                // Log error but continue to retry or use cache
                System.Diagnostics.Debug.WriteLine($"[NewPrayerTimeService] API attempt {attempt} failed: {ex.Message}");
                
                // Waits 1000 ms after a failed first attempt and 2000 ms after a failed second
                // one; nothing waits after the third, because the loop ends there.
                if (attempt < maxAttempts)
                    await Task.Delay(1000 * attempt); // Linear backoff
            }
        }

        // 3. If API fails, use old cache as fallback
        if (vakitler == null || vakitler.Count == 0)
        {
            // Uses the cache as loaded, even if NeedsRefresh marked it for refresh, so old data is
            // preferred over an error; the caller gets the exception only when no cached entries
            // exist.
            var fallback = SmartMonthlyCache.Load()?.Vakitler;
            if (fallback == null || fallback.Count == 0)
                throw new Exception("Namaz vakitleri yüklenemedi. Lütfen internet bağlantınızı kontrol edin.");
            return fallback;
        }

        // 4. Save to cache
        var cacheModel = new MonthlyCacheModel
        {
            GeneratedAt = DateTime.Now,
            IlceID = ilceID,
            IlceAdi = ilceAdi,
            Vakitler = vakitler
        };
        // The fresh list replaces the whole cache before the sync time is recorded, and the
        // next-month merge below starts only after this save.
        SmartMonthlyCache.Save(cacheModel);
        TimeAgoHelper.MarkSyncSuccess();

        // 5. Auto-fetch next month if needed (background)
        _ = Task.Run(async () =>
        {
            // Runs unawaited on the thread pool, so the caller gets its result without waiting;
            // failures are only written to debug output.
            try { await CheckAndFetchNextMonthAsync(ilceID, ilceAdi); }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[NewPrayerTimeService] Next month fetch failed: {ex.Message}");
            }
        });

        return vakitler;
    }

    private async Task CheckAndFetchNextMonthAsync(string ilceID, string ilceAdi)
    {
        // SmartMonthlyCache decides whether more days are needed; the fetch below uses the same
        // district ID as the main load.
        if (!SmartMonthlyCache.ShouldFetchNextMonth())
            return;

        var vakitler = await _api.GetVakitlerAsync(ilceID);
        if (vakitler == null || vakitler.Count == 0)
            return;

        // Reads the stored cache again instead of reusing the list just saved, and builds an empty
        // model if nothing is stored.
        var existing = SmartMonthlyCache.Load();
        if (existing == null)
        {
            existing = new MonthlyCacheModel
            {
                GeneratedAt = DateTime.Now,
                IlceID = ilceID,
                IlceAdi = ilceAdi,
                Vakitler = new List<VakitGun>()
            };
        }

        // Merge: add dates not already in cache
        var existingDates = new HashSet<string>(
            existing.Vakitler?.Select(v => v.MiladiTarihKisa ?? "") ?? Enumerable.Empty<string>());

        foreach (var v in vakitler)
        {
            // Entries are matched by MiladiTarihKisa: a fetched day is added only if it has a
            // non-empty date that is not already cached. If the cache holds 30 dates and the reply
            // holds those 30 plus 5 new ones, only the 5 are appended.
            if (!string.IsNullOrEmpty(v.MiladiTarihKisa) && !existingDates.Contains(v.MiladiTarihKisa))
                existing.Vakitler?.Add(v);
        }

        // Orders the merged list by the value SmartMonthlyCache.ParseDateOrMax returns for each
        // short date and saves it; if Vakitler was null, it stays null.
        existing.Vakitler = existing.Vakitler?.OrderBy(v => SmartMonthlyCache.ParseDateOrMax(v.MiladiTarihKisa)).ToList();
        SmartMonthlyCache.Save(existing);
    }

    public async Task<VakitGun?> GetTodayAsync(string ilceID, string ilceAdi)
    {
        // A cache hit answers without a network call or a refresh check.
        var cached = SmartMonthlyCache.GetToday();
        if (cached != null) return cached;

        // Can throw when neither the API nor the cache has data, and that exception reaches the
        // caller.
        var vakitler = await LoadPrayerTimesAsync(ilceID, ilceAdi);
        if (vakitler == null || vakitler.Count == 0) return null;

        var today = SmartMonthlyCache.GetToday();
        // If today's entry is still missing after a load, the district IDs and dates of the first
        // five cached entries go to debug output and null is returned.
        if (today == null) // diagnostic
        {
            var cache = SmartMonthlyCache.Load();
            if (cache?.Vakitler != null)
                foreach (var v in cache.Vakitler.Take(5))
                    System.Diagnostics.Debug.WriteLine($"[GetToday] fallback: cached.IlceID={v.IlceID} MiladiKisa={v.MiladiTarihKisa}");
        }
        return today;
    }

    public async Task<VakitGun?> GetTomorrowAsync(string ilceID, string ilceAdi)
    {
        var cached = SmartMonthlyCache.GetTomorrow();
        if (cached != null) return cached;

        // The loaded list is ignored; the answer comes from the cache that LoadPrayerTimesAsync
        // has just updated.
        await LoadPrayerTimesAsync(ilceID, ilceAdi);
        return SmartMonthlyCache.GetTomorrow();
    }

    public async Task<List<VakitGun>?> GetNext7DaysAsync(string ilceID, string ilceAdi)
    {
        var cachedDays = SmartMonthlyCache.GetNextDays(7);
        // Fewer than seven cached days triggers a load, and the second read can still return fewer
        // than seven.
        if (cachedDays.Count >= 7) return cachedDays;

        await LoadPrayerTimesAsync(ilceID, ilceAdi);
        return SmartMonthlyCache.GetNextDays(7);
    }

    public async Task<List<VakitGun>?> GetNext30DaysAsync(string ilceID, string ilceAdi)
    {
        // First check if we already have enough data in the cache
        var days = SmartMonthlyCache.GetNextDays(30);
        
        // If we have 30 days, returning immediately is fast (no network)
        if (days.Count >= 30)
            return days;

        // If not enough, we must fetch.
        var fetched = await LoadPrayerTimesAsync(ilceID, ilceAdi);
        
        if (fetched == null || fetched.Count == 0)
        {
            // Use what we have
            return days.Count > 0 ? days : null;
        }

        // Now get the days from the freshly updated cache
        return SmartMonthlyCache.GetNextDays(30);
    }

    public async Task<List<UlkeResponse>?> GetUlkelerAsync()
    {
        return await _api.GetUlkelerAsync();
    }

    public async Task<List<SehirResponse>?> GetSehirlerAsync(string ulkeID)
    {
        // A null or empty parent ID returns null without calling the API; GetIlcelerAsync follows
        // the same rule.
        if (string.IsNullOrEmpty(ulkeID)) return null;
        return await _api.GetSehirlerAsync(ulkeID);
    }

    public async Task<List<IlceResponse>?> GetIlcelerAsync(string sehirID)
    {
        if (string.IsNullOrEmpty(sehirID)) return null;
        return await _api.GetIlcelerAsync(sehirID);
    }

    /// <summary>
    /// Clear location cache (call when location changes)
    /// </summary>
    public void ClearLocationCache()
    {
        // Only the API client's location cache is cleared; SmartMonthlyCache is not touched here.
        _api.ClearLocationCache();
    }
}
