using System.Globalization;
using NamazVaktiApp.Resources;

namespace NamazVaktiApp.Localization
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// The text of a resource key in the current language; a key without a text shows the key.
        /// </summary>
        public static string Localized(this string key)
        {
            return Strings.ResourceManager.GetString(key, new CultureInfo(LocalizationManager.CurrentLanguage)) ?? key;
        }

        public static string Localized(this string key, params object[] args)
        {
            return string.Format(key.Localized(), args);
        }

        public static string LocalizedUpper(this string key)
        {
            return key.Localized().ToUpper(new CultureInfo(LocalizationManager.CurrentLanguage));
        }
    }
}
