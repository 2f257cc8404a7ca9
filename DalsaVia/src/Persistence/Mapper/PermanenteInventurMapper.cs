/*
 * Converts a permanent inventory between PermInventurLightPocoV2 and PermanenteInventurEntity. On
 * the way in, the storage locations are converted first. The positions are then linked to those
 * new location entities and to article entities the caller has already loaded, so positions share
 * instances instead of holding copies. On the way out, an optional filtered position list can
 * replace the stored one.
 */
using AIT2.Poco.Permanente_Inventur;
using VelviTix.Data;
using DalsaVia.Persistence.Entities;
using DalsaVia.Helper;
using DalsaVia.Persistence.Entities.Sichtkontrolle;
using DalsaVia.Services.Mappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalsaVia.Persistence.Mapper
{
    public static class PermanenteInventurMapper
    {
        public static PermanenteInventurEntity ToEntity(this PermInventurLightPocoV2 p,
            List<ArtikelEntity> artikel, List<LagerorteLightPocoV2> lagerorte)
        {
            // The Guid is stored as text, and ToPoco parses it back.
            var entity = new PermanenteInventurEntity()
            {
                Guid = p.Guid.ToString(),
                Id = p.Id,
                End = p.End.ToDateTimeOffset()
            };

            // This must run before the positions are mapped, because they search entity.Lagerorte
            // by ID.
            if (lagerorte != null)
            {
                foreach (var lagerort in lagerorte)
                {
                    entity.Lagerorte.Add(lagerort.ToEntity());
                }
            }

            if (p.Erfassungsliste != null)
            {
                foreach (var pos in p.Erfassungsliste)
                {
                    // Each position must match exactly one article by its ArtikelTypNr and exactly
                    // one location by its Lagerort ID, or the position mapper throws.
                    var position = pos.ToEntity(artikel, entity.Lagerorte);
                    entity.Erfassungsliste.Add(position);
                }
            }

            return entity;
        }

        public static PermInventurLightPocoV2 ToPoco(this PermanenteInventurEntity e,
            IEnumerable<PermanenteInventurPositionEntity> filteredErfassungsliste = null)
        {
            // A non-null filter replaces the stored list completely, so an empty filter gives an
            // empty Erfassungsliste, not all positions. Guid.Parse throws FormatException if the
            // stored text is not a GUID.
            var poco = new PermInventurLightPocoV2()
            {
                Guid = System.Guid.Parse(e.Guid),
                Id = e.Id,
                End = e.End.DateTime,
                Erfassungsliste = (filteredErfassungsliste ?? e.Erfassungsliste).
                Select(pos => (pos.ToPoco())).ToList()
            };

            return poco;
        }
    }
}
