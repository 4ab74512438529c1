/*
 * Per-user application settings. Each typed property reads and writes the base indexer under its
 * own name. The attributes mark a setting as user-scoped and give its default as a string that the
 * settings provider converts to the property's type. Default wraps one instance in a synchronized
 * wrapper for use from any thread. A save handler reassigns every value just before it is written.
 */
using System.Configuration;
using System.Drawing;

namespace NamazVaktiApp
{
    /// <summary>
    /// The user's settings, kept per user by the .NET settings provider.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper, which is cast back to Settings so the typed
        /// properties stay usable.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Mono writes a setting still at its default as an empty value, which reads back as "";
        /// reassigning each one before a save makes every setting be written with its value.
        /// </summary>
        public Settings()
        {
            // Goes over the whole Properties collection, so a setting added below is covered
            // without changing this line.
            SettingsSaving += (s, e) => { foreach (SettingsProperty p in Properties) this[p.Name] = this[p.Name]; };
        }

        /// <summary>
        /// A district id is what every prayer-time lookup needs, so it alone decides.
        /// </summary>
        public bool HasLocationSelected() => !string.IsNullOrEmpty(SelectedIlceID);

        /// <summary>
        /// The theme colour as one ARGB value, built from the three stored components.
        /// </summary>
        public int ThemeColor => Color.FromArgb(ThemeColorR, ThemeColorG, ThemeColorB).ToArgb();

        /// <summary>
        /// Each colour component must stay within 0–255, because Color.FromArgb throws otherwise.
        /// That applies both in ThemeColor and in the controls that build the colour from these
        /// three values on every paint.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int ThemeColorR { get => (int)this[nameof(ThemeColorR)]; set => this[nameof(ThemeColorR)] = value; }

        [UserScopedSetting, DefaultSettingValue("128")]
        public int ThemeColorG { get => (int)this[nameof(ThemeColorG)]; set => this[nameof(ThemeColorG)] = value; }

        [UserScopedSetting, DefaultSettingValue("55")]
        public int ThemeColorB { get => (int)this[nameof(ThemeColorB)]; set => this[nameof(ThemeColorB)] = value; }

        /// <summary>
        /// LocalizedName.Pick compares this value to "tr" exactly. Any other value chooses English
        /// names where they exist.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("tr")]
        public string Language { get => (string)this[nameof(Language)]; set => this[nameof(Language)] = value; }

        /// <summary>
        /// An empty value means no location has been chosen, which is what HasLocationSelected
        /// tests.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedIlceID { get => (string)this[nameof(SelectedIlceID)]; set => this[nameof(SelectedIlceID)] = value; }

        /// <summary>
        /// Display names saved with the choice. Only the city name has a separate English copy.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedIlceAdi { get => (string)this[nameof(SelectedIlceAdi)]; set => this[nameof(SelectedIlceAdi)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedSehirAdi { get => (string)this[nameof(SelectedSehirAdi)]; set => this[nameof(SelectedSehirAdi)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedSehirAdiEn { get => (string)this[nameof(SelectedSehirAdiEn)]; set => this[nameof(SelectedSehirAdiEn)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedUlkeAdi { get => (string)this[nameof(SelectedUlkeAdi)]; set => this[nameof(SelectedUlkeAdi)] = value; }

        /// <summary>
        /// These Show flags default to true and are plain booleans with no further checks.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowTime { get => (bool)this[nameof(ShowTime)]; set => this[nameof(ShowTime)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowDate { get => (bool)this[nameof(ShowDate)]; set => this[nameof(ShowDate)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowLocation { get => (bool)this[nameof(ShowLocation)]; set => this[nameof(ShowLocation)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowPrayerTable { get => (bool)this[nameof(ShowPrayerTable)]; set => this[nameof(ShowPrayerTable)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowNextPrayer { get => (bool)this[nameof(ShowNextPrayer)]; set => this[nameof(ShowNextPrayer)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowQuickAccess { get => (bool)this[nameof(ShowQuickAccess)]; set => this[nameof(ShowQuickAccess)] = value; }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CompactPrayerTable { get => (bool)this[nameof(CompactPrayerTable)]; set => this[nameof(CompactPrayerTable)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowTrayRemaining { get => (bool)this[nameof(ShowTrayRemaining)]; set => this[nameof(ShowTrayRemaining)] = value; }

        /// <summary>
        /// Stored as a double with default 1.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public double Opacity { get => (double)this[nameof(Opacity)]; set => this[nameof(Opacity)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AlwaysOnTop { get => (bool)this[nameof(AlwaysOnTop)]; set => this[nameof(AlwaysOnTop)] = value; }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int BannerDuration { get => (int)this[nameof(BannerDuration)]; set => this[nameof(BannerDuration)] = value; }

        /// <summary>
        /// Three warnings, each with an on/off flag and a minute count. By default the first two
        /// are on (15 and 10) and the third is off (5).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool Warning1Enabled { get => (bool)this[nameof(Warning1Enabled)]; set => this[nameof(Warning1Enabled)] = value; }

