/*
 * Outstanding qada counts for each prayer. Total is their sum and is computed, not stored.
 */
using System.Text.Json;

namespace NamazVaktiApp.Core.Services
{
    public class QadaRecord
    {
        public int Fajr { get; set; }
        public int Dhuhr { get; set; }
        public int Asr { get; set; }
        public int Maghrib { get; set; }
        public int Isha { get; set; }
        public int Total => Fajr + Dhuhr + Asr + Maghrib + Isha;
    }
}
