/*
 * Realm-persisted line that a BestellungEntity holds in its Positionen list. ArtikelTypNr and
 * Menge may be null, while VorgangsPositionNummer always has a value.
 */
using AIT2;
using AIT2.Poco;
using DalsaVia.Interface.Services;
using Realms;

namespace DalsaVia.Persistence
{
    public class BestellPositionEntity : RealmObject
    {
        [Preserve]
        public virtual int VorgangsPositionNummer { get; set; }
        [Preserve]
        public virtual int? ArtikelTypNr { get; set; }
        [Preserve]
        public virtual int? Menge { get; set; }
        [Preserve]
        public string Notiz { get; set; }
    }

}
