namespace NamazVaktiApp.Core.Models
{
    public class Reciter
    {
        public string Id { get; set; } = "";
        public string NameAR { get; set; } = "";   // Arapça isim
        public string NameTR { get; set; } = "";   // Türkçe isim
        public string NameEN { get; set; } = "";   // İngilizce isim
        /// <summary>
        /// The registry puts a full folder URL ending in "/" here, so a file name can be appended
        /// directly.
        /// </summary>
        public string BaseUrl { get; set; } = "";
        public string Description { get; set; } = ""; // Açıklama
        
        /// <summary>
        /// Mevcut dile göre kari ismini döndürür
        /// </summary>
        public string GetLocalizedName()
        {
            // Every language other than "tr" gets the English name; NameAR is never returned here.
            return Localization.LocalizationManager.CurrentLanguage == "tr" ? NameTR : NameEN;
        }
    }
}
