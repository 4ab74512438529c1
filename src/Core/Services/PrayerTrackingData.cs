/*
 * Serializable shapes for prayer tracking: a per-day record with five prayer flags and an excused
 * flag, the stored container keyed by date, and the computed streak summary.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace NamazVaktiApp.Core.Services
{
    public class DailyPrayerRecord
    {
        public bool Fajr { get; set; }
        public bool Dhuhr { get; set; }
        public bool Asr { get; set; }
        public bool Maghrib { get; set; }
        public bool Isha { get; set; }
        /// <summary>
        /// Ranges from 0 to 5. A day can be both excused and full.
        /// </summary>
        public int CompletedCount => (Fajr ? 1 : 0) + (Dhuhr ? 1 : 0) + (Asr ? 1 : 0) + (Maghrib ? 1 : 0) + (Isha ? 1 : 0);
        public bool IsFullDay => CompletedCount == 5;
        // O gun namaz kilinmayacak (hayiz/sefer); pencereleri delmez.
        public bool Excused { get; set; }
    }

    public class PrayerTrackingData
    {
        /// <summary>
        /// Keys are yyyy-MM-dd dates in invariant culture. Days without an entry are read as blank
        /// records.
        /// </summary>
        public Dictionary<string, DailyPrayerRecord> Records { get; set; } = new Dictionary<string, DailyPrayerRecord>();
        public List<string> EarnedBadges { get; set; } = new List<string>();
        public QadaRecord QadaPrayers { get; set; } = new QadaRecord();
        // Kılınamayan namazlardan önceden ödenmiş toplam kaza sayısı (rozet için).
        public int QadaPaidTotal { get; set; }
        // Ramazan kümesinin ilk güni (yyyy-MM-dd); çözümlenemezse Ramazan rozeti verilmez.
        public string? RamadanStart { get; set; }
        public DateTime LastUpdated { get; set; } = DateTime.Now;
    }

    public class StreakInfo
    {
        public int CurrentStreak { get; set; }
        public int LongestStreak { get; set; }
        public int TotalDaysTracked { get; set; }
        public int TotalPrayersCompleted { get; set; }
        /// <summary>
        /// A percentage rounded to one decimal, e.g. 80.0.
        /// </summary>
        public double CompletionRate { get; set; }
    }
}
