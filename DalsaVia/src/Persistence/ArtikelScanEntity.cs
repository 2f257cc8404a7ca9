/*
 * Records a scan as a Realm object without a primary key, holding a link to a StrichcodeEntity or
 * DataMatrixCodeEntity, a count and the time of the last scan. Like ArtikelEntity, unmanaged
 * instances keep values in private fields and raise PropertyChanged, while managed ones go through
 * the RealmObject accessors. The nested RealmHelper creates instances, copies field values into
 * the stored record and reports that there is no key.
 */
using Realms;
using System;
using System.Reflection;

namespace DalsaVia.Persistence
{
    [Realms.WovenAttribute(typeof(RealmHelper))]
    [PreserveAttribute(AllMembers=true)]
    public class ArtikelScanEntity : RealmObject, IReflectableType
    {        
        /// <summary>
        /// Link property: managed reads and writes go through GetObjectValue and SetObjectValue;
        /// unmanaged it is a plain reference.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual StrichcodeEntity Strichcode
        {
            get
            {
                if (IsManaged)
                {
                    return GetObjectValue<StrichcodeEntity>("Strichcode");
                }
                return strichcodeValue;
            }
            set
            {
                if (!IsManaged)
                {
                    strichcodeValue = value;
                    RaisePropertyChanged("Strichcode");
                    return;
                }

                SetObjectValue("Strichcode", value);
            }
        }
        
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual DataMatrixCodeEntity DataMatrixCode
        {
            get
            {
                if (IsManaged)
                {
                    return GetObjectValue<DataMatrixCodeEntity>("DataMatrixCode");
                }
                return dataMatrixCodeValue;
            }
            set
            {
                if (!IsManaged)
                {
                    dataMatrixCodeValue = value;
                    RaisePropertyChanged("DataMatrixCode");
                    return;
                }

                SetObjectValue("DataMatrixCode", value);
            }
        }             
        
        /// <summary>
        /// Count stored as a RealmInteger&lt;int&gt;; the casts convert between int and
        /// RealmInteger on each managed access.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int Anzahl 
        { 
            get 
            {
                if (IsManaged)
                    return  (int)GetRealmIntegerValue<int>("Anzahl");
                return this.anzahlValue;
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.anzahlValue = value;
                    this.RaisePropertyChanged("Anzahl"); 
					return;
	            }

                SetRealmIntegerValue("Anzahl",(RealmInteger<int>) value);
            }
        }
        
        /// <summary>
        /// The setter is internal, so code outside this assembly can read the timestamp but not set
        /// it.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public DateTimeOffset TimestampLastScan 
        { 
            get 
            {
                if (IsManaged)
                    return  GetDateTimeOffsetValue("TimestampLastScan");
                return this.timestampLastScanValue;
            }
            internal set
            {
                if (!IsManaged) 
	            { 
		            this.timestampLastScanValue = value;
                    this.RaisePropertyChanged("TimestampLastScan"); 
					return;
	            }

                SetDateTimeOffsetValue("TimestampLastScan",value);
            }
        }
        
        private StrichcodeEntity strichcodeValue;

        private DataMatrixCodeEntity dataMatrixCodeValue;
        
        private int anzahlValue;
        
        private DateTimeOffset timestampLastScanValue;
        
		[PreserveAttribute]
        public ArtikelScanEntity()
        {
        }
        
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<ArtikelScanEntity>();
        }
        
        class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            public RealmObject CreateInstance()
            {
                return new ArtikelScanEntity();
            }
            
			/// <summary>
			/// Linked objects are added to the Realm, passing update, before the links are set, so
			/// the record links to stored objects; a null link is still assigned. Anzahl is skipped
			/// only when skipDefaults is true and the count is 0; TimestampLastScan is always
			/// written.
			/// </summary>
			[PreserveAttribute]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var managedObj = (ArtikelScanEntity)instance;
                if (managedObj.strichcodeValue != null)
                    managedObj.Realm.Add(managedObj.strichcodeValue, update);
                managedObj.Strichcode = managedObj.strichcodeValue;
                if (managedObj.dataMatrixCodeValue != null)
                    managedObj.Realm.Add(managedObj.dataMatrixCodeValue, update);
                managedObj.DataMatrixCode = managedObj.dataMatrixCodeValue;

                if (!skipDefaults || (managedObj.anzahlValue != 0))
                {
                    managedObj.Anzahl = managedObj.anzahlValue;
                }

                managedObj.TimestampLastScan = managedObj.timestampLastScanValue;
            }
            
			/// <summary>
			/// Returns false with a null value, so every ArtikelScanEntity counts as having no
			/// primary key.
			/// </summary>
			[PreserveAttribute]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                value = null;
                return false;
            }

			[PreserveAttribute]
            public RealmHelper()
            {
            }
        }
    }
}
