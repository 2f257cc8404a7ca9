/*
 * Realm-persisted location record identified by its string ID, with a Kuerzel, a Name, an integer
 * SortIndex and an IsVorratsLager flag.
 */
using AIT2;
using AIT2.Poco;
using Realms;

namespace DalsaVia.Persistence
{
    public class LagerortEntity : RealmObject
    {
        /// <summary>
        /// Realm primary key, so each stored location needs a distinct ID.
        /// </summary>
        [Preserve]
        [PrimaryKey]
        public virtual string ID { get; set; }
        [Preserve]
        public string Kuerzel { get; set; }
        [Preserve]
        public virtual string Name { get; set; }
        [Preserve]
        public virtual int SortIndex { get; set; }
        [Preserve]
        public virtual bool IsVorratsLager { get; set; }
    }
}
