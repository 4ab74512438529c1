using System.Text.Json;
using NamazVaktiApp.Core.Models;

namespace NamazVaktiApp.Helpers
{
    /// <summary>
    /// What each of the five prayers does at its time, kept in the user's app data.
    /// </summary>
    public static class PrayerAudioManager
    {
        private static readonly string[] Prayers = { "Fajr", "Dhuhr", "Asr", "Maghrib", "Isha" };
        private const PrayerAudioMode DefaultMode = PrayerAudioMode.PlayAdhan;

        private static readonly string ConfigFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NamazVaktiApp", "prayer_audio.json");

        /// <summary>
        /// The five prayers in order; one not saved yet gets the default mode.
        /// </summary>
        public static List<PrayerAudioConfig> Load()
        {
            var saved = SafeFile.ReadWithRecovery(ConfigFile, json => JsonSerializer.Deserialize<List<PrayerAudioConfig>>(json))
                        ?? new List<PrayerAudioConfig>();
            return Prayers.Select(p => new PrayerAudioConfig { Prayer = p, Mode = GetMode(saved, p) }).ToList();
        }

        public static void Save(List<PrayerAudioConfig> configs)
        {
            SafeFile.WriteAllTextAtomic(ConfigFile, JsonSerializer.Serialize(configs));
        }

        public static PrayerAudioMode GetMode(List<PrayerAudioConfig> configs, string prayer)
        {
            return configs.FirstOrDefault(c => c.Prayer == prayer)?.Mode ?? DefaultMode;
        }
    }
}
