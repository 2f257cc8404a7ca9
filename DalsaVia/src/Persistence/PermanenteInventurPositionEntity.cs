using System.Collections.Generic;

using Realms;

namespace DalsaVia.Persistence
{
    /// <summary>
    /// One article at one location of a rolling stock-taking list, addressed by ID.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class PermanenteInventurPositionEntity : RealmObject
    {
        [PrimaryKey]
        [Realms.Preserve]
        public virtual string ID { get; set; }

        [Realms.Preserve]
        public virtual int SortierIndex { get; set; }

        [Realms.Preserve]
        public virtual ArtikelEntity Artikel { get; set; }

        [Realms.Preserve]
        public virtual LagerortEntity Lagerort { get; set; }

        [Realms.Preserve]
        public virtual int Menge { get; set; }

        /// <summary>
        /// True once the position was counted on the device.
        /// </summary>
        [Realms.Preserve]
        public virtual bool IsZaehlung { get; set; }

        [Realms.Preserve]
        public virtual IList<ArtikelScanEntity> Scans { get; }

        [Realms.Preserve]
        public PermanenteInventurPositionEntity()
        {
        }
    }
}
