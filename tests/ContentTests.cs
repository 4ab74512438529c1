/*
 * Checks the content layer against fixed expectations: favourites kept in Settings.Default, the
 * shipped Islamic texts, the smart-search intents, the 99 names and the world city list. Every
 * test starts from ResetState, so settings and language are the same whatever ran before. The
 * search test also uses IslamicContentService, so each intent index must resolve to real shipped
 * content.
 */
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Data;
using NamazVaktiApp.Localization;

namespace NamazVaktiApp.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test method, so this reset runs before each one.
        /// </summary>
        public ContentTests() => TestSupport.ResetState();

        [Fact]
        public void FavoritesAreAddedRemovedAndKeptInTheSettings()
        {
            var favorites = new FavoritesService();
            Assert.True(favorites.AddFavorite("prayer", 3));
            // Adding the same name and index a second time returns false, so duplicates never
            // reach the stored list.
            Assert.False(favorites.AddFavorite("prayer", 3));
            Assert.True(favorites.AddFavorite("quran", 3));
            Assert.True(favorites.AddFavorite("hadith", 0));
            Assert.True(favorites.RemoveFavorite("prayer", 3));
            Assert.False(favorites.RemoveFavorite("prayer", 3));

            // Reload rereads the persisted settings, so reading them through a new
            // FavoritesService proves the list was written and not only held in memory. "prayer:3"
            // is gone, and the others keep the order they were added in.
            Settings.Default.Reload();
            Assert.Equal(new[] { "quran:3", "hadith:0" }, new FavoritesService().GetFavorites().Select(f => f.ToStorageString()));
            Assert.True(favorites.IsFavorite("quran", 3));
            // The old instance is read again after a Reload, so clearing must empty the stored
            // favourites as well as any it holds.
            favorites.ClearAllFavorites();
            Settings.Default.Reload();
            Assert.Empty(favorites.GetFavorites());
        }

        [Fact]
        public void IslamicContentComesFromTheShippedFiles()
        {
            var content = new IslamicContentService();

            // Surahs are numbered 1 to 114 but fetched by zero-based index. GetSurah(0) is
            // therefore Fatiha, and GetSurah(114) is one past the end.
            Assert.Equal(Enumerable.Range(1, 114), content.GetAllSurahs().Select(s => s.Number));
            Assert.Equal("Fatiha", content.GetSurah(0)!.NameTr);
            Assert.Equal(11, content.GetAllPrayerCategories().Count);
            Assert.NotEmpty(content.GetPrayerCategory(10)!.Prayers);
            Assert.NotEmpty(content.GetHadith(0)!.Text);
            Assert.NotEmpty(content.GetMadhabComparison(0)!.Hanafi);
            foreach (var group in new[] { "Iman", "Islam", "Abdest", "Gusul", "Teyemmum", "Namaz" })
            {
                var items = content.GetFarzItemsByGroup(group);
                // In each farz group OrderInGroup must run 1, 2, 3 with no gap or repeat. A group
                // of 5 items must give exactly 1 to 5.
                Assert.Equal(Enumerable.Range(1, items.Count), items.Select(f => f.OrderInGroup));
            }
            Assert.Equal(32, content.GetAllFarzItems().Count);

            // Each getter answers an index one past its list, or a negative one, with null rather
            // than throwing.
            Assert.Null(content.GetSurah(114));
            Assert.Null(content.GetPrayerCategory(-1));
            Assert.Null(content.GetHadith(content.GetHadithCollection().Hadiths.Count));
            Assert.Null(content.GetMadhabComparison(content.GetAllMadhabComparisons().Count));
            Assert.Null(content.GetFarzItem(32));
        }

        [Fact]
        public void SmartSearchFindsIntentsThatPointAtShippedContent()
        {
            var search = new SmartSearchService();
            var content = new IslamicContentService();

            // The padding spaces and the mixed-case Turkish letters must not stop the match. The
            // single matched intent carries one index, which must point at the healing prayers
            // category.
            var sick = search.AnalyzeSearch("  Başım AĞRIYOR ");
            Assert.True(sick.HasSmartMatch);
            Assert.Equal("Şifa Duaları", content.GetPrayerCategory(sick.MatchedIntents.Single().TargetIndices.Single())!.Title);

            var both = search.AnalyzeSearch("korunma");
            // One word can raise intents in two categories, and they come back prayer first, then
            // quran. The quran intent points at Bakara, the surah that contains Ayetel Kürsi.
            Assert.Equal(new[] { "prayer", "quran" }, both.MatchedIntents.Select(i => i.Category));
            Assert.Equal("Ayetel Kürsi", both.MatchedIntents[1].DisplayName);
            Assert.Equal("Bakara", content.GetSurah(both.MatchedIntents[1].TargetIndices.Single())!.NameTr);
            Assert.False(search.AnalyzeSearch("xyz").HasSmartMatch);

            // Suggestions for "ko" come back in this fixed order, "s" gives five, and a blank
            // prefix gives none.
            Assert.Equal(new[] { "Korku ve Endişe Duaları", "Korunma Duaları", "Ayetel Kürsi" }, search.GetSuggestions("ko"));
            Assert.Equal(5, search.GetSuggestions("s").Count);
            Assert.Empty(search.GetSuggestions(" "));

            // Every prayer intent targets one of the shipped categories.
            var words = new[] { "şifa", "rızık", "üzüntü", "korku", "sabah", "akşam", "uyku", "yemek", "namaz", "yolculuk", "ilim", "nazar", "tövbe" };
            // Only prayer intents are checked here. Each must carry exactly one target index, and
            // GetPrayerCategory must find a category for it.
            foreach (var intent in words.SelectMany(w => search.AnalyzeSearch(w).MatchedIntents).Where(i => i.Category == "prayer"))
                Assert.NotNull(content.GetPrayerCategory(intent.TargetIndices.Single()));
        }

        [Fact]
        public void NinetyNineNamesGiveTheMeaningInTheCurrentLanguage()
        {
            var names = EsmaData.GetAllNames();
            Assert.Equal(Enumerable.Range(1, 99), names.Select(n => n.Number));
            // The first name is read under the default Turkish language, then again after
            // SetLanguage switches the meaning to English.
            Assert.Equal("Sonsuz Merhamet Sahibi", names[0].GetLocalizedMeaning());

            LocalizationManager.SetLanguage("en", false);
            Assert.Equal("The Most Compassionate", names[0].GetLocalizedMeaning());
        }

        [Fact]
        public void WorldCitiesListCountriesWithTurkeyFirst()
        {
            var world = new WorldCitiesService();

            var countries = world.GetCountries();
            // Turkey always comes first, and the rest must already be in OrderBy's default string
            // order.
            Assert.Equal("Turkey", countries[0]);
            Assert.Equal(countries.Skip(1).OrderBy(c => c), countries.Skip(1));
            Assert.Equal(world.GetCountryCount(), countries.Count);
            var istanbul = world.GetCitiesByCountry("Turkey").Single(c => c.name == "Istanbul");
            Assert.Equal((41.0082, 28.9784), (istanbul.lat, istanbul.lng));
            // The total city count must equal the sum of the per-country lists. The country lookup
            // is case-sensitive, since "turkey" finds nothing, and an unknown country gives null.
            Assert.Equal(countries.Sum(c => world.GetCitiesByCountry(c).Count), world.GetTotalCityCount());
            Assert.Empty(world.GetCitiesByCountry("turkey"));
            Assert.Null(world.GetCountryData("Atlantis"));
        }
    }
}
