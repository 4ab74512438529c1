/*
 * Maps a free-text query to fixed search intents by keyword; each intent names a content category
 * and the indices of the items to show. The constructor builds the intent table once.
 * AnalyzeSearch returns every intent whose keywords appear in the query, and GetSuggestions
 * returns the display names of intents with a keyword that starts with the typed text. Both
 * methods lowercase the input and fold dotless ı to i, and the keyword lists carry spellings both
 * with and without Turkish letters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NamazVaktiApp.Core.Services
{
    /// <summary>
    /// Akıllı arama servisi - doğal dil anlama
    /// </summary>
    public class SmartSearchService
    {
        #region Kategori ve Anahtar Kelimeler

        /// <summary>
        /// The keys are never read by the searches, which iterate over Values only.
        /// </summary>
        private readonly Dictionary<string, SearchIntent> _intents;

        public SmartSearchService()
        {
            // Several intents share a target: "uzuntu" and "korku" both point to prayer item 7,
            // and "uyku" and "yolculuk" both point to item 4. Index 0 or 1 means different items
            // in the "prayer" and "quran" categories, so Category must be read together with
            // TargetIndices. "korunma" is a keyword of both the protection prayers and Ayetel
            // Kürsi, so that one word matches both intents.
            _intents = new Dictionary<string, SearchIntent>
            {
                // Hastalık/Şifa
                ["sifa"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "şifa", "sifa", "shifa", "hasta", "ağrı", "agri", "agrı", "ağri", "hastalik", "hastalık", "healing", "sick", "pain", "illness" },
                    TargetIndices = new[] { 5 },
                    DisplayName = "Şifa Duaları"
                },
                
                // Rızık/Para
                ["rizik"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "rızık", "rizik", "rizık", "rızik", "para", "zengin", "zenginlik", "bereket", "provision", "wealth", "money", "abundance", "fakirlik", "borç", "borc", "debt" },
                    TargetIndices = new[] { 6 },
                    DisplayName = "Bereket ve Rızık Duaları"
                },
                
                // Üzüntü/Keder
                ["uzuntu"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "üzüntü", "uzuntu", "keder", "hüzün", "huzun", "sıkıntı", "sikinti", "dert", "sadness", "grief", "worry", "distress", "depresyon", "depression" },
                    TargetIndices = new[] { 7 },
                    DisplayName = "Sıkıntı ve Dert Duaları"
                },

                // Korku/Endişe
                ["korku"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "korku", "endişe", "endise", "anksiyete", "stres", "fear", "anxiety", "stress", "panik", "panic" },
                    TargetIndices = new[] { 7 },
                    DisplayName = "Korku ve Endişe Duaları"
                },
                
                // Sabah
                ["sabah"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "sabah", "morning", "fajr", "günaydın", "güne başlarken" },
                    TargetIndices = new[] { 0 },
                    DisplayName = "Sabah Duaları"
                },
                
                // Akşam
                ["aksam"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "akşam", "aksam", "evening", "maghrib", "gece", "iyi akşamlar" },
                    TargetIndices = new[] { 1 },
                    DisplayName = "Akşam Duaları"
                },
                
                // Uyku
                ["uyku"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "yatarken", "uyku", "uyurken", "sleeping", "bed", "iyi geceler", "uyanınca", "uyaninca" },
                    TargetIndices = new[] { 4 },
                    DisplayName = "Uyku Duaları"
                },
                
                // Yemek
                ["yemek"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "yemek", "açlık", "aclik", "food", "eating", "afiyet", "sofra" },
                    TargetIndices = new[] { 2 },
                    DisplayName = "Yemek Duaları"
                },
                
                // Namaz
                ["namaz"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "namaz", "salat", "prayer", "dua", "ibadet", "sübhaneke", "subhaneke", "teşehhüd", "tesehhud" },
                    TargetIndices = new[] { 3 },
                    DisplayName = "Namaz Duaları"
                },
                
                // Yolculuk
                ["yolculuk"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "yolculuk", "seyahat", "yol", "travel", "journey", "trip", "araba", "uçak", "ucak" },
                    TargetIndices = new[] { 4 },
                    DisplayName = "Yolculuk Duaları"
                },
                
                // İlim/Ezber
                ["ilim"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "ilim", "bilgi", "öğrenme", "ogrenme", "sınav", "sinav", "okul", "knowledge", "learning", "exam", "study", "hafıza", "hafiza", "akıl", "akil" },
                    TargetIndices = new[] { 8 },
                    DisplayName = "İlim ve Anlayış Duaları"
                },
                
                // Korunma
                ["korunma"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "korunma", "nazar", "kötülük", "kotuluk", "şeytan", "seytan", "cin", "protection", "evil eye", "devil", "jinn" },
                    TargetIndices = new[] { 9 },
                    DisplayName = "Korunma Duaları"
                },
                
                // Tövbe/Bağışlanma
                ["tovbe"] = new SearchIntent
                {
                    Category = "prayer",
                    Keywords = new[] { "tövbe", "tovbe", "istiğfar", "istigfar", "bağışlanma", "bagislanma", "günah", "gunah", "repentance", "forgiveness", "sin" },
                    TargetIndices = new[] { 10 },
                    DisplayName = "Tövbe ve Mağfiret Duaları"
                },
                
                // Fatiha
                ["fatiha"] = new SearchIntent
                {
                    Category = "quran",
                    Keywords = new[] { "fatiha", "açılış", "acilis", "opening" },
                    TargetIndices = new[] { 0 },
                    DisplayName = "Fatiha Suresi"
                },
                
                // Ayet-el Kürsi
                ["ayetelkursi"] = new SearchIntent
                {
                    Category = "quran",
                    Keywords = new[] { "ayetel", "kürsi", "kursi", "kürsü", "kursu", "throne", "koruma", "korunma" },
                    TargetIndices = new[] { 1 },
                    DisplayName = "Ayetel Kürsi"
                },
            };
        }

        #endregion

        #region Arama Analizi

        /// <summary>
        /// Arama metnini analiz et ve niyeti çıkar
        /// </summary>
        public SearchResult AnalyzeSearch(string searchText)
        {
            // ToLower uses the current culture. Under Turkish culture an uppercase "I" becomes
            // dotless "ı", so query and keywords are compared with "ı" read as "i": "ISTIGFAR"
            // finds "istigfar" and "AÇLIK" still finds "açlık". A null searchText throws here.
            searchText = searchText.ToLower().Trim();
            // OriginalQuery keeps the lowercased, trimmed text with its ı letters, while matching
            // uses this folded copy. Keywords get the same fold at comparison time, so "rızık" and
            // "rizık" both match a query of "rizik".
            var folded = searchText.Replace('ı', 'i');
            // Split with no arguments breaks on any whitespace. Runs of spaces give empty entries,
            // which never equal a keyword.
            var words = folded.Split();
            
            var result = new SearchResult
            {
                OriginalQuery = searchText,
                HasSmartMatch = false
            };
            
            // Every matching intent is added, not just the first, so "sabah dua" yields both the
            // morning and the namaz intents. Long keywords match anywhere, even inside longer
            // words, so "borç" matches "borçlar". Short ones need a whole word, so "dua" does not
            // match "dualar". The whole-word test uses unfolded keywords, which works because no
            // keyword of three letters or fewer contains ı.
            foreach (var intent in _intents.Values)
            {
                // Anahtar kelimelerle eşleştir: a keyword of three letters or fewer must be a whole
                // word, so "sin" does not match inside "sinav".
                if (intent.Keywords.Any(k => k.Length > 3 ? folded.Contains(k.Replace('ı', 'i')) : words.Contains(k)))
                {
                    result.HasSmartMatch = true;
                    result.MatchedIntents.Add(intent);
                }
            }
            
            // HasSmartMatch is true exactly when MatchedIntents is non-empty. An empty or blank
            // query matches nothing.
            return result;
        }

        /// <summary>
        /// Kısmi eşleşme var mı? (öneriler için)
        /// </summary>
        public List<string> GetSuggestions(string searchText)
        {
            var suggestions = new List<string>();
            
            // Unlike AnalyzeSearch, null and blank input return an empty list instead of throwing.
            if (string.IsNullOrWhiteSpace(searchText))
                return suggestions;
            
            // The input is not trimmed, so a trailing space stops every prefix match except
            // keywords that continue with a space. For example, "iyi " still matches "iyi geceler"
            // and "iyi akşamlar".
            searchText = searchText.ToLower().Replace('ı', 'i');
            
            foreach (var intent in _intents.Values)
            {
                // Only the start of each keyword is tested. "ko" therefore suggests Korku ve
                // Endişe, Korunma and Ayetel Kürsi through "korku", "korunma" and "koruma", but a
                // keyword with "ko" only in its middle is not offered.
                if (intent.Keywords.Any(k => k.Replace('ı', 'i').StartsWith(searchText)))
                {
                    suggestions.Add(intent.DisplayName);
                }
            }
            
            // Each intent is added at most once per loop, so Distinct only removes names shared by
            // two intents; Take then keeps at most five, in loop order.
            return suggestions.Distinct().Take(5).ToList();
        }

        #endregion
    }

    /// <summary>
    /// Arama niyeti
    /// </summary>
    public class SearchIntent
    {
        /// <summary>
        /// quran / hadith / prayer
        /// </summary>
        public string Category { get; set; } = "";

        /// <summary>
        /// Only the query is lowercased before comparison, so keywords must be stored in lowercase
        /// to match.
        /// </summary>
        public string[] Keywords { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Read together with Category, because the same index is used by both prayer and quran
        /// intents.
        /// </summary>
        public int[] TargetIndices { get; set; } = Array.Empty<int>();

        public string DisplayName { get; set; } = "";
    }

    /// <summary>
    /// Arama sonucu
    /// </summary>
    public class SearchResult
    {
        public bool HasSmartMatch { get; set; }

        public string OriginalQuery { get; set; } = "";

        public List<SearchIntent> MatchedIntents { get; set; } = new();
    }
}
