/*
 * Models a goods receipt keyed by a string Guid, holding a completion flag, lists of orders,
 * articles and receipt positions, and a single WareneingangPositionEntity reference named
 * ActivePosition. Values sit in private fields until the object is managed, then go through the
 * Realm accessors. CopyToRealm copies the fields into the Realm in declaration order, adding every
 * list element and the ActivePosition to the same Realm before linking them. TryGetPrimaryKeyValue
 * reports the Guid as the key.
 */
using Realms;
using Realms.Weaving;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalsaVia.Persistence
{
    [Woven(typeof(WareneingangEntity.RealmHelper))] [Preserve(AllMembers = true, Conditional = false)]
    public class WareneingangEntity : RealmObject, IReflectableType
    {
        [Preserve]
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<WareneingangEntity>();
        }

        /// <summary>
        /// Guid is the primary key, so managed writes go through SetStringValueUnique rather than
        /// SetStringValue.
        /// </summary>
        [PrimaryKey] [Preserve] [Realms.WovenProperty]
        public virtual string Guid { get { return IsManaged ? this.GetStringValue("Guid") : this._guid; } set { if (!IsManaged) { this._guid = value; RaisePropertyChanged("Guid"); } else { this.SetStringValueUnique("Guid", value); } } }
        private string _guid;
        [Preserve] [Realms.WovenProperty]
        public virtual bool IsCompleted { get { return IsManaged ? this.GetBooleanValue("IsCompleted") : this._isCompleted; } set { if (!IsManaged) { this._isCompleted = value; RaisePropertyChanged("IsCompleted"); } else { this.SetBooleanValue("IsCompleted", value); } } }
        private bool _isCompleted;
        /// <summary>
        /// Each list property is read-only. The first read either creates a List or fetches the
        /// managed list, and caches the result in the field.
        /// </summary>
        [Preserve] [Realms.WovenProperty]
        public virtual IList<BestellungEntity> Bestellungen { get { if (_bestellungen == null) { if (IsManaged) { this._bestellungen = this.GetListValue<BestellungEntity>("Bestellungen"); } else { this._bestellungen = new List<BestellungEntity>(); } } return this._bestellungen; } }
        private IList<BestellungEntity> _bestellungen;
        [Preserve] [Realms.WovenProperty]
        public virtual IList<ArtikelEntity> Artikel { get { if (_artikel == null) { if (IsManaged) { this._artikel = this.GetListValue<ArtikelEntity>("Artikel"); } else { this._artikel = new List<ArtikelEntity>(); } } return this._artikel; } }
        private IList<ArtikelEntity> _artikel;
        [Preserve] [Realms.WovenProperty]
        public virtual IList<WareneingangPositionEntity> Positionen { get { if (_positionen == null) { if (IsManaged) { this._positionen = this.GetListValue<WareneingangPositionEntity>("Positionen"); } else { this._positionen = new List<WareneingangPositionEntity>(); } } return this._positionen; } }
        private IList<WareneingangPositionEntity> _positionen;
        /// <summary>
        /// Nothing in this code requires ActivePosition to be an element of Positionen; it is
        /// stored as an independent reference.
        /// </summary>
        [Preserve] [Realms.WovenProperty]
        public virtual WareneingangPositionEntity ActivePosition { get { return IsManaged ? this.GetObjectValue<WareneingangPositionEntity>("ActivePosition") : this._activePosition; } set { if (!IsManaged) { this._activePosition = value; RaisePropertyChanged("ActivePosition"); } else { this.SetObjectValue<WareneingangPositionEntity>("ActivePosition", value); } } }
        private WareneingangPositionEntity _activePosition;

        [Preserve]
        class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new WareneingangEntity();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var target = (WareneingangEntity)instance;

                // Under skipDefaults a false flag is not written, while true always is.
                if (!skipDefaults || target._isCompleted) target.IsCompleted = target._isCompleted;
                if (!skipDefaults || target._bestellungen != null)
                {
                    // Each list goes through the same steps. The code keeps the unmanaged list,
                    // clears the field so the getter returns the managed list, clears that list
                    // unless skipDefaults is set, and then adds and appends each element.
                    var bestellungen = target._bestellungen; target._bestellungen = null;
                    if (!skipDefaults) target.Bestellungen.Clear();
                    // For example, two orders in _bestellungen lead to two Realm.Add calls and a
                    // managed list holding the same two entries in the same order.
                    if (bestellungen != null) for (int i = 0; i < bestellungen.Count; i++) { target.Realm.Add((BestellungEntity)bestellungen[i], update: update); target.Bestellungen.Add((BestellungEntity)bestellungen[i]); }
                }
                if (!skipDefaults || target._artikel != null)
                {
                    // Articles are handled exactly like the orders, with the same swap of the
                    // detached list.
                    var artikel = target._artikel; target._artikel = null;
                    if (!skipDefaults) target.Artikel.Clear();
                    // An empty detached list still clears the managed list when skipDefaults is
                    // off, but it adds nothing.
                    if (artikel != null) for (int i = 0; i < artikel.Count; i++) { target.Realm.Add((ArtikelEntity)artikel[i], update: update); target.Artikel.Add((ArtikelEntity)artikel[i]); }
                }
                if (!skipDefaults || target._positionen != null)
                {
                    var positionen = target._positionen; target._positionen = null;
                    if (!skipDefaults) target.Positionen.Clear();
                    // Positions are added to the Realm here, before ActivePosition is assigned
                    // below.
                    if (positionen != null) for (int i = 0; i < positionen.Count; i++) { target.Realm.Add((WareneingangPositionEntity)positionen[i], update: update); target.Positionen.Add((WareneingangPositionEntity)positionen[i]); }
                }
                // The null test guards only Realm.Add. ActivePosition is assigned in every case,
                // so a null field leaves the reference empty.
                if (target._activePosition != null) target.Realm.Add(target._activePosition, update: update); target.ActivePosition = target._activePosition;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var target = (WareneingangEntity)instance;

                // Returns true with the Guid, read through the getter.
                value = target.Guid;
                return true;
            }
        }
    }
}
