using System.Media;

namespace NamazVaktiApp.Helpers
{
    /// <summary>
    /// Plays the bundled adhan; one playback at a time.
    /// </summary>
    public static class AdhanPlayer
    {
        private static int? _volume;
        private static SoundPlayer? _player;

        public static void SetVolume(int pct) => _volume = Math.Max(0, Math.Min(100, pct));

        /// <summary>
        /// Completes when the adhan has played to its end or Stop was called.
        /// </summary>
        public static async Task PlayAsync()
        {
            using var stream = WavVolume.LoadScaled(WavVolume.SoundPath("adhan.wav"), _volume ?? Settings.Default.AdhanVolume);
            using var player = new SoundPlayer(stream);
            _player = player;
            try
            {
                await Task.Run(() => player.PlaySync());
            }
            finally
            {
                if (_player == player) _player = null;
            }
        }

        public static void Stop() => _player?.Stop();
    }
}
