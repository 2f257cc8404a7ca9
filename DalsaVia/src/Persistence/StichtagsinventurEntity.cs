/*
 * Persists one stocktaking session for a reporting date, with its string key, start time,
 * completion flag and counted positions.
 */
using System;
using System.Collections.Generic;

using Realms;

namespace DalsaVia.Persistence
{
    [Realms.Preserve(AllMembers = true)]
    public class StichtagsinventurEntity : RealmObject
    {
        [PrimaryKey]
        [Realms.Preserve]
        public virtual string Guid { get; set; }
        
        [Realms.Preserve]
        public virtual bool IsCompleted { get; set; }
        
        [Realms.Preserve]
        public virtual DateTimeOffset Started { get; set; }
        
        /// <summary>
        /// The list is getter-only because Realm provides it, so positions are added or removed
        /// inside a write transaction rather than by assigning a new list.
        /// </summary>
        [Realms.Preserve]
        public virtual IList<StichtagsinventurPositionEntity> Positionen { get; }

        [Realms.Preserve]
        public StichtagsinventurEntity()
        {
        }
    }
}
