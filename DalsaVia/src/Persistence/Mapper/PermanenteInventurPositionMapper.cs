/*
 * Maps single permanent-inventory positions. On the way in, the article number and location are
 * resolved to full entities. On the way out, the entity is flattened so the poco holds only the
 * article number and a V2 location.
 */
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Persistence.Entities;
using DalsaVia.Services.Mappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalsaVia.Persistence.Mapper
{
    public static class PermanenteInventurPositionMapper
    {
        /// <summary>
        /// Both checks run before any lookup, so a missing article number or location fails with
        /// ArgumentException and not inside the lookups.
        /// </summary>
        public static PermanenteInventurPositionEntity ToEntity(this PermInventurErfassungslisteLightPocoV2 p, List<ArtikelEntity> artikel, IList<LagerortEntity> lagerorte)
        {
            if (!p.ArtikelTypNr.HasValue)
                throw new ArgumentException("Artikel muss in Position gesetzt sein");

            if (p.Lagerort == null)
                throw new ArgumentException("Lagerort muss in Position gesetzt sein");

            // Single throws InvalidOperationException when no entry matches or more than one does,
            // for example when the article list holds the same ArtikelTypNr twice. The matched
            // instances are referenced, not copied.
            var artikelEntity = artikel.Where(a => a.ArtikelTypNr == p.ArtikelTypNr).Single();
            var lagerort = lagerorte.Where(l => l.ID == p.Lagerort.ID).Single();

            // Erfasst on the poco corresponds to IsZaehlung on the entity.
            var posEntity = new PermanenteInventurPositionEntity
            {
                SortierIndex = p.SortierIndex,
                Artikel = artikelEntity,
                Lagerort = lagerort,
                Menge = p.Menge,
                IsZaehlung = p.Erfasst
            };

            return posEntity;
        }

        public static PermInventurErfassungslisteLightPocoV2 ToPoco(this PermanenteInventurPositionEntity e)
        {
            if (e.Artikel == null)
                throw new ArgumentException("Artikel muss in Position gesetzt sein");

            if (e.Lagerort == null)
                throw new ArgumentException("Lagerort muss in Position gesetzt sein");

            // The location goes out as V3 through LagerortMapper and is then converted to the V2
            // type the poco expects.
            var posPoco = new PermInventurErfassungslisteLightPocoV2()
            {
                SortierIndex = e.SortierIndex,
                ArtikelTypNr = e.Artikel?.ArtikelTypNr,
                Lagerort = e.Lagerort.ToPoco().ConvertToV2(),
                Menge = e.Menge,
                Erfasst = e.IsZaehlung
            };

            return posPoco;
        }
    }
}
