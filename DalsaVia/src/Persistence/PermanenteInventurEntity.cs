/*
 * Realm-stored rolling stock-taking list, one object per Guid, linking its locations and its
 * counted positions as to-many relations.
 */
using System;
using System.Collections.Generic;

using Realms;

namespace DalsaVia.Persistence
{
    /// <summary>
    /// The rolling stock-taking list taken from the server, keyed by Guid.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class PermanenteInventurEntity : RealmObject
    {
        /// <summary>
        /// Realm keeps one object per Guid; the separate Id is not a key.
        /// </summary>
        [PrimaryKey]
        [Realms.Preserve]
        public virtual string Guid { get; set; }

        [Realms.Preserve]
        public virtual string Id { get; set; }

        [Realms.Preserve]
        public virtual DateTimeOffset End { get; set; }

        [Realms.Preserve]
        public virtual bool IsCompleted { get; set; }

        /// <summary>
        /// Getter-only because Realm owns these lists: items are added or removed, the list itself
        /// is never replaced.
        /// </summary>
        [Realms.Preserve]
        public virtual IList<LagerortEntity> Lagerorte { get; }

        [Realms.Preserve]
        public virtual IList<PermanenteInventurPositionEntity> Erfassungsliste { get; }

        [Realms.Preserve]
        public PermanenteInventurEntity()
        {
        }
    }
}
