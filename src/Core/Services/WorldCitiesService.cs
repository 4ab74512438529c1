/*
 * Lazily loads a country-to-cities table from worldcities.json in the application's Assets/Data
 * folder and answers lookups and counts from it. Every public method calls LoadWorldCities first,
 * which fills the table only once per instance. A missing, unreadable or invalid file leaves an
 * empty table that is never retried, so later calls return empty lists, null or zero instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.IO;
using NamazVaktiApp.Core.Models;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;

namespace NamazVaktiApp.Core.Services
{
    public class WorldCitiesService
    {
        private Dictionary<string, CountryData>? _worldData;
        private readonly string _jsonPath;
        
        public WorldCitiesService()
        {
            _jsonPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "Assets", "Data", "worldcities.json");
        }
        
        public void LoadWorldCities()
        {
            if (_worldData != null)
                return;
                
            try
            {
                if (!File.Exists(_jsonPath))
                {
                    _worldData = new Dictionary<string, CountryData>();
                    return;
                }
                
                string json = File.ReadAllText(_jsonPath);
                _worldData = JsonSerializer.Deserialize<Dictionary<string, CountryData>>(json);
                
                if (_worldData == null)
                    _worldData = new Dictionary<string, CountryData>();
            }
            catch (Exception)
            {
                _worldData = new Dictionary<string, CountryData>();
            }
        }
        
        public List<string> GetCountries()
        {
            LoadWorldCities();
            // Turkey her zaman listenin başında
            var countries = _worldData?.Keys.Where(c => c != "Turkey").OrderBy(x => x).ToList() ?? new List<string>();
            countries.Insert(0, "Turkey");
            return countries;
        }
        
        public List<WorldCity> GetCitiesByCountry(string country)
        {
            LoadWorldCities();
            
            // Country names must match the file's keys exactly, including case.
            if (_worldData?.TryGetValue(country, out var countryData) == true)
            {
                // The stored list itself is returned, so a caller's changes alter the loaded data.
                return countryData.cities ?? new List<WorldCity>();
            }
            
            return new List<WorldCity>();
        }
        
        public CountryData? GetCountryData(string country)
        {
            LoadWorldCities();
            
            if (_worldData?.TryGetValue(country, out var data) == true)
            {
                return data;
            }
            
            return null;
        }
        
        public int GetCountryCount()
        {
            LoadWorldCities();
            return _worldData?.Count ?? 0; 
        }
        
        public int GetTotalCityCount()
        {
            LoadWorldCities();
            // A country whose cities list is null counts as zero.
            return _worldData?.Sum(x => x.Value.cities?.Count ?? 0) ?? 0;
        }
    }
}
