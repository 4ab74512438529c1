/*
 * Keeps the daily prayer log, earned badge ids, qada counts and Ramadan start in one
 * PrayerTrackingData object, loaded from a JSON file under roaming AppData when the singleton is
 * first used. Each mutating method changes the in-memory data and then saves the whole object.
 * Read methods derive streaks, totals and recent-day windows from the date-keyed records and fill
 * missing days with blank records that are not stored. BadgeService reads these results and
 * records awards through CheckAndAwardBadge.
 */
using System.Text.Json;

namespace NamazVaktiApp.Core.Services;

/// <summary>
/// Singleton — Günlük namaz kılma takibi servisi
/// Streak hesaplama, tamamlanma oranı, rozet sistemi dahil
/// </summary>
public class PrayerTrackingService
{
    private static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NamazVaktiApp");
    private static readonly string DataFile = Path.Combine(DataFolder, "prayer_tracking.json");

    private static PrayerTrackingService? _instance;

    /// <summary>
    /// Created on first access, and creation also loads the file.
    /// </summary>
    public static PrayerTrackingService Instance => _instance ??= new PrayerTrackingService();

    private PrayerTrackingData _data = new();

    private PrayerTrackingService()
    {
        Load();
    }

    private void Load()
    {
        try
        {
            // A null result and any thrown error both leave an empty data set, so _data is never
            // null.
            _data = NamazVaktiApp.Helpers.SafeFile.ReadWithRecovery(
                       DataFile,
                       json => JsonSerializer.Deserialize<PrayerTrackingData>(json)
                   ) ?? new PrayerTrackingData();
        }
        catch
        {
            _data = new PrayerTrackingData();
        }
    }

    private void Save()
    {
        try
        {
            // Errors are logged instead of thrown, so in-memory changes remain even when a write
            // fails, until a later save succeeds.
            _data.LastUpdated = DateTime.Now;
            var options = new JsonSerializerOptions { WriteIndented = true };
            NamazVaktiApp.Helpers.SafeFile.WriteAllTextAtomic(DataFile, JsonSerializer.Serialize(_data, options));
        }
        catch (Exception ex)
        {
            NamazVaktiApp.Helpers.StartupLog.Write($"Prayer tracking save failed: {ex.Message}");
        }
    }

    private static string DateKey(DateTime date)
    {
        // Invariant culture keeps keys identical whatever the user's locale and calendar.
        return date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }

    public DailyPrayerRecord GetRecord(DateTime date)
    {
        var key = DateKey(date);
        // A missing day yields a new blank record that is not added to Records, so changes made to
        // it are not kept.
        return _data.Records.TryGetValue(key, out var rec) ? rec : new DailyPrayerRecord();
    }

    public void SetPrayer(DateTime date, string prayerName, bool completed)
    {
        var key = DateKey(date);
        if (!_data.Records.ContainsKey(key))
            _data.Records[key] = new DailyPrayerRecord();

        var record = _data.Records[key];

        // An unknown name changes no flag, but the empty record created above is still stored and
        // saved.
        switch (prayerName)
        {
            case "Fajr": record.Fajr = completed; break;
            case "Dhuhr": record.Dhuhr = completed; break;
            case "Asr": record.Asr = completed; break;
            case "Maghrib": record.Maghrib = completed; break;
            case "Isha": record.Isha = completed; break;
        }

        Save();
    }

    public bool IsExcused(DateTime date)
    {
        return GetRecord(date).Excused;
    }

    public void SetExcused(DateTime date, bool excused)
    {
        var key = DateKey(date);
        if (!_data.Records.TryGetValue(key, out var record))
        {
            // Clearing the flag on a day with no record does nothing and skips the save.
            if (!excused) return;
            record = new DailyPrayerRecord();
            _data.Records[key] = record;
        }
        record.Excused = excused;
        // İzni kaldırınca 0 namaz olan gün tamamen silinsin (streak'i kırmasın)
        if (!excused && record.CompletedCount == 0)
            _data.Records.Remove(key);
        Save();
    }

    /// <summary>
    /// Ramazan başlangıç tarihini kaydet.
    /// Aynı tarih varsa değiştirme.
    /// </summary>
    public void SetRamadanStart(DateTime start)
    {
        var key = DateKey(start);
        // Saves only when the stored date actually changes.
        if (_data.RamadanStart == key) return;
        _data.RamadanStart = key;
        Save();
    }

    public bool GetPrayer(DateTime date, string prayerName)
    {
        var record = GetRecord(date);
        return prayerName switch
        {
            "Fajr" => record.Fajr,
            "Dhuhr" => record.Dhuhr,
            "Asr" => record.Asr,
            "Maghrib" => record.Maghrib,
            "Isha" => record.Isha,
            _ => false
        };
    }

    // ---- İstatistikler ----

