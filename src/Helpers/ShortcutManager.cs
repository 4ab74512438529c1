/*
 * Loads and saves the list of keyboard shortcuts as indented JSON in a file under the user's
 * roaming app data. Load falls back to a built-in default list when the read gives nothing.
 * ResetToDefaults writes that same default list over the file.
 */
using System.Text.Json;

namespace NamazVaktiApp.Helpers
{
    public class ShortcutConfig
    {
        /// <summary>
        /// The action's resource key, which also names its description.
        /// </summary>
        public string ActionKey { get; set; } = "";

        /// <summary>
        /// The key combination as shown, e.g. "Ctrl+Alt+S".
        /// </summary>
        public string KeyCombination { get; set; } = "";

        /// <summary>
        /// Defaults to true, so an entry whose JSON lacks this field stays enabled. The built-in
        /// defaults rely on this, since they never set it.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// The keyboard shortcuts, kept in the user's app data.
    /// </summary>
    public static class ShortcutManager
    {
        private static readonly string ShortcutsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NamazVaktiApp", "shortcuts.json");

        public static List<ShortcutConfig> Load()
        {
            // Only a null result falls back to the defaults. A file holding "[]" loads as an empty
            // list, with no shortcuts at all.
            return SafeFile.ReadWithRecovery(ShortcutsFile, json => JsonSerializer.Deserialize<List<ShortcutConfig>>(json))
                   ?? GetDefaults();
        }

        public static void Save(List<ShortcutConfig> shortcuts)
        {
            SafeFile.WriteAllTextAtomic(ShortcutsFile, JsonSerializer.Serialize(shortcuts, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static void ResetToDefaults()
        {
            // Only writes the file. Callers that hold a list must call Load again to see the
            // defaults.
            Save(GetDefaults());
        }

        /// <summary>
        /// A new list on every call, so callers may change it without affecting later defaults.
        /// </summary>
        private static List<ShortcutConfig> GetDefaults()
        {
            return new List<ShortcutConfig>
            {
                new() { ActionKey = "ShortcutToggleVisibility", KeyCombination = "Ctrl+Alt+N" },
                new() { ActionKey = "ShortcutSettings", KeyCombination = "Ctrl+Alt+S" },
                new() { ActionKey = "ShortcutDashboard", KeyCombination = "Ctrl+Alt+D" },
                new() { ActionKey = "ShortcutCalendar", KeyCombination = "Ctrl+Alt+C" },
                new() { ActionKey = "ShortcutIslamicLibrary", KeyCombination = "Ctrl+Alt+L" },
                new() { ActionKey = "ShortcutNextPrayer", KeyCombination = "Ctrl+Alt+P" },
                new() { ActionKey = "ShortcutRefresh", KeyCombination = "Ctrl+Alt+R" },
                new() { ActionKey = "ShortcutAlwaysOnTop", KeyCombination = "Ctrl+Alt+T" },
                new() { ActionKey = "ShortcutOpacity50", KeyCombination = "Ctrl+Alt+5" },
                new() { ActionKey = "ShortcutOpacity75", KeyCombination = "Ctrl+Alt+7" },
                new() { ActionKey = "ShortcutOpacity100", KeyCombination = "Ctrl+Alt+0" },
                new() { ActionKey = "ShortcutExit", KeyCombination = "Ctrl+Alt+Q" }
            };
        }
    }
}
