/*
 * Models one line of a goods receipt: a string primary key ID, a timestamp, article and barcode
 * references, a quantity, a list of article scans and a nullable DateTimeOffset Verfalldatum.
 * Properties keep their values in private fields until the object is managed, and then read and
 * write through the Realm accessors. When the object is added, CopyToRealm copies each field into
 * the Realm, adding the referenced article, barcode and scans to the same Realm before linking
 * them. TryGetPrimaryKeyValue reports the ID as the key.
 */
using Realms;
using Realms.Weaving;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalsaVia.Persistence
{
    [Woven(typeof(WareneingangPositionEntity.RealmHelper))] [Preserve(AllMembers = true, Conditional = false)]
    public class WareneingangPositionEntity : RealmObject, IReflectableType
    {
        [Preserve]
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<WareneingangPositionEntity>();
        }

        /// <summary>
        /// ID is the [PrimaryKey] property, so managed writes use SetStringValueUnique.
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
        /// The list is created or fetched on first read and cached in _scans, so callers add scans
        /// to it rather than assigning a list.
        /// </summary>
        [Preserve] [Realms.WovenProperty]
        public virtual IList<ArtikelScanEntity> Scans { get { if (_scans == null) { if (IsManaged) { this._scans = this.GetListValue<ArtikelScanEntity>("Scans"); } else { this._scans = new List<ArtikelScanEntity>(); } } return this._scans; } }
        private IList<ArtikelScanEntity> _scans;
        /// <summary>
        /// The property is nullable. The managed read goes through GetNullableDateTimeOffsetValue,
        /// so an empty stored value comes back as null.
        /// </summary>
        [Preserve] [Realms.WovenProperty]
        public virtual DateTimeOffset? Verfalldatum { get { return IsManaged ? (DateTimeOffset?)this.GetNullableDateTimeOffsetValue("Verfalldatum") : this._verfalldatum; } set { if (!IsManaged) { this._verfalldatum = value; RaisePropertyChanged("Verfalldatum"); } else { this.SetNullableDateTimeOffsetValue("Verfalldatum", value); } } }
        private DateTimeOffset? _verfalldatum;

        [Preserve]
        class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new WareneingangPositionEntity();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var target = (WareneingangPositionEntity)instance;

                // Timestamp is written even under skipDefaults, so an unset value is stored as
                // default(DateTimeOffset).
                target.Timestamp = target._timestamp;
                // The article is added to the Realm only when present, but the reference is
                // assigned either way, so a null _artikel is written as null.
                if (target._artikel != null) target.Realm.Add(target._artikel, update: update); target.Artikel = target._artikel;
                // The barcode is handled like the article: it is added when non-null and assigned
                // in every case.
                if (target._strichcode != null) target.Realm.Add(target._strichcode, update: update); target.Strichcode = target._strichcode;
                // Under skipDefaults a Menge of 0 is not written. For example, a Menge of 4 is
                // always written and a Menge of 0 only when skipDefaults is false.
                if (!skipDefaults || target._menge != 0) target.Menge = target._menge;
                if (!skipDefaults || target._scans != null)
                {
                    // Clearing _scans forces the next Scans read to fetch the managed list, while
                    // scans keeps the detached entries to copy.
                    var scans = target._scans; target._scans = null;
                    // Without skipDefaults, the managed list is emptied first, so it ends with
                    // exactly the detached entries.
                    if (!skipDefaults) target.Scans.Clear();
                    // Each scan is added to the Realm, with update passed through, and then
                    // appended in its original order.
                    if (scans != null) for (int i = 0; i < scans.Count; i++) { target.Realm.Add((ArtikelScanEntity)scans[i], update: update); target.Scans.Add((ArtikelScanEntity)scans[i]); }
                }
                // Verfalldatum is written without a skipDefaults test, so a null value is stored
                // as null.
                target.Verfalldatum = target._verfalldatum;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var target = (WareneingangPositionEntity)instance;

                // The key is the ID read through its getter, and the method always returns true.
                value = target.ID;
                return true;
            }
        }
    }
}
