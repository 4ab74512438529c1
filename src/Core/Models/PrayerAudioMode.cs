namespace NamazVaktiApp.Core.Models
{
    /// <summary>
    /// What happens at a prayer time, in the order of the Adhan tab's segments.
    /// </summary>
    public enum PrayerAudioMode
    {
        MuteSystem,
        PlayAdhan,
        NoAction
    }
}
