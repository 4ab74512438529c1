using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.Services.Store;

namespace NamazVaktiApp.Helpers;

/// <summary>
/// Unpackaged (EXE/MSI) kurulumlarında güncelleme denetimi: fenneria.com üzerinden yayınlanan
/// <c>version.json</c> okunur.
/// Microsoft Store (MSIX) kurulumlarında güncelleme Store'un kendi mekanizmasıyla
/// (<see cref="StoreContext"/>) denetlenir ve kurulur; kullanıcı <see cref="StorePdpUri"/> üzerinden
/// yönlendirilir.
/// </summary>
public static class VersionChecker
{
    /// <summary>Store ürün kimliği (Partner Center → NamazVaktiApp).</summary>
    public const string StoreProductId = "YOUR_STORE_PRODUCT_ID";

    /// <summary>Ürün Store'daysa protokol ile açılan sayfa; yoksa tarayıcı URL'si.</summary>
    public const string StorePdpUri = "ms-windows-store://pdp/?productid=" + StoreProductId;

    private static readonly string VERSION_JSON_URL = Environment.GetEnvironmentVariable("NAMAZVAKTI_VERSION_URL") ?? "https://blog.fenneria.com/namazvakti-version.json";
    private const string BLOG_URL_TR = "https://blog.fenneria.com/namaz-vakitleri-uygulamasi/";
    private const string BLOG_URL_EN = "https://blog.fenneria.com/prayer-times-app/";

    /// <summary>"Daha Sonra" seçilince yeni bildirim gösterimi için gereken süre.</summary>
    public static readonly TimeSpan SnoozeDuration = TimeSpan.FromHours(24);

    // Paketli (MSIX/Store) çalışıyor mu — Store SDK'ları yalnızca bu yolda çalışabilir.
    private static readonly bool _isPackaged = StartupHelper.IsPackaged();

    /// <summary>Store kurulumu mu; aksi halde portable / web.</summary>
    public static bool IsStoreInstall => _isPackaged;

    /// <summary>
    /// Paket sürümü ile appxmanifest/csproj senkron kalsın diye sürüm çalışma zamanında okunur.
    /// Önce MSIX Package.Id (Store'da appxmanifest = yayımlanan sürüm), yoksa assembly sürümü.
    /// </summary>
    public static Version CurrentVersion { get; } = DetectCurrentVersion();

    private static Version DetectCurrentVersion()
    {
        // Without an entry assembly the version is 0.0.0, so any published version counts as
        // newer.
        Version asm = Normalize(Assembly.GetEntryAssembly()?.GetName().Version) ?? new Version(0, 0, 0);
        if (!_isPackaged) return asm;
        try
        {
            // Package.Current is only valid in a packaged process. Any failure here falls back to
            // the assembly version.
            Windows.ApplicationModel.PackageVersion pv = Windows.ApplicationModel.Package.Current.Id.Version;
            var fromPackage = new Version(pv.Major, pv.Minor, pv.Build);
            // Uyuşmazlık teşhisi: csproj (Version) ile appxmanifest (Package.appxmanifest) senkron olmalı.
            if (fromPackage != asm)
                StartupLog.Write($"VERSION MISMATCH: appxmanifest={fromPackage} csproj={asm} " +
                                 "(csproj ve Package.appxmanifest birlikte artırılmalı)");
            return fromPackage;
        }
        catch { return asm; }
    }

    /// <summary>Görüntülenecek sürüm metni ("v1.7.3").</summary>
    public static string GetCurrentVersion() => "v" + CurrentVersion.ToString(3);

    /// <summary>
    /// Static initializers run in textual order. _isPackaged must be set before CurrentVersion, and
    /// CurrentVersion before _http, because CreateHttpClient puts CurrentVersion in the User-Agent.
    /// Moving this field above CurrentVersion would read it before it is assigned.
    /// </summary>
    private static readonly HttpClient _http = CreateHttpClient();
    private static readonly SemaphoreSlim _gate = new(1, 1);

