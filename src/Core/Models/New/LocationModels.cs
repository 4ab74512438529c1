/*
 * Location rows as the API returns them: an id, a Turkish name and an English name. Each row gives
 * its display name through one shared rule that looks at the current interface language.
 */
namespace NamazVaktiApp.Core.Models.New
{
    public class UlkeResponse
    {
        /// <summary>
        /// Empty-string defaults mean a field missing from the JSON reads as "" and never as null.
        /// </summary>
        public string UlkeID { get; set; } = "";
        public string UlkeAdi { get; set; } = "";
        public string UlkeAdiEn { get; set; } = "";

        public string GetLocalizedName() => LocalizedName.Pick(UlkeAdi, UlkeAdiEn);
    }

    public class SehirResponse
    {
        public string SehirID { get; set; } = "";
        public string SehirAdi { get; set; } = "";
        public string SehirAdiEn { get; set; } = "";

        public string GetLocalizedName() => LocalizedName.Pick(SehirAdi, SehirAdiEn);
    }

    public class IlceResponse
    {
        public string IlceID { get; set; } = "";
        public string IlceAdi { get; set; } = "";
        public string IlceAdiEn { get; set; } = "";

        public string GetLocalizedName() => LocalizedName.Pick(IlceAdi, IlceAdiEn);
    }

    internal static class LocalizedName
    {
        /// <summary>
        /// The Turkish name in Turkish; otherwise the English one, or the Turkish one when it has none.
        /// </summary>
        public static string Pick(string turkish, string english)
        {
            // For example, with language "en" and an empty English name the Turkish name is
            // returned. Any language other than "tr" with an English name gives the English one.
            if (Localization.LocalizationManager.CurrentLanguage == "tr" || string.IsNullOrEmpty(english))
                return turkish;
            return english;
        }
    }
}
