using System;
using System.Collections.Generic;

using Realms;

namespace DalsaVia.Persistence
{
    /// <summary>
    /// One counted line of a visual check, addressed by ID.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class SichtkontrollePositionEntity : RealmObject
    {
        [Realms.Preserve]
        public SichtkontrollePositionEntity()
        {
        }

        /// <summary>
        /// Primary key; adding a second object with the same ID fails unless an update is
        /// requested.
        /// </summary>
        [PrimaryKey]
        [Realms.Preserve]
        public virtual string ID { get; set; }

        [Realms.Preserve]
        public virtual DateTimeOffset Timestamp { get; set; }

        [Realms.Preserve]
        public virtual ArtikelEntity Artikel { get; set; }

        /* wenn die Position über einen Strichcode erfasst wurde, dann wird er mit hier abgelegt. Ist er einem Handkorrektur- nach einem Scan-Vorgang zuzuschreiben, dann wird er hier ergänzt
         * und in der Scanliste markiert */
        [Realms.Preserve]
        public virtual StrichcodeEntity Strichcode { get; set; }
        
        /// <summary>
        /// Quantity as plain int; the class itself sets no lower or upper bound.
        /// </summary>
        [Realms.Preserve]
        public virtual int Menge { get; set;  }

        /// <summary>
        /// Getter only, as Realm manages the list; add and remove items inside a write transaction.
        /// </summary>
        [Realms.Preserve]
        public virtual IList<ArtikelScanEntity> Scans { get; }
    }
}
