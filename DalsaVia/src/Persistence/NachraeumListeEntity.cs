using System.Collections.Generic;

using Realms;

namespace DalsaVia.Persistence
{
    /// <summary>
    /// The restock list made from a visual check, keyed by Guid.
    /// </summary>
    [Realms.Preserve(AllMembers = true)]
    public class NachraeumListeEntity : RealmObject
    {
        [PrimaryKey]
        [Realms.Preserve]
        public virtual string Guid { get; set; }

        [Realms.Preserve]
        public virtual bool IsCompleted { get; set; }

        [Realms.Preserve]
        public virtual IList<NachraeumListePositionEntity> NachraeumPositionen { get; }

        [Realms.Preserve]
        public NachraeumListeEntity()
        {
        }
    }
}
