/*
 * Holds one read-only record of an article, a quantity, and its sales and stock storage locations,
 * all set once by the constructor.
 */
using VelviTix.Data;
using DalsaVia.ViewModels.Common;

namespace DalsaVia.ViewModels.Sichtkontrolle.Data
{
    public class NachraeumListeInformation
    {
        public NachraeumListeInformation(LagerortViewModel vkLager, LagerortViewModel voLager, AIT2ArtikelLightPocoV3 artikel, int menge)
        {
            VerkaufsLager = vkLager;
            VorratsLager = voLager;
            Artikel = artikel;
            Menge = menge;
        }

        /// <summary>
        /// Uses the stock location when there is one and falls back to the sales location only when
        /// VorratsLager is null, so if both are null this returns null.
        /// </summary>
        public LagerortViewModel SourceLagerort => VorratsLager ?? VerkaufsLager;
        public LagerortViewModel VerkaufsLager { get; }
        public LagerortViewModel VorratsLager { get; }
        public AIT2ArtikelLightPocoV3 Artikel { get; }
        public int Menge { get; }
    }
}
