/*
 * Builds the fixed list of reciters offered for audio. Each reciter has names in three languages
 * and a recordings address made of a shared audio root plus that reciter's own folder.
 */
using System.Collections.Generic;
namespace NamazVaktiApp.Core.Models
{
    public class ReciterRegistry
    {
        /// <summary>
        /// When the environment variable NAMAZVAKTI_AUDIO_CDN_URL is set, it replaces the default
        /// root. It is read once, when the type is first used, so changing it later has no effect
        /// until the process restarts. Each reciter folder is appended directly, so a replacement
        /// root needs its trailing slash.
        /// </summary>
        private static readonly string CdnBase = System.Environment.GetEnvironmentVariable("NAMAZVAKTI_AUDIO_CDN_URL") ?? "https://cdn.islamic.network/quran/audio-surah/128/";

        public static List<Reciter> GetAllReciters()
        {
            // Each call builds a new list, so a caller may change or reorder what it gets without
            // affecting later calls.
            return new List<Reciter>
            {
                new Reciter
                {
                    Id = "alafasy",
                    NameAR = "مشاري العفاسي",
                    NameTR = "Mişari Raşid Alafasi",
                    NameEN = "Mishary Rashid Alafasy",
                    BaseUrl = CdnBase + "ar.alafasy/",
                    Description = "Modern, melodik okuyuş"
                },
                new Reciter
                {
                    Id = "abdulbasit",
                    NameAR = "عبد الباسط عبد الصمد",
                    NameTR = "Abdulbasit Abdussamed",
                    NameEN = "Abdul Basit Abdul Samad",
                    BaseUrl = CdnBase + "ar.abdulbasitmurattal/",
                    Description = "Klasik, derin okuyuş"
                },
                new Reciter
                {
                    Id = "husary",
                    NameAR = "محمود خليل الحصري",
                    NameTR = "Mahmud Halil el-Husari",
                    NameEN = "Mahmoud Khalil Al-Hussary",
                    BaseUrl = CdnBase + "ar.husary/",
                    Description = "Tecvid üstatı, eğitim amaçlı"
                },
                new Reciter
                {
                    Id = "sudais",
                    NameAR = "عبد الرحمن السديس",
                    NameTR = "Abdurrahman es-Sudeys",
                    NameEN = "Abdurrahman As-Sudais",
                    BaseUrl = CdnBase + "ar.abdurrahmaansudais/",
                    Description = "Kabe imamı, güçlü ses"
                },
                new Reciter
                {
                    Id = "minshawi",
                    NameAR = "محمد صديق المنشاوي",
                    NameTR = "Muhammed Sıddık el-Minşavi",
                    NameEN = "Mohamed Siddiq El-Minshawi",
                    BaseUrl = CdnBase + "ar.minshawi/",
                    Description = "Efsanevi okuyuş"
                }
            };
        }
    }
}
