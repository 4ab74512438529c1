namespace NamazVaktiApp.Core.Models
{
    /// <summary>
    /// Namaz vakti ezan ayari
    /// </summary>
    public class PrayerAudioConfig
    {
        /// <summary>
        /// Namaz adi (imsak, sabah, ogle, ikindi, aksam, yatsi)
        /// </summary>
        public string Prayer { get; set; } = "";

        /// <summary>
        /// Ezan modu
        /// </summary>
        public PrayerAudioMode Mode { get; set; }
    }
}
