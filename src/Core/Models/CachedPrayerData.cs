using NamazVaktiApp.Core.Models.Old;

namespace NamazVaktiApp.Core.Models
{
    /// <summary>
    /// Vakit verilerini cache'ten okumak için model
    /// </summary>
    public class CachedPrayerData
    {
        /// <summary>
        /// Either day may be null; readers check each one separately.
        /// </summary>
        public TimeApiResponse? Today { get; set; }
        public TimeApiResponse? Tomorrow { get; set; }
    }
}
