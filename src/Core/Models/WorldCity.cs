using System.Collections.Generic;

namespace NamazVaktiApp.Core.Models
{
    /// <summary>One country's entry in Assets/Data/worldcities.json (keyed by country name).</summary>
    public class CountryData
    {
        public List<WorldCity> cities { get; set; } = new List<WorldCity>();
    }

    /// <summary>A city with its coordinates; lowercase names match the JSON keys.</summary>
    public class WorldCity
    {
        public string name { get; set; } = "";
        public double lat { get; set; }
        public double lng { get; set; }
    }
}
