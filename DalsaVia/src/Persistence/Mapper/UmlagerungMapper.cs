/*
 * Builds a transfer poco from an entity.
 */
using VelviTix.Data;
using DalsaVia.Persistence.Mapper;
using System.Collections.Generic;
using System.Linq;

namespace DalsaVia.Persistence.Mapper
{
    public static class UmlagerungMapper
    {
        public static UmlagerungPocoV1 ToPoco(this UmlagerungEntity e)
        {
            List<AIT2ArtikelLightUmlagerungInfoPocoV1> positionen = new List<AIT2ArtikelLightUmlagerungInfoPocoV1>();
            // Uses ArtikelTypNr.Value, so every position must have an Artikel with ArtikelTypNr
            // set or the mapping throws.
            positionen.AddRange(e.Positionen
                .Select(p => new AIT2ArtikelLightUmlagerungInfoPocoV1()
                {
                    ArtikelNr = p.Artikel.ArtikelTypNr.Value,
                    Amount = p.Menge
                }));

            // The storage location is copied field by field, renaming IsVorratsLager to IsVorrat,
            // so e.Lagerort must not be null.
            return new UmlagerungPocoV1()
            {
                Lagerort = new LagerorteLightPocoV3()
                {
                    ID = e.Lagerort.ID,
                    Kuerzel = e.Lagerort.Kuerzel,
                    Name = e.Lagerort.Name,
                    IsVorrat = e.Lagerort.IsVorratsLager
                },
                UmlagerungInformation = positionen
            };
        }
    }
}