    public StreakInfo GetStreakInfo()
    {
        var today = DateTime.Today;
        int currentStreak = 0;
        int longestStreak = 0;
        int runningStreak = 0;
        bool streakBroken = false;

        // Walks back 365 days from today. Example: today incomplete, yesterday and the day before
        // full, three days ago missed gives currentStreak 2, and the walk continues to find
        // longestStreak.
        for (int i = 0; i < 365; i++)
        {
            var date = today.AddDays(-i);
            var key = DateKey(date);
            bool isFullDay = _data.Records.TryGetValue(key, out var rec) && rec.IsFullDay;

            // İzinli gün (tam değil) → streak'i kırmaz, atla
            if (rec != null && rec.Excused && !isFullDay) continue;

            // Bugün henüz tamamlanmadıysa streak'i kırmaz
            if (i == 0 && !isFullDay) continue;

            if (isFullDay)
            {
                runningStreak++;
                // After the first break, currentStreak stops following runningStreak, so it counts
                // only the run ending at today or yesterday.
                if (!streakBroken) currentStreak = runningStreak;
            }
            else
            {
                streakBroken = true;
                longestStreak = Math.Max(longestStreak, runningStreak);
                runningStreak = 0;
            }
        }

        longestStreak = Math.Max(longestStreak, runningStreak);

        int totalDays = _data.Records.Values.Count(r => r.CompletedCount > 0);
        int totalPrayers = _data.Records.Values.Sum(r => r.CompletedCount);
        // Totals use all stored records, not just the 365-day walk. Example: 12 prayers on 3
        // tracked days gives 12 / 15 × 100 = 80.0.
        double rate = totalDays > 0 ? (double)totalPrayers / (totalDays * 5) * 100 : 0;

        return new StreakInfo
        {
            CurrentStreak = currentStreak,
            LongestStreak = longestStreak,
            TotalDaysTracked = totalDays,
            TotalPrayersCompleted = totalPrayers,
            CompletionRate = Math.Round(rate, 1)
        };
    }

    public List<(DateTime date, DailyPrayerRecord record)> GetLastDays(int days = 30)
    {
        var results = new List<(DateTime, DailyPrayerRecord)>();

        // Returns days oldest first with today last. A days value of 0 or less gives an empty
        // list.
        for (int i = days - 1; i >= 0; i--)
        {
            var date = DateTime.Today.AddDays(-i);
            var key = DateKey(date);
            var record = _data.Records.TryGetValue(key, out var rec) ? rec : new DailyPrayerRecord();
            results.Add((date, record));
        }

        return results;
    }

    // ---- Badges ----

    public List<string> GetEarnedBadges() => _data.EarnedBadges;

    /// <summary>
    /// Returns false for an id that is already present, so each badge is announced once. A save
    /// happens only on a new award.
    /// </summary>
    public bool CheckAndAwardBadge(string badgeId)
    {
        if (_data.EarnedBadges.Contains(badgeId)) return false;

        _data.EarnedBadges.Add(badgeId);
        Save();
        return true;
    }

    /// <summary>
    /// Rozet kazanılmışsa kayıttan düş.
    /// </summary>
    public void RevokeIfAwarded(string badgeId)
    {
        if (!_data.EarnedBadges.Contains(badgeId)) return;
        _data.EarnedBadges.Remove(badgeId);
        Save();
    }

    /// <summary>
    /// Returns the live object, so callers see later changes, and changes made by callers are
    /// written only on the next save.
    /// </summary>
    public PrayerTrackingData GetRawData() => _data;

    // ---- Kaza (Qada) Prayers ----

    public QadaRecord GetQadaRecord() => _data.QadaPrayers;

    public void AddQada(string prayerName, int count = 1)
    {
        // Unknown names change no counter but still trigger a save.
        switch (prayerName)
        {
            case "Fajr": _data.QadaPrayers.Fajr += count; break;
            case "Dhuhr": _data.QadaPrayers.Dhuhr += count; break;
            case "Asr": _data.QadaPrayers.Asr += count; break;
            case "Maghrib": _data.QadaPrayers.Maghrib += count; break;
            case "Isha": _data.QadaPrayers.Isha += count; break;
        }
        Save();
    }

    public void ReduceQada(string prayerName, int count = 1)
    {
        int before = _data.QadaPrayers.Total;
        ReduceQadaCore(prayerName, count);
        // Ödenen sayacı hesapla
        _data.QadaPaidTotal += Math.Max(0, before - _data.QadaPrayers.Total);
        Save();
    }

    private void ReduceQadaCore(string prayerName, int count)
    {
        switch (prayerName)
        {
            case "Fajr": _data.QadaPrayers.Fajr = Math.Max(0, _data.QadaPrayers.Fajr - count); break;
            case "Dhuhr": _data.QadaPrayers.Dhuhr = Math.Max(0, _data.QadaPrayers.Dhuhr - count); break;
            case "Asr": _data.QadaPrayers.Asr = Math.Max(0, _data.QadaPrayers.Asr - count); break;
            case "Maghrib": _data.QadaPrayers.Maghrib = Math.Max(0, _data.QadaPrayers.Maghrib - count); break;
            case "Isha": _data.QadaPrayers.Isha = Math.Max(0, _data.QadaPrayers.Isha - count); break;
        }
        Save();
    }
}
