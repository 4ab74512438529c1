using NamazVaktiApp.Core.Models;

namespace NamazVaktiApp.Core.Services
{
    /// <summary>
    /// Manages user favorites using Settings.Default.FavoriteItems persistence
    /// </summary>
    public class FavoritesService
    {
        private const string SEPARATOR = ",";

        /// <summary>
        /// Get all favorites by parsing Settings.Default.FavoriteItems
        /// </summary>
        public List<FavoriteItem> GetFavorites()
        {
            // Favorites are stored as one comma-joined string and re-parsed on every call, so each
            // method sees the latest saved value.
            var favoritesString = Settings.Default.FavoriteItems ?? "";

            if (string.IsNullOrWhiteSpace(favoritesString))
                return new List<FavoriteItem>();

            // Entries FromStorageString cannot parse come back null and are dropped. The next
            // SaveFavorites therefore removes them from storage.
            return favoritesString
                .Split(new[] { SEPARATOR }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => FavoriteItem.FromStorageString(s))
                .Where(f => f != null)
                .ToList();
        }

        /// <summary>
        /// Add item to favorites. Returns true if added, false if already favorite
        /// </summary>
        public bool AddFavorite(string type, int index)
        {
            var favorites = GetFavorites();

            // A favorite is identified by Type plus Index; adding the same pair twice is refused.
            if (favorites.Any(f => f.Type == type && f.Index == index))
                return false; // Already favorite

            favorites.Add(new FavoriteItem(type, index));
            SaveFavorites(favorites);
            return true;
        }

        /// <summary>
        /// Remove item from favorites. Returns true if removed, false if not found
        /// </summary>
        public bool RemoveFavorite(string type, int index)
        {
            var favorites = GetFavorites();
            var toRemove = favorites.FirstOrDefault(f => f.Type == type && f.Index == index);

            if (toRemove == null)
                return false;

            favorites.Remove(toRemove);
            SaveFavorites(favorites);
            return true;
        }

        /// <summary>
        /// Check if item is favorite
        /// </summary>
        public bool IsFavorite(string type, int index)
        {
            var favorites = GetFavorites();
            return favorites.Any(f => f.Type == type && f.Index == index);
        }

        /// <summary>
        /// Save favorites list to Settings.Default.FavoriteItems
        /// </summary>
        private void SaveFavorites(List<FavoriteItem> favorites)
        {
            // Rewrites the whole setting from the list, and Settings.Default.Save persists it
            // immediately.
            var favoritesString = string.Join(SEPARATOR, favorites.Select(f => f.ToStorageString()));
            Settings.Default.FavoriteItems = favoritesString;
            Settings.Default.Save();
        }

        /// <summary>
        /// Clear all favorites (for reset functionality)
        /// </summary>
        public void ClearAllFavorites()
        {
            Settings.Default.FavoriteItems = "";
            Settings.Default.Save();
        }
    }
}
