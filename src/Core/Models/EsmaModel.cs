namespace NamazVaktiApp.Core.Models
{
    /// <summary>
    /// Esmaül Hüsna (Allah'ın 99 İsmi) model sınıfı
    /// </summary>
    public class EsmaModel
    {
        /// <summary>
        /// Sıra numarası (1-99)
        /// </summary>
        public int Number { get; set; }
        
        /// <summary>
        /// Arapça yazılışı
        /// </summary>
        public string Arabic { get; set; }
        
        /// <summary>
        /// Türkçe okunuşu
        /// </summary>
        public string Pronunciation { get; set; }
        
        /// <summary>
        /// Türkçe anlamı (API)
        /// </summary>
        public string MeaningTR { get; set; }
        
        /// <summary>
        /// İngilizce anlamı (API)
        /// </summary>
        public string MeaningEN { get; set; }

        // Mevcut dile göre doğru anlamı döndürür.
        public string GetLocalizedMeaning() =>
            Localization.LocalizationManager.CurrentLanguage == "tr" ? MeaningTR : MeaningEN;
    }
}
