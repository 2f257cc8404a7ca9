/*
 * Turns a stock-count position entity into its transfer poco. A missing article or code stays
 * null, and each scan is mapped in turn, so Scans must not be null.
 */
using VelviTix.Data;
using DalsaVia.Persistence.Mapper;
using System.Linq;

namespace DalsaVia.Persistence.Mapper
{
    public static class StichtagsinventurPositionMapper
    {
        public static InventurPositionLightPocoV1 ToPoco(this StichtagsinventurPositionEntity p)
        {
            return new InventurPositionLightPocoV1
            {
                ArtikelTypNr = p.Artikel?.ArtikelTypNr,
                Strichcode = p.Strichcode?.ToPoco(),
                Menge = p.Menge,
                Scans = p.Scans.Select(s => s.ToPoco()).ToList()
            };
        }
    }
}
