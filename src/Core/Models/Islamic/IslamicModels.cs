using System.Collections.Generic;

namespace NamazVaktiApp.Core.Models.Islamic
{
    /// <summary>One surah of the Qur'an (surahs.json).</summary>
    public class SurahModel
    {
        public int Number { get; set; }
        public string NameTr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public int VerseCount { get; set; }
    }

    /// <summary>A group of supplications (prayers.json).</summary>
    public class PrayerCategory
    {
        public string Title { get; set; } = "";
        public string TitleEn { get; set; } = "";
        public List<PrayerItem> Prayers { get; set; } = new List<PrayerItem>();
    }

    /// <summary>One supplication inside a PrayerCategory.</summary>
    public class PrayerItem
    {
        public string Title { get; set; } = "";
        public string Arabic { get; set; } = "";
        public string Transliteration { get; set; } = "";
        public string Meaning { get; set; } = "";
    }

    /// <summary>The hadith collection (hadith_40.json).</summary>
    public class HadithCollection
    {
        public List<HadithModel> Hadiths { get; set; } = new List<HadithModel>();
    }

    public class HadithModel
    {
        public int Number { get; set; }
        public string Text { get; set; } = "";
        public string TextEn { get; set; } = "";
        public string Source { get; set; } = "";
    }

    /// <summary>One topic with the view of each of the four Sunni madhabs (madhab_comparison.json).</summary>
    public class MadhabComparisonTopic
    {
        public string Topic { get; set; } = "";
        public string Hanafi { get; set; } = "";
        public string Shafii { get; set; } = "";
        public string Maliki { get; set; } = "";
        public string Hanbali { get; set; } = "";
    }

    /// <summary>One of the 32 farz (farz.json). Group is one of Iman, Islam, Abdest, Gusul, Teyemmum, Namaz.</summary>
    public class FarzModel
    {
        public string Group { get; set; } = "";
        public int OrderInGroup { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
    }
}
