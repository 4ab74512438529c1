using System.Globalization;
using NamazVaktiApp.Resources;

namespace NamazVaktiApp.Localization
{
    /// <summary>
    /// The interface language: "tr" (the neutral resources) or "en".
    /// </summary>
    public static class LocalizationManager
    {
        public static string CurrentLanguage { get; private set; } = "tr";

        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Accepts "tr", "en" or a culture name such as "en-US"; anything not English is Turkish.
        /// With save set, the choice is also stored in the settings.
        /// </summary>
        public static void SetLanguage(string language, bool save = true)
        {
            CurrentLanguage = (language ?? "").StartsWith("en", StringComparison.OrdinalIgnoreCase) ? "en" : "tr";
            var culture = new CultureInfo(CurrentLanguage);
            Strings.Culture = culture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

            if (save)
            {
                Settings.Default.Language = CurrentLanguage;
                Settings.Default.Save();
            }

            LanguageChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
