/*
 * Models one line of a stock transfer: a string primary key ID, a timestamp, references to an
 * article and a barcode, a quantity and a list of article scans. As in the other entities,
 * properties use private fields while unmanaged and the Realm accessors once managed. CopyToRealm
 * in the nested helper moves the field values into the Realm, first adding the referenced article,
 * barcode and scans to the same Realm. TryGetPrimaryKeyValue reports the ID as the object's key.
 */
using Realms;
using Realms.Weaving;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalsaVia.Persistence
{
    [Woven(typeof(UmlagerungPositionEntity.RealmHelper))] [Preserve(AllMembers = true, Conditional = false)]
    public class UmlagerungPositionEntity : RealmObject, IReflectableType
    {
        [Preserve]
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<UmlagerungPositionEntity>();
        }

        /// <summary>
        /// ID is the [PrimaryKey] property, and it is the only property here whose managed write
        /// goes through SetStringValueUnique.
        /// </summary>
        [PrimaryKey] [Preserve] [Realms.WovenProperty]
        public virtual string ID { get { return IsManaged ? this.GetStringValue("ID") : this._id; } set { if (!IsManaged) { this._id = value; RaisePropertyChanged("ID"); } else { this.SetStringValueUnique("ID", value); } } }
        private string _id;
        [Preserve] [Realms.WovenProperty]
        public virtual DateTimeOffset Timestamp { get { return IsManaged ? this.GetDateTimeOffsetValue("Timestamp") : this._timestamp; } set { if (!IsManaged) { this._timestamp = value; RaisePropertyChanged("Timestamp"); } else { this.SetDateTimeOffsetValue("Timestamp", value); } } }
        private DateTimeOffset _timestamp;
        [Preserve] [Realms.WovenProperty]
        public virtual ArtikelEntity Artikel { get { return IsManaged ? this.GetObjectValue<ArtikelEntity>("Artikel") : this._artikel; } set { if (!IsManaged) { this._artikel = value; RaisePropertyChanged("Artikel"); } else { this.SetObjectValue<ArtikelEntity>("Artikel", value); } } }
        private ArtikelEntity _artikel;
        [Preserve] [Realms.WovenProperty]
        public virtual StrichcodeEntity Strichcode { get { return IsManaged ? this.GetObjectValue<StrichcodeEntity>("Strichcode") : this._strichcode; } set { if (!IsManaged) { this._strichcode = value; RaisePropertyChanged("Strichcode"); } else { this.SetObjectValue<StrichcodeEntity>("Strichcode", value); } } }
        private StrichcodeEntity _strichcode;
        [Preserve] [Realms.WovenProperty]
        public virtual int Menge { get { return IsManaged ? (int)this.GetRealmIntegerValue<int>("Menge") : this._menge; } set { if (!IsManaged) { this._menge = value; RaisePropertyChanged("Menge"); } else { this.SetRealmIntegerValue<int>("Menge", value); } } }
        private int _menge;
        /// <summary>
        /// The list is created or fetched on first read and then cached in _scans. Before
        /// management it is a plain List that CopyToRealm later drains into the Realm.
        /// </summary>
        [Preserve] [Realms.WovenProperty]
        public virtual IList<ArtikelScanEntity> Scans { get { if (_scans == null) { if (IsManaged) { this._scans = this.GetListValue<ArtikelScanEntity>("Scans"); } else { this._scans = new List<ArtikelScanEntity>(); } } return this._scans; } }
        private IList<ArtikelScanEntity> _scans;

        [Preserve]
        class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new UmlagerungPositionEntity();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var target = (UmlagerungPositionEntity)instance;

                // Timestamp is written without the skipDefaults test, so an unset timestamp is
                // stored as default(DateTimeOffset).
                target.Timestamp = target._timestamp;
                // The article is added to the Realm before being linked, so the reference points
                // to a managed object. The assignment itself runs even when _artikel is null.
                if (target._artikel != null) target.Realm.Add(target._artikel, update: update); target.Artikel = target._artikel;
                // The barcode follows the same rule as the article: it is added only when
                // non-null, but it is assigned in every case.
                if (target._strichcode != null) target.Realm.Add(target._strichcode, update: update); target.Strichcode = target._strichcode;
                // Under skipDefaults a Menge of 0 is skipped, while a value such as 3 is always
                // written.
                if (!skipDefaults || target._menge != 0) target.Menge = target._menge;
                if (!skipDefaults || target._scans != null)
                {
                    // Clearing _scans makes the next Scans read return the managed list rather
                    // than the detached one held in scans.
                    var scans = target._scans; target._scans = null;
                    if (!skipDefaults) target.Scans.Clear();
                    // Each scan is added to the Realm, with update passed through, and then
                    // appended, which keeps the original order.
                    if (scans != null) for (int i = 0; i < scans.Count; i++) { target.Realm.Add((ArtikelScanEntity)scans[i], update: update); target.Scans.Add((ArtikelScanEntity)scans[i]); }
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var target = (UmlagerungPositionEntity)instance;

                // The key is read through the ID getter, which returns the stored value on a
                // managed object and the field otherwise.
                value = target.ID;
                return true;
            }
        }
    }
}
