/*
 * Fetches current weather from the OpenWeatherMap current-weather endpoint, either by coordinates
 * or by a city query. It reduces the reply to a rounded metric temperature, a description, a
 * condition and an emoji icon. Both overloads share one cached result, its fetch time and a key
 * built from the location and the language, so repeating a key within 30 minutes skips the
 * network. Any failure returns null instead of throwing, including timeouts and malformed replies.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Globalization;

namespace NamazVaktiApp.Core.Services
{
    /// <summary>
    /// Hava durumu servisi - OpenWeatherMap API (ÜCRETSİZ)
    /// </summary>
    public class WeatherService
    {
        private readonly HttpClient _http;
        private const string API_KEY = "YOUR_OPENWEATHERMAP_API_KEY";
        /// <summary>
        /// An environment variable can replace the endpoint; it is read once, when the type is
        /// first used.
        /// </summary>
        private static readonly string BASE_URL = Environment.GetEnvironmentVariable("NAMAZVAKTI_WEATHER_URL") ?? "https://api.openweathermap.org/data/2.5/weather";

        private static string BuildCityQuery(string cityName)
        {
            // Country and English city names come from saved settings. The country is uppercased
            // under Turkish rules, where "i" becomes "İ". As a result, spellings of Türkiye with
            // or without Turkish letters, and an empty country, all produce "<city>,TR".
            var rawCountry = (Settings.Default.SelectedUlkeAdi ?? "").Trim();
            var countryUpper = rawCountry.ToUpper(new System.Globalization.CultureInfo("tr-TR"));

            // Turkiye -> "Ankara,TR"
            if (rawCountry.Length == 0 || countryUpper == "TÜRKİYE" || countryUpper == "TURKİYE" || countryUpper == "TURKEY" || countryUpper == "TÜRKIYE")
                return cityName + ",TR";

            // Outside Türkiye, a stored English city name becomes the whole query and the caller's
            // city name is ignored. Without one, the city name is sent alone, with no country
            // code.
            var enEntry = (Settings.Default.SelectedSehirAdiEn ?? "").Trim();
            if (enEntry.Length > 0)
                return enEntry;

            return cityName;
        }
        
        // Cache - gereksiz API çağrısını önle
        private WeatherData? _cachedWeather;
        private DateTime _lastFetch = DateTime.MinValue;
        private string? _lastCacheKey;
        private const int CACHE_MINUTES = 30; // 30 dakika cache

        /// <summary>
        /// Only Turkish is passed through; every other interface language asks the API for English.
        /// </summary>
        private static string ApiLanguage =>
            Localization.LocalizationManager.CurrentLanguage == "tr" ? "tr" : "en";

        public WeatherService()
        {
            // A request slower than five seconds throws, and the catch turns that into null.
            _http = new HttpClient();
            _http.Timeout = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// Koordinatlara göre hava durumu getir
        /// </summary>
        public async Task<WeatherData?> GetWeatherAsync(double lat, double lng)
        {
            try
            {
                string latStr = lat.ToString(CultureInfo.InvariantCulture);
                string lngStr = lng.ToString(CultureInfo.InvariantCulture);
                // The coordinates and the language make the key, as the city query does on the other
                // overload, so neither overload returns the other's cached place.
                string cacheKey = latStr + "," + lngStr + "|" + ApiLanguage;

                // Cache kontrolü
                if (_cachedWeather != null && _lastCacheKey == cacheKey && (DateTime.Now - _lastFetch).TotalMinutes < CACHE_MINUTES)
                {
                    return _cachedWeather;
                }

                // The coordinates were formatted with the invariant culture, so the query always
                // uses a dot as the decimal separator. Under Turkish settings, a plain ToString
                // would write a comma.
                string url = $"{BASE_URL}?lat={latStr}&lon={lngStr}&appid={API_KEY}&units=metric&lang={ApiLanguage}";
                
                var json = await _http.GetStringAsync(url);
                var result = JsonSerializer.Deserialize<OpenWeatherResponse>(json);
                
                // A reply without a weather entry gives null and leaves the previous cache
                // untouched. Only the first weather entry is used.
                if (result == null || result.weather == null || result.weather.Count == 0)
                    return null;

                var weather = new WeatherData
                {
                    Temperature = Math.Round(result.main.temp),
                    Description = result.weather[0].description,
                    Icon = GetWeatherIcon(result.weather[0].icon),
                    Condition = result.weather[0].main
                };
                // All three cache fields are set together, and only after a complete result. A
                // failed fetch therefore never replaces the cached weather or its key.
                _cachedWeather = weather;
                _lastFetch = DateTime.Now;
                _lastCacheKey = cacheKey;
                return weather;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Şehir adına göre hava durumu getir
        /// </summary>
        public async Task<WeatherData?> GetWeatherAsync(string cityName)
        {
            try
            {
                string query = BuildCityQuery(cityName);
                // The key is built from the expanded query, so the same city name under a
                // different saved country does not reuse the cached weather.
                string cacheKey = query + "|" + ApiLanguage;

                // Önbellek kontrolü (city+country+dil bazlı)
                if (_cachedWeather != null
                    && _lastCacheKey == cacheKey
                    && (DateTime.Now - _lastFetch).TotalMinutes < CACHE_MINUTES)
                {
                    return _cachedWeather;
                }

                string url = $"{BASE_URL}?q={Uri.EscapeDataString(query)}&appid={API_KEY}&units=metric&lang={ApiLanguage}";
                
                var json = await _http.GetStringAsync(url);
                var result = JsonSerializer.Deserialize<OpenWeatherResponse>(json);
                
                if (result == null || result.weather == null || result.weather.Count == 0)
                    return null;

                var weather = new WeatherData
                {
                    Temperature = Math.Round(result.main.temp),
                    Description = result.weather[0].description,
                    Icon = GetWeatherIcon(result.weather[0].icon),
                    Condition = result.weather[0].main
                };
                _cachedWeather = weather;
                _lastFetch = DateTime.Now;
                _lastCacheKey = cacheKey;
                return weather;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Hava durumu icon'u (emoji)
        /// </summary>
        private string GetWeatherIcon(string iconCode)
        {
            // Only codes 01, 02 and 10 get different emoji for day and night. Unknown or empty
            // codes fall back to the same emoji as WeatherData's default Icon.
            return iconCode switch
            {
                "01d" => "☀️",   // Clear sky (day)
                "01n" => "🌙",   // Clear sky (night)
                "02d" => "🌤️",  // Few clouds (day)
                "02n" => "☁️",   // Few clouds (night)
                "03d" or "03n" => "☁️", // Scattered clouds
                "04d" or "04n" => "☁️", // Broken clouds
                "09d" or "09n" => "🌧️", // Shower rain
                "10d" => "🌦️",  // Rain (day)
                "10n" => "🌧️",  // Rain (night)
                "11d" or "11n" => "⛈️", // Thunderstorm
                "13d" or "13n" => "❄️", // Snow
                "50d" or "50n" => "🌫️", // Mist
                _ => "🌤️"
            };
        }

        /// <summary>
        /// Cache'i temizle (şehir değişince)
        /// </summary>
        public void ClearCache()
        {
            _cachedWeather = null;
            _lastFetch = DateTime.MinValue;
            _lastCacheKey = null;
        }
    }

    #region Data Models

    public class WeatherData
    {
        public double Temperature { get; set; }
        public string Description { get; set; } = "";
        public string Icon { get; set; } = "🌤️";
        public string Condition { get; set; } = "";
    }

    /// <summary>
    /// Property names are lowercase to match the reply's JSON keys, because the serializer is
    /// called with default, case-sensitive options.
    /// </summary>
    public class OpenWeatherResponse
    {
        public MainData main { get; set; } = new();
        public System.Collections.Generic.List<WeatherInfo> weather { get; set; } = new();
    }

    public class MainData
    {
        public double temp { get; set; }
        public double feels_like { get; set; }
        public int humidity { get; set; }
    }

    public class WeatherInfo
    {
        public string main { get; set; } = "";
        public string description { get; set; } = "";
        public string icon { get; set; } = "";
    }

    #endregion
}
