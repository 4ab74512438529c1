using System.Collections.Generic;
using System.Text.Json.Serialization;
using NamazVaktiApp.Helpers;

namespace NamazVaktiApp.Core.Models
{
    /// <summary>
    /// TimeAPI'den dönen şehir modeli (genel)
    /// </summary>
    public class CityModel
    {
        /// <summary>
        /// Lowercase names match the JSON keys, since default matching is case-sensitive.
        /// </summary>
        public int id { get; set; }
        public string name { get; set; } = "";
        public string slug { get; set; } = "";
        
        // Koordinatlar string veya number gelebilir
        [JsonConverter(typeof(DoubleToStringConverter))]
        public string? latitude { get; set; }
        
        /// <summary>
        /// The coordinate can arrive as a JSON number or a string; the converter keeps it as text.
        /// Parse it with invariant culture before doing arithmetic.
        /// </summary>
        [JsonConverter(typeof(DoubleToStringConverter))]
        public string? longitude { get; set; }
        
        /// <summary>
        /// Defaults to an empty list, so iteration needs no null check when the key is absent.
        /// </summary>
        public List<TownModel> towns { get; set; } = new();
    }
    
    /// <summary>
    /// TimeAPI'den dönen ilçe modeli (genel)
    /// </summary>
    public class TownModel
    {
        public string name { get; set; } = "";
        public string slug { get; set; } = "";
        
        // Koordinatlar string veya number gelebilir
        [JsonConverter(typeof(DoubleToStringConverter))]
        public string? latitude { get; set; }
        
        [JsonConverter(typeof(DoubleToStringConverter))]
        public string? longitude { get; set; }
    }
}
