/*
 * Persists a visual-check record as a Realm object whose only content is its list of position
 * entities.
 */
using System.Collections.Generic;

using Realms;

namespace DalsaVia.Persistence
{
    [Realms.Preserve(AllMembers = true)]
    public class SichtkontrolleEntity : RealmObject
    {
        [Realms.Preserve]
        public SichtkontrolleEntity()
        {
        }

        [Realms.Preserve]
        public virtual IList<SichtkontrollePositionEntity> Positionen { get; }
    }
}
