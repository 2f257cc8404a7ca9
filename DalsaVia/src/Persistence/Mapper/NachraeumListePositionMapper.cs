/*
 * Converts restocking-list positions between NachraeumListePositionEntity and NachraeumListePoco.
 * The article, both storage locations, the barcode and the scans each go through their own
 * mappers.
 */
using AIT2.Poco.Light;
using DalsaVia.Persistence.Entities.Sichtkontrolle;
using DalsaVia.Services.Mappers;
using DalsaVia.ViewModels.Sichtkontrolle.Data;
using System.Collections.Generic;

namespace DalsaVia.Persistence.Mapper
{
    public static class NachraeumListePositionMapper
    {
        public static NachraeumListePoco ToPoco(this NachraeumListePositionEntity e)
        {
            // Artikel and both Lagerorte are mapped without null checks, so each must be set. Only
            // Strichcode may be null.
            var poco = new NachraeumListePoco()
            {
                Artikel = e.Artikel.ToPoco(),
                ID = e.ID,
                IsUebernommen = e.IsUebernommen,
                SourceLagerort = e.SourceLagerort.ToPoco(),
                DestinationLagerort = e.DestinationLagerort.ToPoco(),
                MengeErfasst = e.MengeErfasst,
                MengeNachraeumen = e.MengeNachraeumen,
                CurrentVerkaufsLagerstand = e.CurrentVerkaufsLagerstand,
                Strichcode = e.Strichcode?.ToPoco()
            };

            // Scans is assigned only when the entity has a list. Otherwise the poco keeps whatever
            // value its initializer leaves.
            if (e.Scans != null)
            {
                poco.Scans = new List<AIT2ArtikelScanPoco>();
                foreach (var scan in e.Scans)
                {
                    poco.Scans.Add(scan.ToPoco());
                }
            }

            return poco;
        }

        public static NachraeumListePositionEntity ToEntity(this NachraeumListePoco p)
        {
            // Scans is not mapped in this direction, so scans do not survive a round trip. Artikel
            // and both Lagerorte must again be non-null.
            var poco = new NachraeumListePositionEntity()
            {
                Artikel = p.Artikel.ToEntity(),
                ID = p.ID,
                IsUebernommen = p.IsUebernommen,
                SourceLagerort = p.SourceLagerort.ToEntity(),
                DestinationLagerort = p.DestinationLagerort.ToEntity(),
                MengeErfasst = p.MengeErfasst,
                MengeNachraeumen = p.MengeNachraeumen,
                CurrentVerkaufsLagerstand = p.CurrentVerkaufsLagerstand,
                Strichcode = p.Strichcode?.ToEntity()
            };

            return poco;
        }
    }
}
