using System;
using System.Collections.Generic;

using Realms;

namespace DalsaVia.Persistence
{
    /// <summary>
    /// One article to move from its source location to the sales location, addressed by ID.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class NachraeumListePositionEntity : RealmObject
    {
        [PrimaryKey]
        [Realms.Preserve]
        public virtual string ID { get; set; }

        [Realms.Preserve]
        public virtual ArtikelEntity Artikel { get; set; }

        [Realms.Preserve]
        public virtual LagerortEntity SourceLagerort { get; set; }

        [Realms.Preserve]
        public virtual LagerortEntity DestinationLagerort { get; set; }

        [Realms.Preserve]
        public virtual int MengeErfasst { get; set; }

        [Realms.Preserve]
        public virtual int MengeNachraeumen { get; set; }

        [Realms.Preserve]
        public virtual int CurrentVerkaufsLagerstand { get; set; }

        /// <summary>
        /// True once the position was confirmed on the restock list.
        /// </summary>
        [Realms.Preserve]
        public virtual bool IsUebernommen { get; set; }

        [Realms.Preserve]
        public virtual StrichcodeEntity Strichcode { get; set; }

        [Realms.Preserve]
        public virtual IList<ArtikelScanEntity> Scans { get; }

        [Realms.Preserve]
        public virtual DateTimeOffset Timestamp { get; set; }

        [Realms.Preserve]
        public NachraeumListePositionEntity()
        {
        }
    }
}