    private static readonly Regex BlogTitleRegex = new(
        "<h[1-3][^>]*class=\"[^\"]*entry-title[^\"]*\"[^>]*>(.*?)</h[1-3]>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private static readonly Regex VersionInTextRegex = new(@"v\s?(\d+)\.(\d+)(?:\.(\d+))?", RegexOptions.IgnoreCase);

    private static StoreContext? _storeContext;
    private static bool _storeContextHasWindow;

    private static bool IsTurkish => Localization.LocalizationManager.CurrentLanguage == "tr";

    /// <summary>
    /// Etkinlik denetimi: paketli kurulumda Store'a, aksi halde web sürümüne sorulur.
    /// En az <paramref name="minInterval"/> aralıkla çalışır.
    /// </summary>
    public static async Task<UpdateInfo?> CheckForUpdatesAsync(IntPtr ownerHwnd, TimeSpan minInterval)
    {
        // A zero timeout returns false at once if another check holds the gate, so a scheduled
        // check is skipped rather than queued. The manual check below waits instead.
        if (!await _gate.WaitAsync(0)) return null; // zaten bir denetim sürüyor
        try
        {
            DateTime last = Settings.Default.LastUpdateCheck;
            DateTime now = DateTime.Now;
            // A never-set value (MinValue) or a stored time later than now, such as after the
            // clock moved back, lets the check run rather than blocking it.
            if (last != DateTime.MinValue && last <= now && now - last < minInterval)
                return null;

            // wasChecked is true only when some source actually answered. Failed checks leave
            // LastUpdateCheck untouched, so the next scheduled call retries.
            var (wasChecked, info) = _isPackaged ? await CheckStoreAsync(ownerHwnd) : await CheckWebAsync();
            if (wasChecked)
            {
                Settings.Default.LastUpdateCheck = DateTime.Now;
                Settings.Default.Save();
            }

            if (info == null) return null;
            // Only web results are compared with the installed version. A Store result exists only
            // when the Store reported packages.
            if (info.Channel == UpdateChannel.Web && info.LatestVersion <= CurrentVersion) return null;
            // Store sonucu sürümle karşılaştırılmaz: Store güncelleme bildirdiyse geçerlidir.
            return info;
        }
        catch (Exception ex)
        {
            StartupLog.Write("Update check failed: " + ex.Message);
            return null;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Ayarlar → Hakkında'daki "Güncellemeleri Denetle" düğmesi: <c>LastUpdateCheck</c> arası
    /// <b>yok sayılır</b> — kullanıcı düğmeye bastığı için her zaman taze denetim yapılır.
    /// Sonucu etkinliklerden ayırt edebilmek için <see cref="UpdateCheckStatus"/> döner
    /// (güncelleme var/yok/denetlenemedi).
    /// </summary>
    public static async Task<(UpdateCheckStatus Status, UpdateInfo? Info)> CheckNowAsync(IntPtr ownerHwnd)
    {
        await _gate.WaitAsync();
        try
        {
            var (ok, info) = _isPackaged ? await CheckStoreAsync(ownerHwnd) : await CheckWebAsync();
            if (!ok) return (UpdateCheckStatus.Failed, null);

            // The timestamp is stored only after a successful check, like the scheduled path.
            Settings.Default.LastUpdateCheck = DateTime.Now;
            Settings.Default.Save();

            if (info == null || (info.Channel == UpdateChannel.Web && info.LatestVersion <= CurrentVersion))
                return (UpdateCheckStatus.UpToDate, null);
            return (UpdateCheckStatus.UpdateAvailable, info);
        }
        catch (Exception ex)
        {
            StartupLog.Write("Manual update check failed: " + ex.Message);
            return (UpdateCheckStatus.Failed, null);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Eski çağrı yüzeyi (yeni kod <see cref="UpdateNotifier"/> kullanmalıdır).</summary>
    [Obsolete("UpdateNotifier.CheckAndNotifyAsync kullanın")]
    public static async Task<(bool IsUpdateAvailable, Version? LatestVersion, string DownloadUrl)> CheckForUpdatesAsync()
    {
        // A zero interval means the stored timestamp never blocks. No owner window is passed to
        // Store dialogs.
        UpdateInfo? info = await CheckForUpdatesAsync(IntPtr.Zero, TimeSpan.Zero);
        return info == null ? (false, null, "") : (true, info.LatestVersion, info.DownloadUrl);
    }

    // ---------------------------------------------------------------------
    // Microsoft Store (MSIX) kanalı
    // ---------------------------------------------------------------------

    private static StoreContext GetStoreContext(IntPtr hwnd)
    {
        _storeContext ??= StoreContext.GetDefault();
        // The window is attached to the cached context only once, and only with a real handle. A
        // call with IntPtr.Zero uses the context without an owner, and a later call with a handle
        // still attaches it.
        if (!_storeContextHasWindow && hwnd != IntPtr.Zero)
        {
            try
            {
                WinRT.Interop.InitializeWithWindow.Initialize(_storeContext, hwnd);
                _storeContextHasWindow = true;
            }
            catch (Exception ex)
            {
                StartupLog.Write("StoreContext window init failed: " + ex.Message);
            }
        }
        return _storeContext;
    }

    /// <summary>
    /// Store'daki mevcut ürün güncellemelerini denetler. Güncelleme yoksa
    /// <c>(true, null)</c>; sorgu başarısızsa <c>(false, null)</c>.
    /// </summary>
    private static async Task<(bool Checked, UpdateInfo? Info)> CheckStoreAsync(IntPtr hwnd)
    {
        try
        {
            IReadOnlyList<StorePackageUpdate> updates = await GetStoreContext(hwnd).GetAppAndOptionalStorePackageUpdatesAsync();
            if (updates == null || updates.Count == 0) return (true, null);

            // Starting from CurrentVersion keeps the reported version from dropping below the
            // installed one. Mandatory is true if any single package is.
            Version latest = CurrentVersion;
            bool mandatory = false;
            foreach (StorePackageUpdate update in updates)
            {
                Windows.ApplicationModel.PackageVersion pv = update.Package.Id.Version;
                var v = new Version(pv.Major, pv.Minor, pv.Build);
                if (v > latest) latest = v;
                mandatory |= update.Mandatory;
            }

            return (true, new UpdateInfo
            {
                LatestVersion = latest,
                Channel = UpdateChannel.Store,
                DownloadUrl = StorePdpUri,
                IsMandatory = mandatory,
                StoreUpdates = updates
            });
        }
        catch (Exception ex)
        {
            StartupLog.Write("Store update check failed: " + ex.Message);
            return (false, null);
        }
    }

    /// <summary>
    /// Denetlenen Store güncellemelerini indirip kurar. Kurulum tamamlanırsa <c>true</c>,
    /// kullanıcı iptal ederse <c>false</c> döner; güncelleme listesi boşsa, başka bir sonuçta
    /// ya da hata durumunda Store sayfası açılır ve <c>false</c> döner.
    /// </summary>
    public static async Task<bool> InstallStoreUpdateAsync(UpdateInfo info, IntPtr hwnd)
    {
        try
        {
            IReadOnlyList<StorePackageUpdate>? updates = info.StoreUpdates;
            // A null or empty list, or any state other than Completed or Canceled, falls through
            // to opening the Store page. Canceled returns without opening it.
            if (updates != null && updates.Count > 0)
            {
                StorePackageUpdateResult result =
                    await GetStoreContext(hwnd).RequestDownloadAndInstallStorePackageUpdatesAsync(updates);

                if (result.OverallState == StorePackageUpdateState.Completed) return true;
                if (result.OverallState == StorePackageUpdateState.Canceled) return false;

                StartupLog.Write($"Store update install ended with state {result.OverallState}");
            }
        }
        catch (Exception ex)
        {
            StartupLog.Write("Store update install failed: " + ex.Message);
        }
        OpenUrl(StorePdpUri);
        return false;
    }

    // ---------------------------------------------------------------------
    // Web kanalı (unpackaged kurulumlar)
    // ---------------------------------------------------------------------

    private static async Task<(bool Checked, UpdateInfo? Info)> CheckWebAsync()
    {
        bool tr = IsTurkish;
        string blogUrl = tr ? BLOG_URL_TR : BLOG_URL_EN;

        try
        {
            // The tick-count query, together with the no-cache header, keeps intermediate caches
            // from returning an old file.
            string json = await _http.GetStringAsync(VERSION_JSON_URL + "?t=" + DateTime.UtcNow.Ticks);
            using JsonDocument doc = JsonDocument.Parse(json);
            JsonElement root = doc.RootElement;

            Version? latest = ParseVersion(GetJsonString(root, "latest"));
            if (latest != null)
            {
                Version? minSupported = ParseVersion(GetJsonString(root, "minSupported"));
                string download = GetJsonString(root, tr ? "downloadUrlTr" : "downloadUrlEn");
                string notes = GetJsonString(root, tr ? "notesTr" : "notesEn");

                return (true, new UpdateInfo
                {
                    LatestVersion = latest,
                    Channel = UpdateChannel.Web,
                    DownloadUrl = IsAllowedUrl(download) ? download : blogUrl,
                    IsMandatory = minSupported != null && CurrentVersion < minSupported,
                    Notes = notes
                });
            }
            StartupLog.Write("version.json: 'latest' alanı okunamadı");
        }
        catch (Exception ex)
        {
            StartupLog.Write("version.json okunamadı: " + ex.Message);
        }

        // Yedek: version.json erişilemezse sürüm blog girdisi başlığından okunur.
        foreach (string url in new[] { blogUrl, blogUrl.Replace("https://", "http://") })
        {
            try
            {
                string html = await _http.GetStringAsync(url);
                Version? latest = ExtractVersionFromBlogHtml(html);
                if (latest != null)
                    return (true, new UpdateInfo { LatestVersion = latest, Channel = UpdateChannel.Web, DownloadUrl = blogUrl });

                StartupLog.Write("Blog sayfasında sürüm başlığı bulunamadı: " + url);
                // Sayfaya erişilebildi ama sürüm okunamadı — alternatif adrese gitmek anlamsız.
                break;
            }
            catch (Exception ex)
            {
                StartupLog.Write("Blog sayfası okunamadı (" + url + "): " + ex.Message);
            }
        }

        // Both sources failing is reported as not checked, so callers treat it as a failure.
        return (false, null);
    }

    /// <summary>
    /// Blog "uygulama güncellemesi" girdilerinin başlığını arar
    /// (ör. "Namaz Vakitleri Uygulaması v 1.7.3 Güncellemesi"); başlıktaki ilk sürüm döner.
    /// </summary>
    private static Version? ExtractVersionFromBlogHtml(string html)
    {
        foreach (Match title in BlogTitleRegex.Matches(html))
        {
            // The first title that contains a version wins. "v 1.7.3" gives 1.7.3, and "v2.1"
            // gives 2.1.0.
            Match version = VersionInTextRegex.Match(title.Groups[1].Value);
            if (version.Success)
            {
                int major = int.Parse(version.Groups[1].Value);
                int minor = int.Parse(version.Groups[2].Value);
                int build = version.Groups[3].Success ? int.Parse(version.Groups[3].Value) : 0;
                return new Version(major, minor, build);
            }
        }
        return null;
    }

    /// <summary>
    /// Yeni sürüm bulunduğunda kullanıcıya pencere açılsın mı?
    /// </summary>
    public static bool ShouldNotify(UpdateInfo info)
    {
        if (info.IsMandatory) return true;

        Version? ignored = ParseVersion(Settings.Default.LastIgnoredVersion);
        // A skipped version hides itself and anything older. Only a strictly larger version, or a
        // mandatory one, is shown.
        if (ignored != null && info.LatestVersion <= ignored) return false;

        // The snooze is tied to this exact three-part text, so a newer release shows at once even
        // while an older one is snoozed.
        string latestText = info.LatestVersion.ToString(3);
        if (Settings.Default.UpdateSnoozedVersion == latestText &&
            DateTime.Now < Settings.Default.UpdateSnoozeUntil)
            return false;

        return true;
    }

    /// <summary>"Daha Sonra" — aynı sürüm için belirli süre tekrar gösterilmez.</summary>
    public static void SnoozeVersion(UpdateInfo info)
    {
        Settings.Default.UpdateSnoozedVersion = info.LatestVersion.ToString(3);
        Settings.Default.UpdateSnoozeUntil = DateTime.Now.Add(SnoozeDuration);
        Settings.Default.Save();
    }

    /// <summary>
    /// "Bu sürümü atla" — daha büyük bir sürüm çıkana kadar tekrar sorulmaz. Ayrıca
    /// güncelleme denetimi kapatılmışsa yeniden açılır.
    /// </summary>
    public static void IgnoreVersion(UpdateInfo info)
    {
        Settings.Default.LastIgnoredVersion = info.LatestVersion.ToString(3);
        // Skipping a version also turns update checks back on.
        Settings.Default.UpdateCheckDisabled = false;
        Settings.Default.Save();
    }

    /// <summary>Güvenli URL'yi tarayıcıda açar (yalnızca fenneria.com, GitHub ve Store).</summary>
    public static void OpenUrl(string? url)
    {
        if (!IsAllowedUrl(url)) return;
        try
        {
            // Shell execution lets the system open http(s) and Store protocol links in their
            // registered handler.
            Process.Start(new ProcessStartInfo { FileName = url!, UseShellExecute = true });
        }
        catch { }
    }

    /// <summary>
    /// İndirme bağlantısı güvenli mi? (yalnızca http(s) + beklenen alan adları.)
    /// </summary>
    private static bool IsAllowedUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;
        // The Store protocol URI is matched exactly before parsing, since its scheme would fail
        // the http(s) test below.
        if (url == StorePdpUri) return true;
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)) return false;
        if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) return false;

        string host = uri.Host.ToLowerInvariant();
        // The leading dot admits subdomains but not a different host whose name merely ends in the
        // same letters.
        return host == "fenneria.com" || host.EndsWith(".fenneria.com") ||
               host == "github.com" ||
               host == "apps.microsoft.com";
    }

    /// <summary>
    /// Returns "" for a non-object root, a missing property or a non-string value, so callers never
    /// see null.
    /// </summary>
    private static string GetJsonString(JsonElement root, string name)
        => root.ValueKind == JsonValueKind.Object
           && root.TryGetProperty(name, out JsonElement el)
           && el.ValueKind == JsonValueKind.String
            ? (el.GetString() ?? "")
            : "";

    /// <summary>"1.7.2", "v1.7.3" veya "1.4.0.1" biçimindeki sürümü ayrıştırır.</summary>
    private static Version? ParseVersion(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        text = text.Trim().TrimStart('v', 'V');
        // Suffixes after '+', '-' or a space are dropped: "1.7.3-beta" gives 1.7.3. A cut at index
        // 0 is ignored.
        int cut = text.IndexOfAny(new[] { '+', '-', ' ' });
        if (cut > 0) text = text.Substring(0, cut);
        return Version.TryParse(text, out Version? v) ? Normalize(v) : null;
    }

    /// <summary>Revision'ı atar; -1 olan Build'i 0'a çeker.</summary>
    private static Version? Normalize(Version? v)
        => v == null ? null : new Version(v.Major, Math.Max(v.Minor, 0), Math.Max(v.Build, 0));

    private static HttpClient CreateHttpClient()
    {
        // Each request times out after ten seconds, and the web path can make up to three
        // requests.
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("NamazVaktiApp/" + CurrentVersion.ToString(3));
        http.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        return http;
    }
}
