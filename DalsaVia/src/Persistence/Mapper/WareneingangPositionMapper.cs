/*
 * Maps a goods-receipt position entity to its poco. A missing article, code or expiry date stays
 * null. Otherwise the expiry's DateTime property is sent, and every scan is mapped, so Scans must
 * not be null.
 */
using AIT2;
using AIT2.Poco.Light;
using DalsaVia.Persistence.Mapper;
using System;
using System.Linq;

namespace DalsaVia.Persistence.Mapper
{
    public static class WareneingangPositionMapper
    {
        public static AIT2WareneingangPositionLightPoco ToPoco(this WareneingangPositionEntity p)
        {
            return new AIT2WareneingangPositionLightPoco
            {
                ArtikelTypNr = p.Artikel?.ArtikelTypNr,
                Strichcode = p.Strichcode?.ToPoco(),
                Menge = p.Menge,
                Verfalldatum = p.Verfalldatum?.DateTime,
                Scans = p.Scans.Select(s => s.ToPoco()).ToList()
            };
        }
    }
}
