/*
 * Maps a stored article scan to its poco by copying the count and converting the data-matrix code
 * and the barcode. Either of those left null in the entity stays null.
 */
using AIT2.Poco.Light;
using DalsaVia.Persistence.Entities;

namespace DalsaVia.Persistence.Mapper
{
    public static class ArtikelScanMapper
    {
        public static AIT2ArtikelScanPoco ToPoco(this ArtikelScanEntity e)
        {
            var poco = new AIT2ArtikelScanPoco()
            {
                Anzahl = e.Anzahl,
                DataMatrixCode = e.DataMatrixCode?.ToPoco(),
                Strichcode = e.Strichcode?.ToPoco()
            };

            return poco;
        }
    }
}
