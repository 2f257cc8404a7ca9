/*
 * Describes a stored stock transfer made of an ordered list of UmlagerungPositionEntity items, a
 * completion flag and a reference to a LagerortEntity, with no primary key of its own. Before the
 * object is managed, values live in private fields and the list is a plain List created on first
 * read. Afterwards, every read and write goes through the Realm accessors. When the object is
 * added, CopyToRealm moves the field values into the Realm, adding each position and the
 * LagerortEntity to the same Realm before linking them.
 */
using Realms;
using Realms.Weaving;
using System.Collections.Generic;
using System.Reflection;

namespace DalsaVia.Persistence
{
    [Woven(typeof(UmlagerungEntity.RealmHelper))] [Preserve(AllMembers = true, Conditional = false)]
    public class UmlagerungEntity : RealmObject, IReflectableType
    {
        [Preserve]
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<UmlagerungEntity>();
        }

        /// <summary>
        /// The property is read-only. The list is created on first read and cached in _positionen,
        /// so callers fill it through Add rather than replacing it.
        /// </summary>
        [Preserve] [Realms.WovenProperty]
        public virtual IList<UmlagerungPositionEntity> Positionen { get { if (_positionen == null) { if (IsManaged) { this._positionen = this.GetListValue<UmlagerungPositionEntity>("Positionen"); } else { this._positionen = new List<UmlagerungPositionEntity>(); } } return this._positionen; } }
        private IList<UmlagerungPositionEntity> _positionen;
        [Preserve] [Realms.WovenProperty]
        public virtual bool IsCompleted { get { return IsManaged ? this.GetBooleanValue("IsCompleted") : this._isCompleted; } set { if (!IsManaged) { this._isCompleted = value; RaisePropertyChanged("IsCompleted"); } else { this.SetBooleanValue("IsCompleted", value); } } }
        private bool _isCompleted;
        [Preserve] [Realms.WovenProperty]
        public LagerortEntity Lagerort { get { return IsManaged ? this.GetObjectValue<LagerortEntity>("Lagerort") : this._lagerort; } set { if (!IsManaged) { this._lagerort = value; RaisePropertyChanged("Lagerort"); } else { this.SetObjectValue<LagerortEntity>("Lagerort", value); } } }
        private LagerortEntity _lagerort;

        [Preserve]
        class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new UmlagerungEntity();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // The instance must be an UmlagerungEntity; any other RealmObject makes this cast
                // throw.
                var target = (UmlagerungEntity)instance;

                if (!skipDefaults || target._positionen != null)
                {
                    // The unmanaged list is set aside and the field cleared, so the next
                    // Positionen read fetches the managed list instead of returning the old one.
                    var positionen = target._positionen; target._positionen = null;
                    // Without skipDefaults, any existing managed entries are dropped before the
                    // list is refilled.
                    if (!skipDefaults) target.Positionen.Clear();
                    // Each item is added to the Realm, with update passed through, before being
                    // appended. For example, two positions give two Add calls and a managed list
                    // of length 2 in the same order.
                    if (positionen != null) for (int i = 0; i < positionen.Count; i++) { target.Realm.Add((UmlagerungPositionEntity)positionen[i], update: update); target.Positionen.Add((UmlagerungPositionEntity)positionen[i]); }
                }
                // Under skipDefaults a false flag is left unwritten, while true is always written.
                if (!skipDefaults || target._isCompleted) target.IsCompleted = target._isCompleted;
                // The null test guards only Realm.Add. The assignment runs either way, so a null
                // Lagerort is written as null.
                if (target._lagerort != null) target.Realm.Add(target._lagerort, update: update); target.Lagerort = target._lagerort;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                value = null;
                return false;
            }
        }
    }
}
