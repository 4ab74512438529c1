/*
 * Holds a favorite as a type and an index, stored as one "type:index" string.
 */
namespace NamazVaktiApp.Core.Models
{
    public class FavoriteItem
    {
        public string Type { get; set; } = "";
        public int Index { get; set; }
        public System.DateTime AddedDate { get; set; }
        
        public FavoriteItem() { }
        
        public FavoriteItem(string type, int index)
        {
            Type = type;
            Index = index;
            AddedDate = System.DateTime.Now;
        }
        
        public string ToStorageString()
        {
            return $"{Type}:{Index}";
        }
        
        /// <summary>
        /// Only a string with exactly one colon and an integer after it parses: "dua:3" does, while
        /// "a:b:3" and "dua:x" give null. AddedDate becomes the parse time, because the string does
        /// not store it.
        /// </summary>
        public static FavoriteItem? FromStorageString(string str)
        {
            var parts = str.Split(':');
            if (parts.Length == 2 && int.TryParse(parts[1], out int index))
                return new FavoriteItem(parts[0], index);
            return null;
        }
    }
}
