/*
 * Loads five sets of Islamic reference content (surahs, prayer categories, a hadith collection,
 * madhab comparisons and farz items) from JSON files in a Data/Islamic folder under the
 * application base directory. Each set has its own loader that reads and deserializes its file on
 * the first call and keeps the result in a nullable field, so later calls return the same instance
 * without touching the disk. The index and group lookups go through those loaders, so they load
 * the data when it is needed. Missing files and read or parse failures give empty results instead
 * of exceptions, and nothing is cached in those cases, so the next call tries the file again.
 */
using System.Text.Json;
using NamazVaktiApp.Core.Models.Islamic;

namespace NamazVaktiApp.Core.Services;

/// <summary>
/// Service to load and manage Islamic content data from JSON files
/// Supports Surahs, Prayer Categories, Hadith collection, Madhab comparisons and Farz items
/// </summary>
public class IslamicContentService
{
    /// <summary>
    /// Set once in the constructor; every file path below is built from it.
    /// </summary>
    private readonly string _dataPath;
    /// <summary>
    /// Each of these fields stays null until its file has loaded and deserialized successfully, and
    /// null means the next call reads the file again.
    /// </summary>
    private List<SurahModel>? _surahs;
    private List<PrayerCategory>? _prayers;
    private HadithCollection? _hadiths;
    private List<MadhabComparisonTopic>? _madhabComparisons;
    private List<FarzModel>? _farzItems;

    public IslamicContentService()
    {
        _dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Islamic");
    }

    // ---- Mezhepler Arası Karşılaştırma ----
    public List<MadhabComparisonTopic> GetAllMadhabComparisons()
    {
        // Returns the cached list itself, so any change a caller makes to it is seen by every
        // later caller.
        if (_madhabComparisons != null) return _madhabComparisons;

        try
        {
            var path = Path.Combine(_dataPath, "madhab_comparison.json");
            // A missing file returns a fresh empty list without setting the field, so the file is
            // checked again on each call until it exists.
            if (!File.Exists(path)) return new List<MadhabComparisonTopic>();
            var json = File.ReadAllText(path);
            // A JSON literal null deserializes to null and is replaced by an empty list, which is
            // cached; an empty file or malformed JSON throws instead and ends up in the catch
            // below.
            _madhabComparisons = JsonSerializer.Deserialize<List<MadhabComparisonTopic>>(json) ?? new();
            return _madhabComparisons;
        }
        catch
        {
            // Any exception, whether from file IO or JSON parsing, is swallowed here and leaves
            // the field null.
            return new List<MadhabComparisonTopic>();
        }
    }

    public MadhabComparisonTopic? GetMadhabComparison(int index)
    {
        var all = GetAllMadhabComparisons();
        // Bounds check on the zero-based index: with 3 topics, indexes 0 to 2 return entries,
        // while -1 or 3 return null.
        return index < 0 || index >= all.Count ? null : all[index];
    }

    // ---- Surah Methods ----

    /// <summary>
    /// Get all Surahs from JSON
    /// </summary>
    public List<SurahModel> GetAllSurahs()
    {
        // Same lazy pattern as the madhab comparisons, for surahs.json.
        if (_surahs != null)
            return _surahs;

        try
        {
            var filePath = Path.Combine(_dataPath, "surahs.json");
            if (!File.Exists(filePath))
                return new List<SurahModel>();

            var json = File.ReadAllText(filePath);
            _surahs = JsonSerializer.Deserialize<List<SurahModel>>(json) ?? new List<SurahModel>();
            return _surahs;
        }
        catch
        {
            return new List<SurahModel>();
        }
    }

    /// <summary>
    /// Get specific Surah by 0-based index
    /// </summary>
    public SurahModel? GetSurah(int index)
    {
        var surahs = GetAllSurahs();
        return index < 0 || index >= surahs.Count ? null : surahs[index];
    }

    // ---- Prayer Methods ----

    /// <summary>
    /// Get all Prayer categories from JSON
    /// </summary>
    public List<PrayerCategory> GetAllPrayerCategories()
    {
        if (_prayers != null)
            return _prayers;

        try
        {
            var filePath = Path.Combine(_dataPath, "prayers.json");
            if (!File.Exists(filePath))
                return new List<PrayerCategory>();

            var json = File.ReadAllText(filePath);
            _prayers = JsonSerializer.Deserialize<List<PrayerCategory>>(json) ?? new List<PrayerCategory>();
            return _prayers;
        }
        catch
        {
            return new List<PrayerCategory>();
        }
    }

    /// <summary>
    /// Get specific Prayer category by 0-based index
    /// </summary>
    public PrayerCategory? GetPrayerCategory(int index)
    {
        var prayers = GetAllPrayerCategories();
        return index < 0 || index >= prayers.Count ? null : prayers[index];
    }

    // ---- Hadith Methods ----

    /// <summary>
    /// Get Hadith collection from JSON
    /// </summary>
    public HadithCollection GetHadithCollection()
    {
        if (_hadiths != null)
            return _hadiths;

        try
        {
            var filePath = Path.Combine(_dataPath, "hadith_40.json");
            // Unlike the list loaders, this one returns a new empty HadithCollection object when
            // the file is absent.
            if (!File.Exists(filePath))
                return new HadithCollection();

            var json = File.ReadAllText(filePath);
            _hadiths = JsonSerializer.Deserialize<HadithCollection>(json) ?? new HadithCollection();
            return _hadiths;
        }
        catch
        {
            return new HadithCollection();
        }
    }

    /// <summary>
    /// Get specific Hadith by 0-based index
    /// </summary>
    public HadithModel? GetHadith(int index)
    {
        var collection = GetHadithCollection();
        // The lookup goes through the collection's Hadiths list, using the same zero-based bounds
        // check as the other index methods.
        return index < 0 || index >= collection.Hadiths.Count ? null : collection.Hadiths[index];
    }

    // ---- Farz Methods ----

    public List<FarzModel> GetAllFarzItems()
    {
        if (_farzItems != null) return _farzItems;
        try
        {
            var filePath = Path.Combine(_dataPath, "farz.json");
            if (!File.Exists(filePath)) return new List<FarzModel>();
            var json = File.ReadAllText(filePath);
            _farzItems = JsonSerializer.Deserialize<List<FarzModel>>(json) ?? new List<FarzModel>();
            return _farzItems;
        }
        catch { return new List<FarzModel>(); }
    }

    public FarzModel? GetFarzItem(int index)
    {
        var all = GetAllFarzItems();
        return index < 0 || index >= all.Count ? null : all[index];
    }

    /// <summary>Get Farz items by group name, sorted by OrderInGroup</summary>
    public List<FarzModel> GetFarzItemsByGroup(string group)
    {
        // Group matching uses exact, case-sensitive string equality. OrderBy is stable, so items
        // with the same OrderInGroup keep their order from farz.json. A new list is built on each
        // call, unlike GetAllFarzItems.
        return GetAllFarzItems()
            .Where(f => f.Group == group)
            .OrderBy(f => f.OrderInGroup)
            .ToList();
    }
}
