using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace NamazVaktiApp.Helpers
{
    /// <summary>
    /// Bundled WAV sounds with a volume applied to their samples, ready for SoundPlayer.
    /// </summary>
    internal static class WavVolume
    {
        public static string SoundPath(string fileName) =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Sounds", fileName);

        /// <summary>
        /// The file as 16-bit PCM with every sample scaled by volumePct (0-100).
        /// </summary>
        public static MemoryStream LoadScaled(string path, int volumePct)
        {
            using var reader = new WaveFileReader(path);
            var scaled = new VolumeSampleProvider(reader.ToSampleProvider())
            {
                Volume = Math.Max(0, Math.Min(100, volumePct)) / 100f
            };
            var stream = new MemoryStream();
            WaveFileWriter.WriteWavFileToStream(stream, new SampleToWaveProvider16(scaled));
            stream.Position = 0;
            return stream;
        }
    }
}