        [UserScopedSetting, DefaultSettingValue("15")]
        public int Warning1Minutes { get => (int)this[nameof(Warning1Minutes)]; set => this[nameof(Warning1Minutes)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool Warning2Enabled { get => (bool)this[nameof(Warning2Enabled)]; set => this[nameof(Warning2Enabled)] = value; }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int Warning2Minutes { get => (int)this[nameof(Warning2Minutes)]; set => this[nameof(Warning2Minutes)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Warning3Enabled { get => (bool)this[nameof(Warning3Enabled)]; set => this[nameof(Warning3Enabled)] = value; }

        [UserScopedSetting, DefaultSettingValue("5")]
        public int Warning3Minutes { get => (int)this[nameof(Warning3Minutes)]; set => this[nameof(Warning3Minutes)] = value; }

        /// <summary>
        /// A plain int with no range check. Defaults to 5.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("5")]
        public int CountdownMinutesBefore { get => (int)this[nameof(CountdownMinutesBefore)]; set => this[nameof(CountdownMinutesBefore)] = value; }

        /// <summary>
        /// The mute window is set as minutes before (default 2) and after (default 5).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("2")]
        public int MuteBeforeMinutes { get => (int)this[nameof(MuteBeforeMinutes)]; set => this[nameof(MuteBeforeMinutes)] = value; }

        [UserScopedSetting, DefaultSettingValue("5")]
        public int MuteAfterMinutes { get => (int)this[nameof(MuteAfterMinutes)]; set => this[nameof(MuteAfterMinutes)] = value; }

        /// <summary>
        /// Default 70. No range is enforced here.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("70")]
        public int NotificationVolume { get => (int)this[nameof(NotificationVolume)]; set => this[nameof(NotificationVolume)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableNotificationSound { get => (bool)this[nameof(EnableNotificationSound)]; set => this[nameof(EnableNotificationSound)] = value; }

        /// <summary>
        /// Default 80. No range is enforced here either.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("80")]
        public int AdhanVolume { get => (int)this[nameof(AdhanVolume)]; set => this[nameof(AdhanVolume)] = value; }

        /// <summary>
        /// Stored as a plain string key.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("abdulbasit")]
        public string SelectedReciter { get => (string)this[nameof(SelectedReciter)]; set => this[nameof(SelectedReciter)] = value; }

        /// <summary>
        /// The action is stored by name as a string.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("OpenDashboard")]
        public string DoubleClickAction { get => (string)this[nameof(DoubleClickAction)]; set => this[nameof(DoubleClickAction)] = value; }

        /// <summary>
        /// A single string, empty by default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string FavoriteItems { get => (string)this[nameof(FavoriteItems)]; set => this[nameof(FavoriteItems)] = value; }

        /// <summary>
        /// The default string converts to DateTime.MinValue, which is earlier than any real time.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0001-01-01T00:00:00")]
        public System.DateTime LastUpdateCheck { get => (System.DateTime)this[nameof(LastUpdateCheck)]; set => this[nameof(LastUpdateCheck)] = value; }

        /// <summary>
        /// An empty string means no version has been ignored.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string LastIgnoredVersion { get => (string)this[nameof(LastIgnoredVersion)]; set => this[nameof(LastIgnoredVersion)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UpdateCheckDisabled { get => (bool)this[nameof(UpdateCheckDisabled)]; set => this[nameof(UpdateCheckDisabled)] = value; }

        /// <summary>
        /// Also defaults to DateTime.MinValue.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0001-01-01T00:00:00")]
        public System.DateTime UpdateSnoozeUntil { get => (System.DateTime)this[nameof(UpdateSnoozeUntil)]; set => this[nameof(UpdateSnoozeUntil)] = value; }

        /// <summary>
        /// An empty string means no version is snoozed.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string UpdateSnoozedVersion { get => (string)this[nameof(UpdateSnoozedVersion)]; set => this[nameof(UpdateSnoozedVersion)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseWindowsNotifications { get => (bool)this[nameof(UseWindowsNotifications)]; set => this[nameof(UseWindowsNotifications)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AskPrayedEnabled { get => (bool)this[nameof(AskPrayedEnabled)]; set => this[nameof(AskPrayedEnabled)] = value; }

        /// <summary>
        /// Default 30. It is kept even while AskPrayedEnabled is false.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")]
        public int AskPrayedDelayMinutes { get => (int)this[nameof(AskPrayedDelayMinutes)]; set => this[nameof(AskPrayedDelayMinutes)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EveningRemindersEnabled { get => (bool)this[nameof(EveningRemindersEnabled)]; set => this[nameof(EveningRemindersEnabled)] = value; }

        /// <summary>
        /// The bell colour is stored as three components like the theme colour. Unlike the theme
        /// colour, it has no combined property here.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("255")]
        public int BellIconColorR { get => (int)this[nameof(BellIconColorR)]; set => this[nameof(BellIconColorR)] = value; }

        [UserScopedSetting, DefaultSettingValue("193")]
        public int BellIconColorG { get => (int)this[nameof(BellIconColorG)]; set => this[nameof(BellIconColorG)] = value; }

        [UserScopedSetting, DefaultSettingValue("7")]
        public int BellIconColorB { get => (int)this[nameof(BellIconColorB)]; set => this[nameof(BellIconColorB)] = value; }
    }
}
