/*
 * Locates, downloads, deletes and plays MP3 audio for Quran surahs, prayers and hadith.
 * GetAudioPath is the one path builder: it resolves the reciter, builds a relative path, and
 * chooses between the writable LocalAppData folder and the legacy folder beside the executable, so
 * every other method agrees on where a file lives. DownloadAudio streams from a reciter-based URL
 * into a .part file and moves it into place only once the byte count checks out. Playback keeps
 * one NAudio output device and one file reader at a time, and Play stops and releases the previous
 * pair before opening a new one.
 */
using NAudio.Wave;
using NamazVaktiApp.Core.Models;
using NamazVaktiApp.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace NamazVaktiApp.Core.Services
{
    public class AudioService : IDisposable
    {
        /// <summary>
        /// Shared by every AudioService instance. The five-minute timeout bounds both whole-surah
        /// downloads and HEAD size probes, and a timeout surfaces as an exception that both callers
        /// catch.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromMinutes(5)
        };

        // Ses dosyalarının kalıcı, yazılabilir konumu; indirilenler LocalAppData'da.
        private static readonly string AudioDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "NamazVaktiApp", "Audio");

        // Eski sürümler dosyaları uygulama dizininin yanındaki Data\Audio altına
        // yaziyordu; geriye donuk okuma icin bakilir (salt okunur olabilir).
        private static readonly string LegacyAudioDirectory = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "Data", "Audio");

        /// <summary>
        /// Device and reader live and die together: Play creates both, and Stop disposes both and
        /// sets them to null, so a null player means nothing is loaded.
        /// </summary>
        private IWavePlayer? _wavePlayer;
        private AudioFileReader? _audioFile;
        private string? _currentFilePath;
        private TimeSpan _lastPosition = TimeSpan.Zero;
        private readonly IslamicContentService _contentService;

        public AudioService()
        {
            _contentService = new IslamicContentService();
        }

        /// <summary>
        /// A null player compares unequal to Playing, so this and IsPaused are false after Stop and
        /// after playback ends on its own.
        /// </summary>
        public bool IsPlaying => _wavePlayer?.PlaybackState == PlaybackState.Playing;
        public bool IsPaused => _wavePlayer?.PlaybackState == PlaybackState.Paused;

        // Settings'teki reciter degerini gecerli bir okuyucu kimligine cevirir;
        // tanimsiz degerler varsayilan okuyucuya duser.
        private static string NormalizeReciterId(string reciterId)
        {
            // Any id the registry does not list, including a stale value from Settings, is
            // replaced by "abdulbasit".
            return ReciterRegistry.GetAllReciters().Any(r => r.Id == reciterId)
                ? reciterId
                : "abdulbasit";
        }

        // Ses için tek tip relatif yol; bilinmeyen tipte boş döner.
        private string BuildRelativePath(string type, int index, string reciterId)
        {
            // Quran files are grouped per reciter and named by surah number padded to three
            // digits, e.g. surah 2 for abdulbasit becomes quran/abdulbasit/002.mp3. Prayer and
            // hadith files are shared by all reciters and named by the raw index.
            if (type == "quran")
            {
                int surahNumber = GetSurahNumber(index);
                return Path.Combine("quran", reciterId, $"{surahNumber:D3}.mp3");
            }
            if (type == "prayer")
            {
                return Path.Combine("prayers", $"{index:D3}.mp3");
            }
            if (type == "hadith")
            {
                return Path.Combine("hadith", $"{index:D3}.mp3");
            }
            return "";
        }

        private int GetSurahNumber(int index)
        {
            var surah = _contentService.GetSurah(index);
            // When the content service has no surah for the index, the index is taken as
            // zero-based, so index 0 falls back to surah 1.
            return surah?.Number ?? index + 1;
        }

        /// <summary>
        /// Yol üretimi TEK NOKTA: indirme, silme, varlık kontrolü ve çalma hepsi
        /// aynı biçimi kullanır.
        /// </summary>
        public string GetAudioPath(string type, int index, string reciterId = "")
        {
            // An empty reciter falls back to the saved setting and then to the default. The result
            // is normalized in both cases.
            if (string.IsNullOrEmpty(reciterId))
                reciterId = Settings.Default.SelectedReciter ?? "abdulbasit";
            reciterId = NormalizeReciterId(reciterId);

            string relativePath = BuildRelativePath(type, index, reciterId);
            if (string.IsNullOrEmpty(relativePath)) return "";

            // İndirmeler yazılabilir LocalAppData altında; eski Data\Audio
            // konumundaki dosyalara da bakılır.
            string path = Path.Combine(AudioDirectory, relativePath);
            // Lookup order is LocalAppData first, then the legacy folder. If neither file exists,
            // the LocalAppData path is returned, which is where DownloadAudio writes. An empty
            // result therefore means only an unknown type, and a non-empty path may not exist yet.
            if (File.Exists(path)) return path;

            string legacyPath = Path.Combine(LegacyAudioDirectory, relativePath);
            return File.Exists(legacyPath) ? legacyPath : path;
        }

        public bool AudioExists(string type, int index, string reciterId = "")
        {
            return File.Exists(GetAudioPath(type, index, reciterId));
        }

        public bool DeleteAudio(string type, int index, string reciterId = "")
        {
            try
            {
                string path = GetAudioPath(type, index, reciterId);
                // This can delete from the legacy folder when the file was found only there. A
                // missing file returns false, and so does any IO or permission error.
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> DownloadAudio(string type, int index, string reciterId, IProgress<int>? progress = null)
        {
            string partPath = "";
            try
            {
                // Normalized once here so the path and the URL below are built from the same
                // reciter id.
                reciterId = NormalizeReciterId(reciterId);
                string audioPath = GetAudioPath(type, index, reciterId);
                if (string.IsNullOrEmpty(audioPath))
                    return false;

                // Hedef zaten varsa tekrar indirme.
                if (File.Exists(audioPath))
                    return true;

                // Hedef dizini oluştur.
                string? dir = Path.GetDirectoryName(audioPath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);

                string? downloadUrl = GetDownloadUrl(type, index, reciterId);
                // GetDownloadUrl builds URLs only for "quran", so prayer and hadith downloads end
                // here with false.
                if (string.IsNullOrEmpty(downloadUrl))
                    return false;

                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed by the loop below instead of being buffered whole in memory.
                using var response = await _httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                    return false;

                // Set to 0 when the server sends no Content-Length. Progress is then never
                // reported, and the size check below rejects only empty bodies.
                long totalBytes = response.Content.Headers.ContentLength ?? 0;
                long downloadedBytes = 0;

                // Yarım dosyayı ÖNCE .part'a yaz, sonra atomik taşı. Doğrudan hedefe
                // yazmak, kesilince varlık denetimi geçen bozuk .mp3 bırakıyordu.
                partPath = audioPath + ".part";
                using (var contentStream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(partPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    byte[] buffer = new byte[8192];
                    int bytesRead;

                    while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        downloadedBytes += bytesRead;

                        if (totalBytes > 0 && progress != null)
                        {
                            // Multiplying before dividing keeps the integer result from truncating
                            // to 0. Example: 4096 of 16384 bytes gives 409600 / 16384 = 25.
                            int percentage = (int)((downloadedBytes * 100) / totalBytes);
                            progress.Report(percentage);
                        }
                    }
                }

                // Boş ya da beklenen boyutun altında kalmış indirme kabul edilmez.
                if (downloadedBytes == 0 || (totalBytes > 0 && downloadedBytes != totalBytes))
                {
                    TryDelete(partPath);
                    return false;
                }

                // overwrite covers a target file that appeared while this download was running.
                File.Move(partPath, audioPath, overwrite: true);
                return true;
            }
            catch (Exception ex)
            {
                StartupLog.Write($"Audio download failed: {ex.Message}");
                // The partial file is removed on any failure, so a later call starts clean and no
                // .part file lingers.
                if (!string.IsNullOrEmpty(partPath)) TryDelete(partPath);
                return false;
            }
        }

        /// <summary>
        /// Errors are swallowed so that cleanup cannot replace the caller's false result with an
        /// exception.
        /// </summary>
        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }

        private string? GetDownloadUrl(string type, int index, string reciterId)
        {
            if (type == "quran")
            {
                var reciter = ReciterRegistry.GetAllReciters().FirstOrDefault(r => r.Id == reciterId);
                if (reciter != null)
                {
                    int surahNumber = GetSurahNumber(index);
                    // The surah number is not padded here, unlike the local file name, so surah 2
                    // is fetched as BaseUrl + "2.mp3" and saved as 002.mp3.
                    return $"{reciter.BaseUrl}{surahNumber}.mp3";
                }
            }
            return "";
        }

        // Okuyucunun bu suresinin boyutu (byte). Bilinmiyorsa/ulasilamazsa 0 doner.
        public async Task<long> GetAudioSize(string type, int index, string reciterId)
        {
            try
            {
                // Sends a HEAD request so only headers are fetched. A non-Quran type, an error
                // status, a missing length and any exception all give 0, so a caller cannot tell
                // "unknown" apart from a zero-length file.
                string? url = GetDownloadUrl(type, index, reciterId);
                if (string.IsNullOrEmpty(url)) return 0;
                using var request = new HttpRequestMessage(HttpMethod.Head, url);
                using var response = await _httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode) return 0;
                return response.Content.Headers.ContentLength ?? 0;
            }
            catch { }
            return 0;
        }

        public void Play(string audioPath, float speed = 1.0f)
        {
            // Stopping first releases the previous device and reader, so repeated Play calls never
            // overlap.
            Stop();

            // This is thrown before the try, so callers receive the FileNotFoundException itself.
            // Decoder or device errors inside the try are rewrapped as a plain Exception that
            // keeps only the message.
            if (!File.Exists(audioPath))
                throw new FileNotFoundException("Ses dosyası bulunamadı: " + audioPath);

            try
            {
                _currentFilePath = audioPath;
                _audioFile = new AudioFileReader(audioPath);
                _wavePlayer = new WaveOutEvent();
                _wavePlayer.Init(_audioFile);
                _wavePlayer.PlaybackStopped += OnPlaybackStopped;
                _wavePlayer.Play();
            }
            catch (Exception ex)
            {
                throw new Exception("Ses çalınamadı: " + ex.Message);
            }
        }

        public void Pause()
        {
            if (_audioFile != null)
                _lastPosition = _audioFile.CurrentTime;
            _wavePlayer?.Pause();
        }

        public void Resume()
        {
            // Has an effect only while a device exists. After Stop or a natural end, Play must be
            // called again.
            _wavePlayer?.Play();
        }

        public void Stop()
        {
            if (_wavePlayer != null)
            {
                // Unsubscribing before Stop() matters because stopping raises PlaybackStopped,
                // whose handler calls Stop again.
                _wavePlayer.PlaybackStopped -= OnPlaybackStopped;
                _wavePlayer.Stop();
                _wavePlayer.Dispose();
                _wavePlayer = null;
            }

            _audioFile?.Dispose();
            _audioFile = null;
        }

        /// <summary>
        /// Raised when playback ends, including at the end of the file. It releases the device and
        /// reader so IsPlaying and IsPaused both read false.
        /// </summary>
        private void OnPlaybackStopped(object? sender, StoppedEventArgs e)
        {
            Stop();
        }

        public void Dispose()
        {
            // Releases only the player and reader. The static HttpClient is shared and is not
            // disposed here.
            Stop();
        }
    }
}
