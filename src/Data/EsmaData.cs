/*
 * Supplies a fixed, in-memory table of the 99 names as EsmaModel records, each carrying its
 * ordinal Number, Arabic script with diacritics, a Latin-letter Pronunciation, and Turkish and
 * English meanings. Nothing is read from disk, network or resources, so there is no failure path
 * and no ordering requirement before use. All of the data lives inside the single method body, and
 * the class holds no fields or shared state between calls. Adding, removing or reordering an entry
 * changes what every caller sees, including any code that relies on positions in the returned
 * list.
 */
using System.Collections.Generic;
using NamazVaktiApp.Core.Models;

namespace NamazVaktiApp.Data;

/// <summary>
/// Static data for all 99 names of Allah (Esma-ül Hüsna).
/// </summary>
public static class EsmaData
{
    /// <summary>
    /// Builds and returns a brand-new list on every call, allocating 99 new EsmaModel objects each
    /// time. Because nothing is cached, a caller can sort, filter or edit the result without
    /// affecting any other caller. The cost is a fresh allocation per call, so a caller that reads
    /// the names often may want to keep its own copy. Every entry sets all five properties, so none
    /// of them is left at its default value.
    /// </summary>
    public static List<EsmaModel> GetAllNames()
    {
        // Entries are listed with Number running 1 through 99 in order and without gaps, so the
        // list index equals Number minus 1; for example, index 82 holds Number 83, Malik-ül Mülk.
        // Keep that order when editing, or index-based lookups will return the wrong name. Numbers
        // are unique, but meanings are not. MeaningEN "The Originator" appears for both 12 and 58,
        // and MeaningTR "Doğru Yolu Gösteren" appears for both 93 and 97, so look entries up by
        // Number, not by meaning. Entries 83 and 84 are multi-word phrases whose Pronunciation has
        // no "El-" style prefix. The Arabic text includes diacritics, so an exact string match
        // only succeeds against input that has the same marks.
        return new List<EsmaModel>
        {
            new() { Number = 1, Arabic = "ٱلرَّحْمَٰنُ", Pronunciation = "Er-Rahman", MeaningTR = "Sonsuz Merhamet Sahibi", MeaningEN = "The Most Compassionate" },
            new() { Number = 2, Arabic = "ٱلرَّحِيمُ", Pronunciation = "Er-Rahim", MeaningTR = "Çok Merhametli", MeaningEN = "The Most Merciful" },
            new() { Number = 3, Arabic = "ٱلْمَلِكُ", Pronunciation = "El-Melik", MeaningTR = "Mutlak Hükümdar", MeaningEN = "The King" },
            new() { Number = 4, Arabic = "ٱلْقُدُّوسُ", Pronunciation = "El-Kuddüs", MeaningTR = "Mukaddes, Her Türlü Eksiklikten Uzak", MeaningEN = "The Most Holy" },
            new() { Number = 5, Arabic = "ٱلسَّلَامُ", Pronunciation = "Es-Selam", MeaningTR = "Selametin Kaynağı", MeaningEN = "The Source of Peace" },
            new() { Number = 6, Arabic = "ٱلْمُؤْمِنُ", Pronunciation = "El-Mü'min", MeaningTR = "Güven Veren", MeaningEN = "The Grantor of Security" },
            new() { Number = 7, Arabic = "ٱلْمُهَيْمِنُ", Pronunciation = "El-Müheymin", MeaningTR = "Gözetleyici, Koruyucu", MeaningEN = "The Guardian" },
            new() { Number = 8, Arabic = "ٱلْعَزِيزُ", Pronunciation = "El-Aziz", MeaningTR = "Mutlak Güç Sahibi", MeaningEN = "The Almighty" },
            new() { Number = 9, Arabic = "ٱلْجَبَّارُ", Pronunciation = "El-Cebbar", MeaningTR = "Kahredici, İstediğini Yaptıran", MeaningEN = "The Compeller" },
            new() { Number = 10, Arabic = "ٱلْمُتَكَبِّرُ", Pronunciation = "El-Mütekebbir", MeaningTR = "Büyüklüğün Sahibi", MeaningEN = "The Supreme" },
            new() { Number = 11, Arabic = "ٱلْخَالِقُ", Pronunciation = "El-Halik", MeaningTR = "Yaratan", MeaningEN = "The Creator" },
            new() { Number = 12, Arabic = "ٱلْبَارِئُ", Pronunciation = "El-Bari", MeaningTR = "Yoktan Var Eden", MeaningEN = "The Originator" },
            new() { Number = 13, Arabic = "ٱلْمُصَوِّرُ", Pronunciation = "El-Musavvir", MeaningTR = "Şekil Veren", MeaningEN = "The Fashioner" },
            new() { Number = 14, Arabic = "ٱلْغَفَّارُ", Pronunciation = "El-Gaffar", MeaningTR = "Çok Bağışlayan", MeaningEN = "The Great Forgiver" },
            new() { Number = 15, Arabic = "ٱلْقَهَّارُ", Pronunciation = "El-Kahhar", MeaningTR = "Kahredici", MeaningEN = "The Dominant" },
            new() { Number = 16, Arabic = "ٱلْوَهَّابُ", Pronunciation = "El-Vehhab", MeaningTR = "Çok Bahşeden", MeaningEN = "The Great Bestower" },
            new() { Number = 17, Arabic = "ٱلرَّزَّاقُ", Pronunciation = "Er-Rezzak", MeaningTR = "Rızık Veren", MeaningEN = "The Provider" },
            new() { Number = 18, Arabic = "ٱلْفَتَّاحُ", Pronunciation = "El-Fettah", MeaningTR = "Açan, Fethedici", MeaningEN = "The Opener" },
            new() { Number = 19, Arabic = "ٱلْعَلِيمُ", Pronunciation = "El-Alim", MeaningTR = "Her Şeyi Bilen", MeaningEN = "The All-Knowing" },
            new() { Number = 20, Arabic = "ٱلْقَابِضُ", Pronunciation = "El-Kabız", MeaningTR = "Daraltan", MeaningEN = "The Withholder" },
            new() { Number = 21, Arabic = "ٱلْبَاسِطُ", Pronunciation = "El-Basıt", MeaningTR = "Genişleten", MeaningEN = "The Extender" },
            new() { Number = 22, Arabic = "ٱلْخَافِضُ", Pronunciation = "El-Hafız", MeaningTR = "Alçaltan", MeaningEN = "The Abaser" },
            new() { Number = 23, Arabic = "ٱلرَّافِعُ", Pronunciation = "Er-Rafi", MeaningTR = "Yükselten", MeaningEN = "The Exalter" },
            new() { Number = 24, Arabic = "ٱلْمُعِزُّ", Pronunciation = "El-Muiz", MeaningTR = "İzzet Veren", MeaningEN = "The Honorer" },
            new() { Number = 25, Arabic = "ٱلْمُذِلُّ", Pronunciation = "El-Müzil", MeaningTR = "Zillete Düşüren", MeaningEN = "The Humiliator" },
            new() { Number = 26, Arabic = "ٱلسَّمِيعُ", Pronunciation = "Es-Semi", MeaningTR = "Her Şeyi İşiten", MeaningEN = "The All-Hearing" },
            new() { Number = 27, Arabic = "ٱلْبَصِيرُ", Pronunciation = "El-Basir", MeaningTR = "Her Şeyi Gören", MeaningEN = "The All-Seeing" },
            new() { Number = 28, Arabic = "ٱلْحَكَمُ", Pronunciation = "El-Hakem", MeaningTR = "Hakim Olan", MeaningEN = "The Judge" },
            new() { Number = 29, Arabic = "ٱلْعَدْلُ", Pronunciation = "El-Adl", MeaningTR = "Adalet Sahibi", MeaningEN = "The Just" },
            new() { Number = 30, Arabic = "ٱللَّطِيفُ", Pronunciation = "El-Latif", MeaningTR = "Lütufkar, İnce", MeaningEN = "The Subtle One" },
            new() { Number = 31, Arabic = "ٱلْخَبِيرُ", Pronunciation = "El-Habir", MeaningTR = "Her Şeyden Haberdar", MeaningEN = "The All-Aware" },
            new() { Number = 32, Arabic = "ٱلْحَلِيمُ", Pronunciation = "El-Halim", MeaningTR = "Halim, Yumuşak Davranan", MeaningEN = "The Forbearing" },
            new() { Number = 33, Arabic = "ٱلْعَظِيمُ", Pronunciation = "El-Azim", MeaningTR = "Azamet Sahibi", MeaningEN = "The Magnificent" },
            new() { Number = 34, Arabic = "ٱلْغَفُورُ", Pronunciation = "El-Gafur", MeaningTR = "Bağışlayan", MeaningEN = "The Forgiving" },
            new() { Number = 35, Arabic = "ٱلشَّكُورُ", Pronunciation = "Eş-Şekur", MeaningTR = "Şükredenin Karşılığını Veren", MeaningEN = "The Grateful" },
            new() { Number = 36, Arabic = "ٱلْعَلِيُّ", Pronunciation = "El-Aliyy", MeaningTR = "Yüce", MeaningEN = "The Most High" },
            new() { Number = 37, Arabic = "ٱلْكَبِيرُ", Pronunciation = "El-Kebir", MeaningTR = "Büyük", MeaningEN = "The Great" },
            new() { Number = 38, Arabic = "ٱلْحَفِيظُ", Pronunciation = "El-Hafiz", MeaningTR = "Koruyan", MeaningEN = "The Preserver" },
            new() { Number = 39, Arabic = "ٱلْمُقِيتُ", Pronunciation = "El-Mukit", MeaningTR = "Rızık Veren, Güç Veren", MeaningEN = "The Sustainer" },
            new() { Number = 40, Arabic = "ٱلْحَسِيبُ", Pronunciation = "El-Hasib", MeaningTR = "Hesap Gören", MeaningEN = "The Reckoner" },
            new() { Number = 41, Arabic = "ٱلْجَلِيلُ", Pronunciation = "El-Celil", MeaningTR = "Celal Sahibi", MeaningEN = "The Majestic" },
            new() { Number = 42, Arabic = "ٱلْكَرِيمُ", Pronunciation = "El-Kerim", MeaningTR = "Cömert, Kerem Sahibi", MeaningEN = "The Generous" },
            new() { Number = 43, Arabic = "ٱلرَّقِيبُ", Pronunciation = "Er-Rakib", MeaningTR = "Gözetleyen", MeaningEN = "The Watchful" },
            new() { Number = 44, Arabic = "ٱلْمُجِيبُ", Pronunciation = "El-Mucib", MeaningTR = "Duaları Kabul Eden", MeaningEN = "The Responsive" },
            new() { Number = 45, Arabic = "ٱلْوَاسِعُ", Pronunciation = "El-Vasi", MeaningTR = "Geniş, Kuşatıcı", MeaningEN = "The All-Embracing" },
            new() { Number = 46, Arabic = "ٱلْحَكِيمُ", Pronunciation = "El-Hakim", MeaningTR = "Hikmet Sahibi", MeaningEN = "The Wise" },
            new() { Number = 47, Arabic = "ٱلْوَدُودُ", Pronunciation = "El-Vedud", MeaningTR = "Seven, Sevilen", MeaningEN = "The Loving" },
            new() { Number = 48, Arabic = "ٱلْمَجِيدُ", Pronunciation = "El-Mecid", MeaningTR = "Şerefli, Yüce", MeaningEN = "The Glorious" },
            new() { Number = 49, Arabic = "ٱلْبَاعِثُ", Pronunciation = "El-Bais", MeaningTR = "Dirilten, Yeniden Yaratan", MeaningEN = "The Resurrector" },
            new() { Number = 50, Arabic = "ٱلشَّهِيدُ", Pronunciation = "Eş-Şehid", MeaningTR = "Şahit Olan", MeaningEN = "The Witness" },
            new() { Number = 51, Arabic = "ٱلْحَقُّ", Pronunciation = "El-Hakk", MeaningTR = "Hak Olan, Gerçek", MeaningEN = "The Truth" },
            new() { Number = 52, Arabic = "ٱلْوَكِيلُ", Pronunciation = "El-Vekil", MeaningTR = "Vekil, İşleri Yürüten", MeaningEN = "The Trustee" },
            new() { Number = 53, Arabic = "ٱلْقَوِيُّ", Pronunciation = "El-Kaviyy", MeaningTR = "Kuvvetli", MeaningEN = "The Strong" },
            new() { Number = 54, Arabic = "ٱلْمَتِينُ", Pronunciation = "El-Metin", MeaningTR = "Sağlam, Güçlü", MeaningEN = "The Firm" },
            new() { Number = 55, Arabic = "ٱلْوَلِيُّ", Pronunciation = "El-Veliyy", MeaningTR = "Dost, Yardımcı", MeaningEN = "The Protecting Friend" },
            new() { Number = 56, Arabic = "ٱلْحَمِيدُ", Pronunciation = "El-Hamid", MeaningTR = "Övülmeye Layık", MeaningEN = "The Praiseworthy" },
            new() { Number = 57, Arabic = "ٱلْمُحْصِي", Pronunciation = "El-Muhsi", MeaningTR = "Her Şeyi Sayan", MeaningEN = "The Accounter" },
            new() { Number = 58, Arabic = "ٱلْمُبْدِئُ", Pronunciation = "El-Mübdi", MeaningTR = "Başlatan", MeaningEN = "The Originator" },
            new() { Number = 59, Arabic = "ٱلْمُعِيدُ", Pronunciation = "El-Muid", MeaningTR = "Tekrar Eden, İade Eden", MeaningEN = "The Restorer" },
            new() { Number = 60, Arabic = "ٱلْمُحْيِي", Pronunciation = "El-Muhyi", MeaningTR = "Dirilten", MeaningEN = "The Giver of Life" },
            new() { Number = 61, Arabic = "ٱلْمُمِيتُ", Pronunciation = "El-Mümit", MeaningTR = "Öldüren", MeaningEN = "The Bringer of Death" },
            new() { Number = 62, Arabic = "ٱلْحَيُّ", Pronunciation = "El-Hayy", MeaningTR = "Diri, Hayat Sahibi", MeaningEN = "The Ever-Living" },
            new() { Number = 63, Arabic = "ٱلْقَيُّومُ", Pronunciation = "El-Kayyum", MeaningTR = "Kendi Kendine Var Olan", MeaningEN = "The Self-Subsisting" },
            new() { Number = 64, Arabic = "ٱلْوَاجِدُ", Pronunciation = "El-Vacid", MeaningTR = "Bulan, Zengin", MeaningEN = "The Finder" },
            new() { Number = 65, Arabic = "ٱلْمَاجِدُ", Pronunciation = "El-Macid", MeaningTR = "Şanlı, Şerefli", MeaningEN = "The Noble" },
            new() { Number = 66, Arabic = "ٱلْوَاحِدُ", Pronunciation = "El-Vahid", MeaningTR = "Bir, Tek", MeaningEN = "The One" },
            new() { Number = 67, Arabic = "ٱلصَّمَدُ", Pronunciation = "Es-Samed", MeaningTR = "Hiçbir Şeye Muhtaç Olmayan", MeaningEN = "The Eternal" },
            new() { Number = 68, Arabic = "ٱلْقَادِرُ", Pronunciation = "El-Kadir", MeaningTR = "Gücü Yeten", MeaningEN = "The Capable" },
            new() { Number = 69, Arabic = "ٱلْمُقْتَدِرُ", Pronunciation = "El-Muktedir", MeaningTR = "Mutlak Güç Sahibi", MeaningEN = "The Powerful" },
            new() { Number = 70, Arabic = "ٱلْمُقَدِّمُ", Pronunciation = "El-Mukaddim", MeaningTR = "Öne Alan", MeaningEN = "The Expediter" },
            new() { Number = 71, Arabic = "ٱلْمُؤَخِّرُ", Pronunciation = "El-Muahhir", MeaningTR = "Geri Bırakan", MeaningEN = "The Delayer" },
            new() { Number = 72, Arabic = "ٱلْأَوَّلُ", Pronunciation = "El-Evvel", MeaningTR = "İlk, Başlangıcı Olmayan", MeaningEN = "The First" },
            new() { Number = 73, Arabic = "ٱلْآخِرُ", Pronunciation = "El-Ahir", MeaningTR = "Son, Sonu Olmayan", MeaningEN = "The Last" },
            new() { Number = 74, Arabic = "ٱلظَّاهِرُ", Pronunciation = "Ez-Zahir", MeaningTR = "Açık, Aşikar", MeaningEN = "The Manifest" },
            new() { Number = 75, Arabic = "ٱلْبَاطِنُ", Pronunciation = "El-Batın", MeaningTR = "Gizli, Bâtın", MeaningEN = "The Hidden" },
            new() { Number = 76, Arabic = "ٱلْوَالِي", Pronunciation = "El-Vali", MeaningTR = "Yöneten, Vali", MeaningEN = "The Governor" },
            new() { Number = 77, Arabic = "ٱلْمُتَعَالِي", Pronunciation = "El-Müteali", MeaningTR = "Yüceler Yücesi", MeaningEN = "The Most Exalted" },
            new() { Number = 78, Arabic = "ٱلْبَرُّ", Pronunciation = "El-Berr", MeaningTR = "İyilik Eden", MeaningEN = "The Source of Goodness" },
            new() { Number = 79, Arabic = "ٱلتَّوَّابُ", Pronunciation = "Et-Tevvab", MeaningTR = "Tevbeyi Kabul Eden", MeaningEN = "The Acceptor of Repentance" },
            new() { Number = 80, Arabic = "ٱلْمُنْتَقِمُ", Pronunciation = "El-Müntekim", MeaningTR = "İntikam Alan", MeaningEN = "The Avenger" },
            new() { Number = 81, Arabic = "ٱلْعَفُوُّ", Pronunciation = "El-Afüvv", MeaningTR = "Affeden", MeaningEN = "The Pardoner" },
            new() { Number = 82, Arabic = "ٱلرَّؤُوفُ", Pronunciation = "Er-Rauf", MeaningTR = "Şefkatli", MeaningEN = "The Compassionate" },
            new() { Number = 83, Arabic = "مَالِكُ ٱلْمُلْكِ", Pronunciation = "Malik-ül Mülk", MeaningTR = "Mülkün Sahibi", MeaningEN = "Owner of Sovereignty" },
            new() { Number = 84, Arabic = "ذُو ٱلْجَلَالِ وَٱلْإِكْرَامِ", Pronunciation = "Zü'l-Celali ve'l-İkram", MeaningTR = "Celal ve İkram Sahibi", MeaningEN = "Lord of Majesty and Generosity" },
            new() { Number = 85, Arabic = "ٱلْمُقْسِطُ", Pronunciation = "El-Muksit", MeaningTR = "Adaletli", MeaningEN = "The Equitable" },
            new() { Number = 86, Arabic = "ٱلْجَامِعُ", Pronunciation = "El-Cami", MeaningTR = "Toplayan", MeaningEN = "The Gatherer" },
            new() { Number = 87, Arabic = "ٱلْغَنِيُّ", Pronunciation = "El-Ganiyy", MeaningTR = "Zengin, Muhtaç Olmayan", MeaningEN = "The Self-Sufficient" },
            new() { Number = 88, Arabic = "ٱلْمُغْنِي", Pronunciation = "El-Muğni", MeaningTR = "Zenginleştiren", MeaningEN = "The Enricher" },
            new() { Number = 89, Arabic = "ٱلْمَانِعُ", Pronunciation = "El-Mani", MeaningTR = "Engelleyen", MeaningEN = "The Preventer" },
            new() { Number = 90, Arabic = "ٱلضَّارُّ", Pronunciation = "Ed-Darr", MeaningTR = "Zarar Veren", MeaningEN = "The Distresser" },
            new() { Number = 91, Arabic = "ٱلنَّافِعُ", Pronunciation = "En-Nafi", MeaningTR = "Fayda Veren", MeaningEN = "The Benefactor" },
            new() { Number = 92, Arabic = "ٱلنُّورُ", Pronunciation = "En-Nur", MeaningTR = "Nur, Aydınlatan", MeaningEN = "The Light" },
            new() { Number = 93, Arabic = "ٱلْهَادِي", Pronunciation = "El-Hadi", MeaningTR = "Doğru Yolu Gösteren", MeaningEN = "The Guide" },
            new() { Number = 94, Arabic = "ٱلْبَدِيعُ", Pronunciation = "El-Bedi", MeaningTR = "Eşsiz Yaratan", MeaningEN = "The Incomparable" },
            new() { Number = 95, Arabic = "ٱلْبَاقِي", Pronunciation = "El-Baki", MeaningTR = "Sonsuz, Baki Kalan", MeaningEN = "The Everlasting" },
            new() { Number = 96, Arabic = "ٱلْوَارِثُ", Pronunciation = "El-Varis", MeaningTR = "Varis, Mirasçı", MeaningEN = "The Inheritor" },
            new() { Number = 97, Arabic = "ٱلرَّشِيدُ", Pronunciation = "Er-Reşid", MeaningTR = "Doğru Yolu Gösteren", MeaningEN = "The Righteous Teacher" },
            new() { Number = 98, Arabic = "ٱلصَّبُورُ", Pronunciation = "Es-Sabur", MeaningTR = "Sabreden", MeaningEN = "The Patient" },
            new() { Number = 99, Arabic = "ٱلْمُغِيثُ", Pronunciation = "El-Muğis", MeaningTR = "İmdada Yetişen", MeaningEN = "The Helper" }
        };
    }
}
