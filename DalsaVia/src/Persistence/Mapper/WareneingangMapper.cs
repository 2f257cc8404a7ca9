/*
 * Builds a goods-receipt poco from its entity.
 */
using AIT2;
using AIT2.Poco.Light;
using DalsaVia.Persistence.Mapper;
using System;
using System.Linq;

namespace DalsaVia.Persistence.Mapper
{
    public static class WareneingangMapper
    {
        public static AIT2WareneingangLightPoco ToPoco(this WareneingangEntity w)
        {
            return new AIT2WareneingangLightPoco()
            {
                Guid = Guid.Parse(w.Guid),
                Bestellungen = w.Bestellungen.Select(b => b.ToPoco()).Select(AIT2BestellungLightPocoV2.ToV1).ToList(),
                Positionen = w.Positionen.Select(p => p.ToPoco()).ToList()
            };
        }
    }
}
