// Stand-in for the core plug-in (GUID com.dorvovik.core) that the mod depends on: it keeps the
// settings other plug-ins register for its settings window, and says whether a window of its is open.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace Dorvovik_Core
{
    public class CorePlugin
    {
        public class Ayar
        {
            public string Grup, Ad, Aciklama;
            public ConfigEntryBase Giris;
            public float? Min, Max;
        }

        /// <summary>Every registered setting, one per group and name.</summary>
        public static readonly List<Ayar> Ayarlar = new List<Ayar>();
        /// <summary>Whether one of the core plug-in's windows (settings and the like) is open.</summary>
        public static bool PencereAcik;

        public static void AyarEkle<T>(string grup, string ad, string aciklama, ConfigEntry<T> giris) => Ekle(grup, ad, aciklama, giris, null, null);

        public static void AyarEkle(string grup, string ad, string aciklama, ConfigEntry<float> giris, float min, float max) => Ekle(grup, ad, aciklama, giris, min, max);

        private static void Ekle(string grup, string ad, string aciklama, ConfigEntryBase giris, float? min, float? max)
        {
            Ayarlar.RemoveAll(a => a.Grup == grup && a.Ad == ad);
            Ayarlar.Add(new Ayar { Grup = grup, Ad = ad, Aciklama = aciklama, Giris = giris, Min = min, Max = max });
        }

        public static bool HerhangiPencereAcikMi() => PencereAcik;
    }
}
