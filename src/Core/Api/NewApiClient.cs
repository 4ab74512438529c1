/*
 * Fetches the location lists (countries, then the cities of a country, then the districts of a
 * city) and a district's prayer times from a JSON web API. All requests go through one shared GET
 * helper that joins the base URL and a relative path and turns the JSON array into a list. The
 * three location lists are kept in memory after the first fetch, each city or district list under
 * the id it was asked for. Prayer times are fetched fresh every time. ClearLocationCache drops
 * every kept list, so the next calls go back to the server.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using NamazVaktiApp.Core.Models.New;

namespace NamazVaktiApp.Core.Api
{
    /// <summary>
    /// The prayer-times API. Country, city and district lists are kept per id once fetched.
    /// </summary>
    public class NewApiClient
    {
        /// <summary>
        /// The environment variable overrides the local default. WithSlash adds a trailing slash so
        /// that relative paths such as "ulkeler" join onto the base instead of replacing its last
        /// segment.
        /// </summary>
        private static readonly string BaseUrl = WithSlash(
            Environment.GetEnvironmentVariable("NAMAZVAKTI_API_URL") ?? "http://127.0.0.1:5087/api/");

        private List<UlkeResponse>? _ulkeler;
        private readonly ConcurrentDictionary<string, List<SehirResponse>> _sehirler = new();
        private readonly ConcurrentDictionary<string, List<IlceResponse>> _ilceler = new();

        public async Task<List<UlkeResponse>> GetUlkelerAsync()
        {
            // The first successful result is kept. If the request throws, nothing is stored, so
            // the next call tries again.
            return _ulkeler ??= await GetAsync<UlkeResponse>("ulkeler");
        }

        public async Task<List<SehirResponse>> GetSehirlerAsync(string ulkeID)
        {
            if (_sehirler.TryGetValue(ulkeID, out var cached)) return cached;
            // The id is escaped before it goes into the path, while the cache key is the raw id.
            return _sehirler[ulkeID] = await GetAsync<SehirResponse>("sehirler/" + Uri.EscapeDataString(ulkeID));
        }

        public async Task<List<IlceResponse>> GetIlcelerAsync(string sehirID)
        {
            if (_ilceler.TryGetValue(sehirID, out var cached)) return cached;
            return _ilceler[sehirID] = await GetAsync<IlceResponse>("ilceler/" + Uri.EscapeDataString(sehirID));
        }

        public Task<List<VakitGun>> GetVakitlerAsync(string ilceID)
        {
            // Not cached, so each call is a new request.
            return GetAsync<VakitGun>("vakitler/" + Uri.EscapeDataString(ilceID));
        }

        public void ClearLocationCache()
        {
            _ulkeler = null;
            _sehirler.Clear();
            _ilceler.Clear();
        }

        private static async Task<List<T>> GetAsync<T>(string path)
        {
            using var response = await HttpService.Client.GetAsync(BaseUrl + path);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync();
            // The deserializer runs with default options, so it matches property names
            // case-sensitively. A JSON body of "null" gives an empty list rather than null.
            return JsonSerializer.Deserialize<List<T>>(json) ?? new List<T>();
        }

        private static string WithSlash(string url) => url.EndsWith("/") ? url : url + "/";
    }
}
