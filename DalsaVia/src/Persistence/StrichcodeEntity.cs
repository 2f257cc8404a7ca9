/*
 * Defines a stored barcode record with an integer Typ and a string Code, and it has no primary
 * key. Each property keeps its value in a private field until a Realm manages the object; after
 * that, reads and writes go through the Realm accessors. The nested helper lets the Realm library
 * create instances and copy the field values across when the object is added.
 */
using Realms;
using Realms.Weaving;
using System.Reflection;

namespace DalsaVia.Persistence
{
    [Woven(typeof(StrichcodeEntity.RealmHelper))] [Preserve(AllMembers = true, Conditional = false)]
    public class StrichcodeEntity : RealmObject, IReflectableType
    {
        [Preserve]
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<StrichcodeEntity>();
        }

        /// <summary>
        /// Only the unmanaged branch raises PropertyChanged itself. The managed branch writes
        /// straight to the Realm through SetRealmIntegerValue.
        /// </summary>
        [Preserve] [Realms.WovenProperty]
        public virtual int Typ { get { return IsManaged ? (int)this.GetRealmIntegerValue<int>("Typ") : this._typ; } set { if (!IsManaged) { this._typ = value; RaisePropertyChanged("Typ"); } else { this.SetRealmIntegerValue<int>("Typ", value); } } }
        private int _typ;
        [Preserve] [Realms.WovenProperty]
        public virtual string Code { get { return IsManaged ? this.GetStringValue("Code") : this._code; } set { if (!IsManaged) { this._code = value; RaisePropertyChanged("Code"); } else { this.SetStringValue("Code", value); } } }
        private string _code;

        [Preserve]
        class RealmHelper : IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new StrichcodeEntity();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                // CopyToRealm only has an effect once the instance is managed, because only then
                // do the setters write to the Realm instead of back into the same fields.
                var target = (StrichcodeEntity)instance;

                // With skipDefaults set, a Typ of 0 and a null Code are not written. For example,
                // _typ 0 skips the call and _typ 5 writes 5.
                if (!skipDefaults || target._typ != 0) target.Typ = target._typ;
                if (!skipDefaults || target._code != null) target.Code = target._code;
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
