namespace NamazVaktiApp.Core.Models.New
{
    /// <summary>
    /// One day's prayer times for a district, as the API sends them: the date as dd.MM.yyyy and
    /// each time as HH:mm.
    /// </summary>
    public class VakitGun
    {
        public string MiladiTarihKisa { get; set; } = "";
        public string Imsak { get; set; } = "";
        public string Gunes { get; set; } = "";
        public string Ogle { get; set; } = "";
        public string Ikindi { get; set; } = "";
        public string Aksam { get; set; } = "";
        public string Yatsi { get; set; } = "";
        public string IlceID { get; set; } = "";
    }

    /// <summary>
    /// The cached days of one district.
    /// </summary>
    public class MonthlyCacheModel
    {
        public DateTime GeneratedAt { get; set; }
        public string IlceID { get; set; } = "";
        public string IlceAdi { get; set; } = "";
        public List<VakitGun> Vakitler { get; set; } = new List<VakitGun>();

        public VakitGun? GetVakitForDate(DateTime date)
        {
            string key = date.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            return Vakitler?.FirstOrDefault(v => v.MiladiTarihKisa == key);
        }

        /// <summary>
        /// A cache is valid while it holds today.
        /// </summary>
        public bool IsValid() => GetVakitForDate(DateTime.Now) != null;
    }
}
