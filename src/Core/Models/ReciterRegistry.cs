using System.Collections.Generic;
namespace NamazVaktiApp.Core.Models
{
    public class ReciterRegistry
    {
        /// <summary>
        /// A new list is built on every call, so a caller may reorder or change it without
        /// affecting other callers. Each Id is a short lowercase key kept separate from BaseUrl.
        /// Every BaseUrl ends in "/" and differs from the others only in its last path segment.
        /// Display code chooses between NameTR and NameEN through GetLocalizedName.
        /// </summary>
        public static List<Reciter> GetAllReciters()
        {
            return new List<Reciter>
            {
                new Reciter
                {
                    Id = "alafasy",
                    NameAR = "مشاري العفاسي",
                    NameTR = "Mişari Raşid Alafasi",
                    NameEN = "Mishary Rashid Alafasy",
                    BaseUrl = "https://cdn.islamic.network/quran/audio-surah/128/ar.alafasy/",
                    Description = "Modern, melodik okuyuş"
                },
                new Reciter
                {
                    Id = "abdulbasit",
                    NameAR = "عبد الباسط عبد الصمد",
                    NameTR = "Abdulbasit Abdussamed",
                    NameEN = "Abdul Basit Abdul Samad",
                    BaseUrl = "https://cdn.islamic.network/quran/audio-surah/128/ar.abdulbasitmurattal/",
                    Description = "Klasik, derin okuyuş"
                },
                new Reciter
                {
                    Id = "husary",
                    NameAR = "محمود خليل الحصري",
                    NameTR = "Mahmud Halil el-Husari",
                    NameEN = "Mahmoud Khalil Al-Hussary",
                    BaseUrl = "https://cdn.islamic.network/quran/audio-surah/128/ar.husary/",
                    Description = "Tecvid üstatı, eğitim amaçlı"
                },
                new Reciter
                {
                    Id = "sudais",
                    NameAR = "عبد الرحمن السديس",
                    NameTR = "Abdurrahman es-Sudeys",
                    NameEN = "Abdurrahman As-Sudais",
                    BaseUrl = "https://cdn.islamic.network/quran/audio-surah/128/ar.abdurrahmaansudais/",
                    Description = "Kabe imamı, güçlü ses"
                },
                new Reciter
                {
                    Id = "minshawi",
                    NameAR = "محمد صديق المنشاوي",
                    NameTR = "Muhammed Sıddık el-Minşavi",
                    NameEN = "Mohamed Siddiq El-Minshawi",
                    BaseUrl = "https://cdn.islamic.network/quran/audio-surah/128/ar.minshawi/",
                    Description = "Efsanevi okuyuş"
                }
            };
        }
    }
}
