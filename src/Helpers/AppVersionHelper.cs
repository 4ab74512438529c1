/*
 * Builds the window title from the localized "AppTitle" text, a space and the current version.
 */
using NamazVaktiApp.Localization;

namespace NamazVaktiApp.Helpers
{
    public static class AppVersionHelper
    {
        public static string GetFullAppTitle() => $"{"AppTitle".Localized()} {VersionChecker.GetCurrentVersion()}";
    }
}
