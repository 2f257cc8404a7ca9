/*
 * Holds one article record as a Realm object keyed by ArtikelTypNr, with nullable integer figures,
 * boolean flags, strings, a list of note strings and lists of linked BesorgerEntity and
 * StrichcodeEntity objects. Each property works in two modes chosen by IsManaged: while the object
 * is not yet in a Realm it reads and writes a private backing field and raises PropertyChanged
 * itself, and once managed it reads and writes the stored record through the RealmObject base
 * accessors. The nested RealmHelper is what Realm uses to create blank instances, to read the
 * primary key and, in CopyToRealm, to move the backing-field values into the stored record after
 * the object has become managed, so the backing fields are the source of every value an unmanaged
 * entity carries into the database. Clone returns a shallow memberwise copy.
 */
using Realms;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalsaVia.Persistence
{

    /// <summary>
    /// Realm finds the nested RealmHelper through the Woven attribute; ICloneable and
    /// IReflectableType are met by Clone and GetTypeInfo near the end of the class.
    /// </summary>
    [Realms.WovenAttribute(typeof(RealmHelper))]
    [PreserveAttribute(AllMembers=true)]
    public class ArtikelEntity : RealmObject, ICloneable, IReflectableType
    {
        /// <summary>
        /// Primary key of the record, a nullable int stored as a Realm integer. Unlike every other
        /// integer property here, the managed setter goes through
        /// SetNullableRealmIntegerValueUnique rather than SetNullableRealmIntegerValue.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        [PrimaryKey]
        public virtual int? ArtikelTypNr 
        { 
            get 
            { 
                // Managed read: the stored value comes back as a Nullable<RealmInteger<int>>; an
                // empty one maps to null, otherwise it is unwrapped, so a stored 42 is returned as
                // 42.
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("ArtikelTypNr");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.artikelTypNrValue;
                }
            }
            set
            {
                // The unmanaged branch stores into the backing field and raises PropertyChanged
                // itself, then returns; the managed branch below calls no RaisePropertyChanged of
                // its own.
                if (!IsManaged)
                {
                    this.artikelTypNrValue = value;
                    this.RaisePropertyChanged("ArtikelTypNr");
                    return;
                }
                string propertyName = "ArtikelTypNr";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                // Null becomes an empty Nullable<RealmInteger<int>>, so the stored field is set to
                // null rather than 0; any other value is wrapped, e.g. 7 is stored as RealmInteger
                // 7.
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValueUnique<int>(propertyName, nullable);
                
            }
        }
        
        /// <summary>
        /// Nullable integer with the same conversion as ArtikelTypNr but written with the plain
        /// nullable setter. CopyToRealm writes it unconditionally, so a null backing field stores
        /// null even when skipDefaults is set.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int? PZN 
        { 
            get 
            { 
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("PZN");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.pznValue;
                }
            }
            set
            {
                if (!IsManaged)
                {
                    this.pznValue = value;
                    this.RaisePropertyChanged("PZN");
                    return;
                }
                string propertyName = "PZN";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValue<int>(propertyName, nullable);
                
            }
        }
        
        /// <summary>
        /// String property; both branches pass the value through unchanged, null included.
        /// CopyToRealm skips it only when the backing field is null and skipDefaults is true.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual string Artikel
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetStringValue("Artikel");
                }
                else
                {
                    return this.artikelValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.artikelValue = value;
                    this.RaisePropertyChanged("Artikel"); 
					return;
	            }

                base.SetStringValue("Artikel",value);
            }
        }
        
        /// <summary>
        /// Nullable integer where null is a distinct stored state from 0: an unset value reads back
        /// as null, not as an empty stock of zero.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int? Lagerstand 
        { 
            get 
            { 
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("Lagerstand");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.lagerstandValue;
                }
            }
            set
            {
                if (!IsManaged)
                {
                    this.lagerstandValue = value;
                    this.RaisePropertyChanged("Lagerstand");
                    return;
                }
                string propertyName = "Lagerstand";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValue<int>(propertyName, nullable);            }
        }
        
        /// <summary>
        /// Nullable integer following the same get and set conversion as PZN, always written by
        /// CopyToRealm.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int? AEP 
        { 
            get 
            { 
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("AEP");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.aepValue;
                }
            }
            set
            {
                if (!IsManaged)
                {
                    this.aepValue = value;
                    this.RaisePropertyChanged("AEP");
                    return;
                }
                string propertyName = "AEP";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValue<int>(propertyName, nullable);
            }
        }
        
        /// <summary>
        /// Nullable integer with the same conversion and the same unconditional write in
        /// CopyToRealm as AEP.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int? VP 
        { 
            get 
            { 
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("VP");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.vpValue;
                }
            }
            set
            {
                if (!IsManaged)
                {
                    this.vpValue = value;
                    this.RaisePropertyChanged("VP");
                    return;
                }
                string propertyName = "VP";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValue<int>(propertyName, nullable);
            }
        }
        
        /// <summary>
        /// Boolean flag, false by default on an unmanaged object. With skipDefaults true,
        /// CopyToRealm writes it only when the backing field is true, so such a copy can set the
        /// stored flag but never clear it.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual bool ArtikelInfoTeurer 
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetBooleanValue("ArtikelInfoTeurer");
                }
                else
                {
                    return this.artikelInfoTeurerValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.artikelInfoTeurerValue = value;
                    this.RaisePropertyChanged("ArtikelInfoTeurer"); 
					return;
	            }

                base.SetBooleanValue("ArtikelInfoTeurer",value);
            }
        }
        
        /// <summary>
        /// Boolean flag handled like ArtikelInfoTeurer, including the skip of a false value when
        /// skipDefaults is true.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual bool ArtikelInfoGuenstiger
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetBooleanValue("ArtikelInfoGuenstiger");
                }
                else
                {
                    return this.artikelInfoGuenstigerValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.artikelInfoGuenstigerValue = value;
                    this.RaisePropertyChanged("ArtikelInfoGuenstiger"); 
					return;
	            }

                base.SetBooleanValue("ArtikelInfoGuenstiger",value);
            }
        }
        
        /// <summary>
        /// Boolean flag with the same two-mode accessors and the same skipDefaults rule in
        /// CopyToRealm.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual bool ArtikelInfoNotiz
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetBooleanValue("ArtikelInfoNotiz");
                }
                else
                {
                    return this.artikelInfoNotizValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.artikelInfoNotizValue = value;
                    this.RaisePropertyChanged("ArtikelInfoNotiz"); 
					return;
	            }

                base.SetBooleanValue("ArtikelInfoNotiz",value);
            }
        }
        
        /// <summary>
        /// Get-only list, created on first access and cached in notizenValue: the Realm-backed list
        /// when managed, a new List&lt;string&gt; when not. The cache means a list fetched before
        /// the object became managed keeps being returned until something nulls the field, which
        /// CopyToRealm does.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual IList<string> Notizen 
        { 
            get 
            {
                // Only the first access chooses the list kind; later accesses return the cached
                // instance regardless of IsManaged.
                if (this.notizenValue == null)
                {
                    ArtikelEntity artikelEntity = this;
                    if (IsManaged)
                    {
                        artikelEntity.notizenValue = base.GetListValue<string>("Notizen");
                    }
                    else
                    {
                        artikelEntity.notizenValue = new List<string>();
                    }
                }
                return this.notizenValue;
            }
        }
        
        /// <summary>
        /// Boolean flag with the same skipDefaults rule as the other flags.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual bool ArtikelInfoAutomat 
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetBooleanValue("ArtikelInfoAutomat");
                }
                else
                {
                    return this.artikelInfoAutomatValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.artikelInfoAutomatValue = value;
                    this.RaisePropertyChanged("ArtikelInfoAutomat"); 
					return;
	            }

                base.SetBooleanValue("ArtikelInfoAutomat",value);
            }
        }
        
        /// <summary>
        /// Get-only list of linked BesorgerEntity objects, cached the same way as Notizen;
        /// CopyToRealm adds each element to the Realm before appending it to the managed list.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual IList<BesorgerEntity> Besorger 
        { 
            get 
            {
                if (this.besorgerValue == null)
                {
                    ArtikelEntity artikelEntity = this;
                    if (IsManaged)
                    {
                        artikelEntity.besorgerValue = base.GetListValue<BesorgerEntity>("Besorger");
                    }
                    else
                    {
                        artikelEntity.besorgerValue = new List<BesorgerEntity>();
                    }
                }
                return this.besorgerValue;
            }
        }
        
        /// <summary>
        /// Boolean flag; unmanaged default false, skipped by CopyToRealm when false and
        /// skipDefaults is true.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual bool Verfallkontrolle
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetBooleanValue("Verfallkontrolle");
                }
                else
                {
                    return this.verfallkontrolleValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.verfallkontrolleValue = value;
                    this.RaisePropertyChanged("Verfallkontrolle"); 
					return;
	            }

                base.SetBooleanValue("Verfallkontrolle",value);
            }
        }
        
        /// <summary>
        /// Boolean flag handled like Verfallkontrolle.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual bool AusserVerkehr 
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetBooleanValue("AusserVerkehr");
                }
                else
                {
                    return this.ausserVerkehrValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.ausserVerkehrValue = value;
                    this.RaisePropertyChanged("AusserVerkehr"); 
					return;
	            }

                base.SetBooleanValue("AusserVerkehr",value);
            }
        }
        
        /// <summary>
        /// Nullable integer using the shared conversion; CopyToRealm always writes it, null
        /// included.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int? Lagerhinweis
        { 
            get 
            { 
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("Lagerhinweis");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.lagerhinweisValue;
                }
            }
            set
            {
                if (!IsManaged)
                {
                    this.lagerhinweisValue = value;
                    this.RaisePropertyChanged("Lagerhinweis");
                    return;
                }
                string propertyName = "Lagerhinweis";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValue<int>(propertyName, nullable);
            }
        }
        
        /// <summary>
        /// String property passed through unchanged in both modes; CopyToRealm skips a null value
        /// only under skipDefaults.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual string Rezeptzeichen
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetStringValue("Rezeptzeichen");
                }
                else
                {
                    return this.rezeptzeichenValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.rezeptzeichenValue = value;
                    this.RaisePropertyChanged("Rezeptzeichen"); 
					return;
	            }

                base.SetStringValue("Rezeptzeichen",value);
            }
        }
        
        /// <summary>
        /// String property with the same handling as Rezeptzeichen.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual string Kassenzeichen
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetStringValue("Kassenzeichen");
                }
                else
                {
                    return this.kassenzeichenValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.kassenzeichenValue = value;
                    this.RaisePropertyChanged("Kassenzeichen"); 
					return;
	            }

                base.SetStringValue("Kassenzeichen",value);
            }
        }
        
        /// <summary>
        /// Boolean flag with the shared two-mode accessors and skipDefaults rule.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual bool Veterinaer
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetBooleanValue("Veterinaer");
                }
                else
                {
                    return this.veterinaerValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.veterinaerValue = value;
                    this.RaisePropertyChanged("Veterinaer"); 
					return;
	            }

                base.SetBooleanValue("Veterinaer",value);
            }
        }
        
        /// <summary>
        /// Boolean flag; like the others, an unmanaged false is not written when skipDefaults is
        /// true.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual bool IsLagerartikel
        { 
            get 
            { 
                if (IsManaged)
                {
                    return base.GetBooleanValue("IsLagerartikel");
                }
                else
                {
                    return this.isLagerartikelValue;
                }
            }
            set
            {
                if (!IsManaged) 
	            { 
		            this.isLagerartikelValue = value;
                    this.RaisePropertyChanged("IsLagerartikel"); 
					return;
	            }

                base.SetBooleanValue("IsLagerartikel",value);
            }
        }
        
        /// <summary>
        /// Get-only list of linked StrichcodeEntity objects, lazily created and cached like
        /// Besorger; CopyToRealm adds each element to the Realm before linking it.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual IList<StrichcodeEntity> Strichcodes 
        { 
            get 
            {
                if (this.strichcodesValue == null)
                {
                    ArtikelEntity artikelEntity = this;
                    if (IsManaged)
                    {
                        artikelEntity.strichcodesValue = base.GetListValue<StrichcodeEntity>("Strichcodes");
                    }
                    else
                    {
                        artikelEntity.strichcodesValue = new List<StrichcodeEntity>();
                    }
                }
                return this.strichcodesValue;
            }
        }
        
        /// <summary>
        /// Nullable integer with the shared conversion; written unconditionally by CopyToRealm.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int? InventurGebuchterLagerstand 
        { 
            get 
            { 
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("InventurGebuchterLagerstand");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.inventurGebuchterLagerstandValue;
                }
            }
            set
            {
                if (!IsManaged)
                {
                    this.inventurGebuchterLagerstandValue = value;
                    this.RaisePropertyChanged("InventurGebuchterLagerstand");
                    return;
                }
                string propertyName = "InventurGebuchterLagerstand";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValue<int>(propertyName, nullable);
            }
        }
        
        /// <summary>
        /// Nullable integer, same conversion and unconditional copy as InventurGebuchterLagerstand.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int? Arzneityp 
        { 
            get 
            { 
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("Arzneityp");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.arzneitypValue;
                }
            }
            set
            {
                if (!IsManaged)
                {
                    this.arzneitypValue = value;
                    this.RaisePropertyChanged("Arzneityp");
                    return;
                }
                string propertyName = "Arzneityp";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValue<int>(propertyName, nullable);
            }
        }
        
        /// <summary>
        /// Nullable integer, the last of the values CopyToRealm always writes.
        /// </summary>
        [Realms.WovenPropertyAttribute]
        [Realms.PreserveAttribute]
        public virtual int? TaxKennzeichen
        { 
            get 
            { 
                if (IsManaged)
                {
                    Nullable<RealmInteger<int>> num = base.GetNullableRealmIntegerValue<int>("TaxKennzeichen");
                    if (!num.HasValue)
                    {
                        return null;
                    }
                    else
                    {
                        return new Nullable<int>(num.GetValueOrDefault());
                    }
                }
                else
                {
                    return this.taxKennzeichenValue;
                }
            }
            set
            {
                if (!IsManaged)
                {
                    this.taxKennzeichenValue = value;
                    this.RaisePropertyChanged("TaxKennzeichen");
                    return;
                }
                string propertyName = "TaxKennzeichen";
                Nullable<int> num = value;
                Nullable<RealmInteger<int>> nullable;
                if (!num.HasValue)
                {
                    Nullable<RealmInteger<int>> nullable1;
                    nullable1 = default(Nullable<RealmInteger<int>>);
                    nullable = nullable1;
                }
                else
                {
                    nullable = new Nullable<RealmInteger<int>>(num.GetValueOrDefault());
                }
                base.SetNullableRealmIntegerValue<int>(propertyName, nullable);
                
            }
        }
        
        /// <summary>
        /// Backing fields hold every value while the object is unmanaged; the accessors ignore them
        /// once IsManaged is true, and CopyToRealm reads them as the source for the stored record.
        /// </summary>
        private int? artikelTypNrValue;
        
        private int? pznValue;
        
        private string artikelValue;
        
        private int? lagerstandValue;
        
        private int? aepValue;
        
        private int? vpValue;
        
        private bool artikelInfoTeurerValue;
        
        private bool artikelInfoGuenstigerValue;
        
        private bool artikelInfoNotizValue;
        
        /// <summary>
        /// List fields double as caches: unmanaged they hold the plain lists, managed they hold the
        /// Realm lists fetched on first access; null means not yet fetched.
        /// </summary>
        private IList<string> notizenValue;

        private bool artikelInfoAutomatValue;
        
        private IList<BesorgerEntity> besorgerValue;
        
        private bool verfallkontrolleValue;

        private bool ausserVerkehrValue;
        
        private int? lagerhinweisValue;
        
        private string rezeptzeichenValue;
        
        private string kassenzeichenValue;
        
        private bool veterinaerValue;
        
        private bool isLagerartikelValue;
        
        private IList<StrichcodeEntity> strichcodesValue;
        
        private int? inventurGebuchterLagerstandValue;
        
        private int? arzneitypValue;

        private int? taxKennzeichenValue;
        
        /// <summary>
        /// MemberwiseClone copies field by field, so the clone shares with the original the very
        /// list instances and linked entities that the backing fields reference.
        /// </summary>
        public object Clone()
        {
            return base.MemberwiseClone();
        }
        
		/// <summary>
		/// Public parameterless constructor; RealmHelper.CreateInstance creates instances through
		/// it.
		/// </summary>
		[PreserveAttribute]
        public ArtikelEntity()
        {
        }
        
        /// <summary>
        /// Returns whatever TypeInfoHelper provides for ArtikelEntity, which is how this class
        /// answers IReflectableType.
        /// </summary>
        public TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<ArtikelEntity>();
        }
        
        /// <summary>
        /// Realm's per-class helper: makes blank instances, copies unmanaged values into the stored
        /// record and reads the primary key.
        /// </summary>
        class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            /// <summary>
            /// The new instance is unmanaged, with every backing field at its default: nulls, false
            /// and no lists.
            /// </summary>
            public RealmObject CreateInstance()
            {
                return new ArtikelEntity();
            }
            
			/// <summary>
			/// Called for an instance that Realm has already made managed: each assignment reads an
			/// unmanaged backing field and, since IsManaged is now true, writes it through the
			/// property's managed branch. With skipDefaults true, strings, flags and lists are
			/// written only when they differ from null or false, so existing stored values survive;
			/// nullable integers are always written.
			/// </summary>
			[PreserveAttribute]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var managedObj = (ArtikelEntity)instance;
                // Unconditional: a null pznValue stores null whatever skipDefaults says.
                managedObj.PZN = managedObj.pznValue;
                // Example: with skipDefaults true and artikelValue null the stored Artikel stays
                // as it was; with skipDefaults false null is written.
                if (!skipDefaults || (managedObj.artikelValue != null))
                {
                    managedObj.Artikel = managedObj.artikelValue;
                }

                managedObj.Lagerstand = managedObj.lagerstandValue;
                managedObj.AEP = managedObj.aepValue;
                managedObj.VP = managedObj.vpValue;
                // Example: artikelInfoTeurerValue false and skipDefaults true leaves the stored
                // flag unchanged; true is always written.
                if (!skipDefaults || (managedObj.artikelInfoTeurerValue != false))
                {
                    managedObj.ArtikelInfoTeurer = managedObj.artikelInfoTeurerValue;
                }

                if (!skipDefaults || (managedObj.artikelInfoGuenstigerValue != false))
                {
                    managedObj.ArtikelInfoGuenstiger = managedObj.artikelInfoGuenstigerValue;
                }

                if (!skipDefaults || (managedObj.artikelInfoNotizValue != false))
                {
                    managedObj.ArtikelInfoNotiz = managedObj.artikelInfoNotizValue;
                }

                // The plain list is kept in a local and the cache field is nulled, so the next
                // Notizen read fetches the Realm list; without this, Notizen would return the same
                // plain list and the loop would append to the list it is iterating, whose Count
                // keeps growing.
                if (!skipDefaults || (managedObj.notizenValue != null))
                {
                    var notizenList = managedObj.notizenValue;
                    managedObj.notizenValue = null;
                    // Clear runs only when skipDefaults is false; with skipDefaults true the
                    // copied notes are appended after whatever the stored list already holds.
                    if (!skipDefaults)
                        managedObj.Notizen.Clear();
                    if (notizenList != null)
                    {
                        for (var i = 0; (i < notizenList.Count); i = (i + 1))
                        {
                            managedObj.Notizen.Add(notizenList[i]);
                        }
                    }
                }

                if (!skipDefaults || (managedObj.artikelInfoAutomatValue != false))
                {
                    managedObj.ArtikelInfoAutomat = managedObj.artikelInfoAutomatValue;
                }

                // Same swap of the cached plain list for the Realm list as for Notizen, with the
                // same Clear only when skipDefaults is false.
                if (!skipDefaults || (managedObj.besorgerValue != null))
                {
                    var bEFList = managedObj.besorgerValue;
                    managedObj.besorgerValue = null;
                    if (!skipDefaults)
                        managedObj.Besorger.Clear();
                    if (bEFList != null)
                    {
                        for (var i = 0; (i < bEFList.Count); i = (i + 1))
                        {
                            // Each BesorgerEntity is added to the Realm first, passing update, so
                            // the managed list receives an object stored in this Realm; with
                            // update true an existing object with the same key is updated instead.
                            managedObj.Realm.Add(bEFList[i], update);
                            managedObj.Besorger.Add(bEFList[i]);
                        }
                    }
                }
                if (!skipDefaults || (managedObj.verfallkontrolleValue != false))
                {
                    managedObj.Verfallkontrolle = managedObj.verfallkontrolleValue;
                }

                if (!skipDefaults || (managedObj.ausserVerkehrValue != false))
                {
                    managedObj.AusserVerkehr = managedObj.ausserVerkehrValue;
                }

                // Always written, like the other nullable integers.
                managedObj.Lagerhinweis = managedObj.lagerhinweisValue;
                if (!skipDefaults || (managedObj.rezeptzeichenValue != null))
                {
                    managedObj.Rezeptzeichen = managedObj.rezeptzeichenValue;
                }

                if (!skipDefaults || (managedObj.kassenzeichenValue != null))
                {
                    managedObj.Kassenzeichen = managedObj.kassenzeichenValue;
                }

                if (!skipDefaults || (managedObj.veterinaerValue != false))
                {
                    managedObj.Veterinaer = managedObj.veterinaerValue;
                }

                if (!skipDefaults || (managedObj.isLagerartikelValue != false))
                {
                    managedObj.IsLagerartikel = managedObj.isLagerartikelValue;
                }

                // Same swap, optional Clear and add-then-link order as Besorger, applied to the
                // StrichcodeEntity list.
                if (!skipDefaults || (managedObj.strichcodesValue != null))
                {
                    var strichcodeList = managedObj.strichcodesValue;
                    managedObj.strichcodesValue = null;
                    if (!skipDefaults)
                        managedObj.Strichcodes.Clear();
                    if (strichcodeList != null)
                    {
                        for (var i = 0; (i < strichcodeList.Count); i = (i + 1))
                        {
                            // Adding before linking keeps the managed list pointing at objects
                            // stored in this Realm; update is passed through unchanged.
                            managedObj.Realm.Add(strichcodeList[i], update);
                            managedObj.Strichcodes.Add(strichcodeList[i]);
                        }
                    }
                }

                // The remaining nullable integers are written unconditionally, so null backing
                // values overwrite stored numbers even under skipDefaults.
                managedObj.InventurGebuchterLagerstand = managedObj.inventurGebuchterLagerstandValue;
                managedObj.Arzneityp = managedObj.arzneitypValue;
                managedObj.TaxKennzeichen = managedObj.taxKennzeichenValue;
            }
            
			/// <summary>
			/// Always returns true with the boxed ArtikelTypNr, which may be null when never set;
			/// e.g. an unmanaged entity whose artikelTypNrValue is 12 reports 12.
			/// </summary>
			[PreserveAttribute]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var managedObj = (ArtikelEntity)instance;
                value = managedObj.ArtikelTypNr;
                return true;
            }

			[PreserveAttribute]
            public RealmHelper()
            {
            }
        }
    }
}
