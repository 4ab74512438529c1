/*
 * Holds one day's six times, sunrise included, as nullable strings; the trailing comments give
 * each one's Turkish name.
 */
using NamazVaktiApp.Core.Models.Old;

namespace NamazVaktiApp.Core.Models
{
    public class PrayerTimesResult
    {
        public string? Fajr { get; set; }       // Sabah
        public string? Sunrise { get; set; }   // Güneş
        public string? Dhuhr { get; set; }     // Öğle
        public string? Asr { get; set; }       // İkindi
        public string? Maghrib { get; set; }   // Akşam
        public string? Isha { get; set; }      // Yatsı
    }
}
