/*
 * Builds the V1 inventory poco from a stored stock-take by parsing the text Guid, converting each
 * position and using the DateTime part of Started as Start.
 */
using VelviTix.Data;
using DalsaVia.Persistence.Entities;
using System;
using System.Linq;

namespace DalsaVia.Persistence.Mapper
{
    public static class StichtagsinventurMapper
    {
        public static InventurLightPocoV1 ToPoco(this StichtagsinventurEntity w)
        {
            return new InventurLightPocoV1()
            {
                Guid = System.Guid.Parse(w.Guid),

                Inventurliste = w.Positionen.Select(p => p.ToPoco()).ToList(),
                Start = w.Started.DateTime,
            };
        }
    }
}
