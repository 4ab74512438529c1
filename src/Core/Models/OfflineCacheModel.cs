/*
 * Holds today's and tomorrow's prayer time responses together with the moment they were saved.
 */
using System;
using NamazVaktiApp.Core.Models.Old;

namespace NamazVaktiApp.Core.Models
{
    /// <summary>
    /// Offline cache için model
    /// </summary>
    public class OfflineCacheModel
    {
        public TimeApiResponse? Today { get; set; }
        public TimeApiResponse? Tomorrow { get; set; }
        public DateTime SavedAt { get; set; }
    }
}
