using System.Media;
using NamazVaktiApp.Helpers;

namespace NamazVaktiApp.Core
{
    /// <summary>
    /// The notification sound.
    /// </summary>
    public static class AudioManager
    {
        /// <summary>
        /// Plays the bundled notification sound once at the NotificationVolume setting and returns
        /// when it has finished.
        /// </summary>
        public static void PlayTestSound()
        {
            using var stream = WavVolume.LoadScaled(WavVolume.SoundPath("notification.wav"), Settings.Default.NotificationVolume);
            using var player = new SoundPlayer(stream);
            player.PlaySync();
        }
    }
}
