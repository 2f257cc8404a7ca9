/*
 * Converts orders between BestellungEntity and AIT2BestellungLightPocoV2. Each order position
 * passes through BestellPositionMapper in its original order. Dates go from DateTimeOffset to
 * DateTime through .DateTime and back through the ToDateTimeOffset helper.
 */
using AIT2.Poco.Light;
using DalsaVia.Helper;
using DalsaVia.Models.ServiceModels;
using DalsaVia.Persistence.Entities;
using System;
using System.Linq;

namespace DalsaVia.Persistence.Mapper
{
    public static class BestellungMapper
    {
        /// <summary>
        /// Positionen must not be null, because Select on a null sequence throws
        /// ArgumentNullException.
        /// </summary>
        public static AIT2BestellungLightPocoV2 ToPoco(this BestellungEntity e) => new AIT2BestellungLightPocoV2()
        {
            Datum = e.Datum?.DateTime,
            WareneingangSubmitted = e.WareneingangSubmitted,
            Lieferant = e.Lieferant,
            LieferantGpNr = e.LieferantGpNr,
            LieferantTyp = e.LieferantTyp,
            VorgangsNummer = e.VorgangsNummer,
            Notiz = e.Notiz,
            Positionen = e.Positionen.Select(x => x.ToPoco()).ToList()
        };

        public static BestellungEntity ToEntity(this AIT2BestellungLightPocoV2 p)
        {
            var bestellung = new BestellungEntity
            {
                Datum = p.Datum?.ToDateTimeOffset(),
                Lieferant = p.Lieferant,
                LieferantGpNr = p.LieferantGpNr,
                LieferantTyp = p.LieferantTyp,
                VorgangsNummer = p.VorgangsNummer,
                Notiz = p.Notiz,
                WareneingangSubmitted = p.WareneingangSubmitted
            };

            // Positions are added to the collection the new entity already holds. A null
            // Positionen in the poco throws NullReferenceException here.
            foreach (var position in p.Positionen)
            {
                bestellung.Positionen.Add(position.ToEntity());
            }

            return bestellung;
        }
    }
}
