/*
 * Wraps one counted or received article position as a bindable view model for list screens. The
 * position holds an article, or an unrecognized barcode when the article is null, together with
 * its quantity, scans, expiry date and storage location. Each entity-specific constructor chains
 * to the main constructor, then copies whatever ID, timestamp, barcode, quantity, location and
 * scans its entity carries, and may override the sort mode. Setting Artikel re-raises every
 * derived flag and rebuilds the notes. HasSameID matches positions by article type number or
 * barcode, CompareTo orders them by the fixed sort mode, and Clone copies a position under a fresh
 * ID.
 */
using AIT2.Container.Light;
using AIT2.Poco.Light;
using DalsaVia.Helper;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.ViewModels.Common;
using Prism.Navigation;
using Realms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.ArtikelList
{
    using Prism.Mvvm;
    using static ArtikelListViewModel;

    public class ArtikelPositionViewModel : BindableBase, IComparable<ArtikelPositionViewModel>, ICloneable
    {
        /// <summary>
        /// Chosen once per instance and read only by CompareTo. EntryOrder has no case there, so it
        /// compares every pair as equal and a stable sort keeps insertion order.
        /// </summary>
        public enum SortMode
        {
            ArtikelThenTimestamp,
            LagerortThenArtikel,
            Timestamp,
            EntryOrder
        }

        private readonly SortMode _sortMode;

        private readonly WareneingangEntity _wareneingang;

        private bool _isCurrent = false;
        private ArtikelEntity _artikel;
        private LagerortEntity _lagerort;
        /// <summary>
        /// Backing fields for LagerortVM and Lagerorte; code that writes them directly bypasses the
        /// change notifications of the setters.
        /// </summary>
        public LagerortViewModel _lagerortVM;
        public List<LagerortViewModel> _lagerorte;
        private int? _verkaufsLagerKapazitaet;
        private LagerortViewModel _lagerorteSumme;
        private int _menge = 0;
        private bool _displayZeroMenge = false;
        private string _verfalldatumEingabe = "";
        private int? _verfalldatumMonat = null;
        private int? _verfalldatumJahr = null;

        public ObservableCollection<ScanViewModel> ScannedCodes { get; private set; } = new ObservableCollection<ScanViewModel>();

        /// <summary>
        /// The Artikel setter already calls UpdateNotizen, but _wareneingang is still null at that
        /// point, so the order notes stay empty. The explicit call at the end, after _wareneingang
        /// is assigned, fills them.
        /// </summary>
        public ArtikelPositionViewModel(ArtikelEntity artikel, WareneingangEntity wareneingang, SortMode sortMode = SortMode.ArtikelThenTimestamp)
        {
            ID = Guid.NewGuid().ToString();
            Timestamp = DateTime.Now;
            // The handler goes on the initial empty collection; each derived constructor detaches
            // it again before swapping in the entity's scans.
            ScannedCodes.CollectionChanged += ScannedCodes_CollectionChanged;
            Artikel = artikel;
            DisplayZeroMenge = true;
            _wareneingang = wareneingang;
            _sortMode = sortMode;
            UpdateNotizen();
        }

        /// <summary>
        /// Builds a goods-receipt position with order notes available. The expiry month and year
        /// come from the stored date, so a saved 31.05.2025 reloads as month 5, year 2025.
        /// </summary>
        public ArtikelPositionViewModel(WareneingangPositionEntity wareneingangPosition, WareneingangEntity wareneingang) : this(wareneingangPosition.Artikel, wareneingang, SortMode.ArtikelThenTimestamp)
        {
            ID = wareneingangPosition.ID;
            Timestamp = wareneingangPosition.Timestamp.DateTime;
            Strichcode = wareneingangPosition.Strichcode?.ToPoco();
            Menge = wareneingangPosition.Menge;
            DisplayZeroMenge = true;
            VerfalldatumMonat = wareneingangPosition.Verfalldatum?.DateTime.Month;
            VerfalldatumJahr = wareneingangPosition.Verfalldatum?.DateTime.Year;

            // Detaching from the old collection before replacing it keeps that collection from
            // calling back into this instance. Attaching to the new one keeps the expiry label
            // live when scans change. The same three steps recur in every entity constructor
            // below.
            this.ScannedCodes.CollectionChanged -= this.ScannedCodes_CollectionChanged;
            this.ScannedCodes = new ObservableCollection<ScanViewModel>(wareneingangPosition.Scans.Select((s) => new ScanViewModel(s)));
            this.ScannedCodes.CollectionChanged += this.ScannedCodes_CollectionChanged;
        }

        public ArtikelPositionViewModel(StichtagsinventurPositionEntity stichtagsinventurPosition) : this(stichtagsinventurPosition.Artikel, null, SortMode.ArtikelThenTimestamp)
        {
            ID = stichtagsinventurPosition.ID;
            Timestamp = stichtagsinventurPosition.Timestamp.DateTime;
            Strichcode = stichtagsinventurPosition.Strichcode?.ToPoco();
            Menge = stichtagsinventurPosition.Menge;
            DisplayZeroMenge = true;

            this.ScannedCodes.CollectionChanged -= this.ScannedCodes_CollectionChanged;
            this.ScannedCodes = new ObservableCollection<ScanViewModel>(stichtagsinventurPosition.Scans.Select((s) => new ScanViewModel(s)));
            this.ScannedCodes.CollectionChanged += this.ScannedCodes_CollectionChanged;
        }

        /// <summary>
        /// Permanent inventory has no timestamp or barcode to copy, so Timestamp keeps the creation
        /// time set by the main constructor. Ordering is by location name, then article name.
        /// </summary>
        public ArtikelPositionViewModel(PermanenteInventurPositionEntity permanenteInventurPosition) : this(permanenteInventurPosition.Artikel, null, SortMode.ArtikelThenTimestamp)
        {
            ID = permanenteInventurPosition.ID;
            Lagerort = permanenteInventurPosition.Lagerort;
            Menge = permanenteInventurPosition.Menge;
            DisplayZeroMenge = true;

            this.ScannedCodes.CollectionChanged -= this.ScannedCodes_CollectionChanged;
            this.ScannedCodes = new ObservableCollection<ScanViewModel>(permanenteInventurPosition.Scans.Select((s) => new ScanViewModel(s)));
            this.ScannedCodes.CollectionChanged += this.ScannedCodes_CollectionChanged;

            // A readonly field may still be assigned in a constructor body; this overrides the
            // mode passed through the chained call.
            this._sortMode = SortMode.LagerortThenArtikel;
        }

        /// <summary>
        /// Visual inspection is the only constructor that hides zero quantities and shows the
        /// location list. It sorts by timestamp.
        /// </summary>
        public ArtikelPositionViewModel(SichtkontrollePositionEntity position) : this(position.Artikel, null, SortMode.ArtikelThenTimestamp)
        {
            ID = position.ID;
            Timestamp = position.Timestamp.DateTime;
            Strichcode = position.Strichcode?.ToPoco();
            Menge = position.Menge;
            DisplayZeroMenge = false;

            this.ScannedCodes.CollectionChanged -= this.ScannedCodes_CollectionChanged;
            this.ScannedCodes = new ObservableCollection<ScanViewModel>(position.Scans.Select((s) => new ScanViewModel(s)));
            this.ScannedCodes.CollectionChanged += this.ScannedCodes_CollectionChanged;

            this._sortMode = SortMode.Timestamp;
            this.IsLagerorteVisible = true;
        }

        public ArtikelPositionViewModel(UmlagerungPositionEntity position) : this(position.Artikel, null, SortMode.ArtikelThenTimestamp)
        {
            ID = position.ID;
            Timestamp = position.Timestamp.DateTime;
            Strichcode = position.Strichcode?.ToPoco();
            Menge = position.Menge;
            DisplayZeroMenge = true;

            this.ScannedCodes.CollectionChanged -= this.ScannedCodes_CollectionChanged;
            this.ScannedCodes = new ObservableCollection<ScanViewModel>(position.Scans.Select((s) => new ScanViewModel(s)));
            this.ScannedCodes.CollectionChanged += this.ScannedCodes_CollectionChanged;

            this._sortMode = SortMode.Timestamp;
        }

        /// <summary>
        /// Reorder lists take the recorded quantity (MengeErfasst) as Menge, and the source
        /// location as Lagerort.
        /// </summary>
        public ArtikelPositionViewModel(NachraeumListePositionEntity position) : this(position.Artikel, null, SortMode.ArtikelThenTimestamp)
        {
            ID = position.ID;
            Timestamp = position.Timestamp.DateTime;
            Strichcode = position.Strichcode?.ToPoco();
            Menge = position.MengeErfasst;
            DisplayZeroMenge = true;

            this.ScannedCodes.CollectionChanged -= this.ScannedCodes_CollectionChanged;
            this.ScannedCodes = new ObservableCollection<ScanViewModel>(position.Scans.Select((s) => new ScanViewModel(s)));
            this.ScannedCodes.CollectionChanged += this.ScannedCodes_CollectionChanged;

            this._sortMode = SortMode.Timestamp;
            Lagerort = position.SourceLagerort;
        }

        public string ID { get; private set; }

        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// An unknown article shows a prompt instead of a name. The prompt gets an extra offline
        /// hint when IsOffline is set.
        /// </summary>
        public string Bezeichnung => IsUnknownArtikel ? IsOffline ? "Kein WLAN! Code uU anlernen!" : "Code anlernen!" : Artikel?.Artikel;

        /// <summary>
        /// List rows show the barcode label for unknown articles, so several unknown positions stay
        /// distinguishable.
        /// </summary>
        public string BezeichnungListe => IsUnknownArtikel ? Helper.Helper.ToLabel(this.Strichcode) : Artikel?.Artikel;

        public bool IsCurrent
        {
            get => this._isCurrent;
            set => this.SetProperty(ref this._isCurrent, value);
        }

        /// <summary>
        /// Only a real change raises notices. All flags below read through Artikel and are computed
        /// on each get, so each needs its own notice here.
        /// </summary>
        public ArtikelEntity Artikel
        {
            get => this._artikel;
            set
            {
                if (this.SetProperty(ref this._artikel, value))
                {
                    this.RaisePropertyChanged(nameof(this.Bezeichnung));
                    this.RaisePropertyChanged(nameof(this.BezeichnungListe));
                    this.RaisePropertyChanged(nameof(this.IsUnknownArtikel));
                    this.RaisePropertyChanged(nameof(this.IsBesorger));
                    this.RaisePropertyChanged(nameof(this.Besorgermenge));
                    this.RaisePropertyChanged(nameof(this.IsVerfallkontrolle));
                    this.RaisePropertyChanged(nameof(this.IsAutomat));
                    this.RaisePropertyChanged(nameof(this.IsAusserVerkehr));
                    this.RaisePropertyChanged(nameof(this.HasNotiz));
                    this.RaisePropertyChanged(nameof(this.IsKuehlKalt));
                    this.RaisePropertyChanged(nameof(this.IsSuchtgift));
                    this.RaisePropertyChanged(nameof(this.IsVeterinaer));
                    this.RaisePropertyChanged(nameof(this.Verkaufspreis));
                    this.RaisePropertyChanged(nameof(this.Besorger));
                    this.RaisePropertyChanged(nameof(this.IsLagerartikel));
                    this.UpdateNotizen();

                    // Assigning a known article means it was resolved, so the offline prompt no
                    // longer applies. Setting null leaves IsOffline as it is.
                    if (this._artikel != null)
                    {
                        IsOffline = false;
                    }
                }
            }
        }

        public LagerortEntity Lagerort
        {
            get => _lagerort;
            set => this.SetProperty(ref _lagerort, value);
        }

        public LagerortViewModel LagerortVM
        {
            get => _lagerortVM;
            set => this.SetProperty(ref _lagerortVM, value);
        }

        // für Sichtkontrolle
        public bool IsLagerorteVisible { get; set; }

        public List<LagerortViewModel> Lagerorte
        {
            get => _lagerorte;
            set => this.SetProperty(ref _lagerorte, value);
        }

        /// <summary>
        /// Both lookups return the first matching entry, or null when Lagerorte is null or has no
        /// such entry.
        /// </summary>
        public LagerortViewModel VorratsLager => this.Lagerorte?.FirstOrDefault((p) => p.IsVorratsLager);

        public LagerortViewModel VerkaufsLager => this.Lagerorte?.FirstOrDefault((p) => !p.IsVorratsLager);

        public int? VerkaufsLagerKapazitaet
        {
            get => this._verkaufsLagerKapazitaet;
            set => this.SetProperty(ref this._verkaufsLagerKapazitaet, value);
        }

        public LagerortViewModel LagerorteSumme
        {
            get => this._lagerorteSumme;
            set => this.SetProperty(ref this._lagerorteSumme, value);
        }

        /// <summary>
        /// IsMengeTruncated depends on Menge, so it is re-raised on every set, even when the value
        /// did not change.
        /// </summary>
        public int Menge
        {
            get => this._menge;
            set
            {
                this.SetProperty(ref this._menge, value);
                this.RaisePropertyChanged(nameof(this.IsMengeTruncated));
            }
        }

        public bool DisplayZeroMenge
        {
            get => this._displayZeroMenge;
            set
            {
                this.SetProperty(ref this._displayZeroMenge, value);
                this.RaisePropertyChanged(nameof(this.DisplayZeroMenge));
            }
        }

        public bool IsMengeSet { get; set; } = false;

        /// <summary>
        /// True once the decimal text reaches four characters, e.g. 1000 or -100, but not 999.
        /// </summary>
        public bool IsMengeTruncated => Menge.ToString().Length >= 4;

        /// <summary>
        /// Expiry means the last day of the entered month. Year 2024 and month 2 give 01.03.2024,
        /// then one day back, so 29.02.2024. A month outside 1 to 12 makes the DateTime constructor
        /// throw.
        /// </summary>
        public DateTime? Verfalldatum
        {
            get
            {
                if (VerfalldatumJahr != null && VerfalldatumMonat != null)
                {
                    DateTime ndate = new DateTime((int)VerfalldatumJahr, (int)VerfalldatumMonat, 1).AddMonths(1);
                    return ndate.AddDays(-1);
                }
                return null;
            }
        }

        /// <summary>
        /// Holds the raw digits typed so far (month, then two-digit year). VerfalldatumLabel
        /// formats it while typing.
        /// </summary>
        public string VerfalldatumEingabe
        {
            get => _verfalldatumEingabe;
            set
            {
                if (this.SetProperty(ref _verfalldatumEingabe, value))
                {
                    this.RaisePropertyChanged(nameof(this.VerfalldatumLabel));
                    this.RaisePropertyChanged(nameof(this.HasVerfalldatumTag));
                }
            }
        }

        public int? VerfalldatumMonat
        {
            get => this._verfalldatumMonat;
            set
            {
                if (this.SetProperty(ref this._verfalldatumMonat, value))
                {
                    this.RaisePropertyChanged(nameof(VerfalldatumLabel));
                    this.RaisePropertyChanged(nameof(HasVerfalldatumTag));
                }
            }
        }

        public int? VerfalldatumJahr
        {
            get => _verfalldatumJahr;
            set
            {
                if (this.SetProperty(ref this._verfalldatumJahr, value))
                {
                    this.RaisePropertyChanged(nameof(VerfalldatumLabel));
                    this.RaisePropertyChanged(nameof(HasVerfalldatumTag));
                }
            }
        }

        /// <summary>
        /// Three sources are tried in order: raw typed digits first; then scanned expiry dates;
        /// then the stored month and year, with "??" / "????" for missing parts.
        /// </summary>
        public string VerfalldatumLabel
        {
            get
            {
                // Datum wird bei der Eingabe "auf die Schnelle" so gehandhabt, daß 2-stellige ab der Jahreszahl aktueller 
                // 2020 nach vorn und 4-stellige weniger als die aktuelle rückwärts eingegeben werden - Vorzeichenersatz sozusagen

                string _labelVZ(int year)
                {
                    // The century prefix depends on whether year plus VERFALLDATUM_MAX_YEARS
                    // crosses a boundary. If the limit stays in the same century, e.g. 2024 to
                    // 2034, the prefix is "20" and two typed digits complete the year. If only the
                    // millennium matches, the prefix is "2-". Otherwise it is "--".
                    int limitYear = year + VERFALLDATUM_MAX_YEARS;
                    string label = "--"; // beginnt die nahe Zukunft in einem anderen Jahrhundert, muß das VZ hingemalt werden
                    if (limitYear / 100 == year / 100) label = year.ToString().Substring(0, 2); // gleicher Jahrhundertwechsel, 2stellige Eingabe
                    else if (limitYear / 1000 == year / 1000) label = year.ToString().Substring(0, 1) + "-"; // gleicher Jahrtausendwechsel, 4stellige Eingabe
                    return label;
                }

                if (string.IsNullOrEmpty(VerfalldatumEingabe))
                {
                    // Only distinct dates count, so several scans of the same date still give a
                    // single date.
                    List<DateTime> scanned = this.ScannedCodes
                        .Where((s) => s.Verfalldatum != null).Select((s) => (DateTime)s.Verfalldatum)
                        .Distinct().ToList();
                    // Conflicting sources show "verschieden": two or more different scanned dates,
                    // or a scanned date together with a fully set month and year.
                    if(scanned.Count > 1 || scanned.Count >= 1 && VerfalldatumMonat != null && VerfalldatumJahr != null)
                    {
                        return "verschieden";
                    }
                    else if (scanned.Count == 1 && VerfalldatumMonat != null == (VerfalldatumJahr != null))
                    {
                        // The first scan carrying that date decides whether the day is shown.
                        if (this.ScannedCodes.Where((s) => s.Verfalldatum == scanned.Single()).First().HasVerfalldatumTag)
                        {
                            return scanned.Single().ToString("dd.MM.yyyy") ?? "";
                        }
                        return scanned.Single().ToString("MM.yyyy") ?? "";
                    }
                    return $"{VerfalldatumMonat?.ToString("00") ?? "??"}.{VerfalldatumJahr?.ToString() ?? "????"}";
                }
                // Typed "0525" gives "05." + prefix + "25". With prefix "20" that is "05.2025".
                // Typed "05" gives "05.20??". Typed "0" gives "0?.????", since the prefix needs at
                // least two digits.
                return $"{VerfalldatumEingabe.PadRight(2, '?').Substring(0, 2)}.{(VerfalldatumEingabe.Length >= 2 ? _labelVZ(DateTime.Now.Year) : "??")}{VerfalldatumEingabe.PadRight(4, '?').Substring(2, 2)}";
            }   
        }

        /// <summary>
        /// Counts dot-separated parts, so only the "dd.MM.yyyy" form has three. "verschieden" and
        /// "MM.yyyy" labels give false.
        /// </summary>
        public bool HasVerfalldatumTag => VerfalldatumLabel.Split('.').Count() > 2;

        public bool IsBesorger => Artikel?.Besorger != null && Artikel.Besorger.Count > 0;

        /// <summary>
        /// Null quantities count as zero; no article gives 0.
        /// </summary>
        public int Besorgermenge => Artikel?.Besorger.Sum(n => n.Menge ?? 0) ?? 0;

        public bool IsVerfallkontrolle => Artikel?.Verfallkontrolle ?? false;

        public bool IsAutomat => Artikel?.ArtikelInfoAutomat ?? false;

        public bool IsAusserVerkehr => Artikel?.AusserVerkehr ?? false;

        public bool HasNotiz => Artikel?.ArtikelInfoNotiz ?? false;

        /// <summary>
        /// Any non-zero storage hint counts as refrigerated.
        /// </summary>
        public bool IsKuehlKalt => (Artikel?.Lagerhinweis != null) && (Artikel?.Lagerhinweis != 0);

        public bool IsSuchtgift => Artikel?.Rezeptzeichen == "SG";

        public bool IsVeterinaer => Artikel?.Veterinaer ?? false;

        public bool IsLagerartikel => Artikel?.IsLagerartikel ?? false;

        /// <summary>
        /// VP is divided by 100, so a stored 1299 gives 12.99.
        /// </summary>
        public decimal? Verkaufspreis => Artikel?.VP != null ? (decimal)Artikel.VP / 100 : (decimal?)null;

        public bool IsSelected
        {
            get => this._isSelected;
            set { this.SetProperty(ref this._isSelected, value); }
        }

        public AIT2StrichcodeLightPoco Strichcode { get; set; }

        /// <summary>
        /// A change re-raises both name properties, because their text depends on the offline
        /// state.
        /// </summary>
        public bool IsOffline
        {
            get => this._isOffline;
            set
            {
                if (this.SetProperty(ref this._isOffline, value))
                {
                    this.RaisePropertyChanged(nameof(this.Bezeichnung));
                    this.RaisePropertyChanged(nameof(this.BezeichnungListe));
                }
            }
        }

        public bool IsUnknownArtikel => this.Artikel == null;

        /// <summary>
        /// Returns a fresh list on each call, so adding to it does not change the article.
        /// </summary>
        public List<BesorgerEntity> Besorger => Artikel?.Besorger != null ? Artikel.Besorger.ToList() : new List<BesorgerEntity>();

        /// <summary>
        /// Returns true on the first rule that holds: same article type number when this position
        /// has an article; same scanned barcode code; the other's barcode is among this article's
        /// barcodes; or this barcode is among the other article's barcodes. A null argument gives
        /// false.
        /// </summary>
        public bool HasSameID(ArtikelPositionViewModel artikelPosition)
        {
            if (artikelPosition != null)
            {
                if (Artikel != null && Artikel?.ArtikelTypNr == artikelPosition.Artikel?.ArtikelTypNr)
                {
                    return true;
                }
                if (Strichcode != null && artikelPosition.Strichcode != null && Strichcode.Code == artikelPosition.Strichcode.Code)
                {
                    return true;
                }
                if (Artikel?.Strichcodes != null && artikelPosition.Strichcode != null && Artikel.Strichcodes.Any(s => s.Code == artikelPosition.Strichcode.Code))
                {
                    return true;
                }
                if (artikelPosition?.Artikel?.Strichcodes != null && Strichcode != null && artikelPosition.Artikel.Strichcodes.Any(s => s.Code == Strichcode.Code))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same four rules as the overload above, applied to a lookup result instead of another
        /// position.
        /// </summary>
        public bool HasSameID(ArtikelResult artikelResult)
        {
            if (artikelResult != null)
            {
                if (Artikel != null && Artikel?.ArtikelTypNr == artikelResult.Artikel?.ArtikelTypNr)
                {
                    return true;
                }
                if (Strichcode != null && artikelResult.Strichcode != null && Strichcode.Code == artikelResult.Strichcode.Code)
                {
                    return true;
                }
                if (Artikel?.Strichcodes != null && artikelResult.Strichcode != null && Artikel.Strichcodes.Any(s => s.Code == artikelResult.Strichcode.Code))
                {
                    return true;
                }
                if (artikelResult?.Artikel?.Strichcodes != null && Strichcode != null && artikelResult.Artikel.Strichcodes.Any(s => s.Code == Strichcode.Code))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ordering depends only on this instance's mode. A list that mixes modes can therefore
        /// order inconsistently.
        /// </summary>
        public int CompareTo(ArtikelPositionViewModel other)
        {
            switch (this._sortMode)
            {
                case SortMode.ArtikelThenTimestamp:
                    // Both known: compare by article name. Both unknown: compare by barcode type
                    // text, then code, so both need a Strichcode. Mixed: false sorts before true,
                    // so known articles come before unknown ones.
                    int artikelOrder = !this.IsUnknownArtikel && !other.IsUnknownArtikel ? this.Artikel.Artikel.CompareTo(other.Artikel.Artikel) : (this.IsUnknownArtikel && other.IsUnknownArtikel ? (this.Strichcode.Typ.ToString().CompareTo(other.Strichcode.Typ.ToString()) is int typOrder && typOrder != 0 ? typOrder : this.Strichcode.Code.CompareTo(other.Strichcode.Code)) : this.IsUnknownArtikel.CompareTo(other.IsUnknownArtikel));
                    if (artikelOrder != 0)
                    {
                        return artikelOrder;
                    }

                    return this.Timestamp.CompareTo(other.Timestamp);
                case SortMode.LagerortThenArtikel:
                    // Expects Lagerort and Artikel on both positions, as the permanent-inventory
                    // constructor sets them.
                    int lagerOrder = this.Lagerort.Name.CompareTo(other.Lagerort.Name);
                    if (lagerOrder != 0)
                    {
                        return lagerOrder;
                    }

                    return this.Artikel.Artikel.CompareTo(other.Artikel.Artikel);
                case SortMode.Timestamp:
                    return this.Timestamp.CompareTo(other.Timestamp);
            }

            return 0;
        }

        /// <summary>
        /// Raises no change notice. It only moves the position in timestamp-based ordering the next
        /// time the list is sorted.
        /// </summary>
        public void UpdateTimestamp() => this.Timestamp = DateTime.Now;

        /// <summary>
        /// Adding or removing scans can change the expiry label, so both dependent properties are
        /// refreshed.
        /// </summary>
        private void ScannedCodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(VerfalldatumLabel));
            this.RaisePropertyChanged(nameof(HasVerfalldatumTag));
        }

        public class IDEqualityComparer : IEqualityComparer<ArtikelPositionViewModel>
        {
            public bool Equals(ArtikelPositionViewModel x, ArtikelPositionViewModel y)
            {
                return x.HasSameID(y);
            }

            /// <summary>
            /// A constant hash puts every position in the same bucket. Hash-based collections and
            /// Distinct then fall back to Equals, so HasSameID alone decides matches, at the cost
            /// of comparing every pair.
            /// </summary>
            public int GetHashCode(ArtikelPositionViewModel obj)
            {
                return 0;
            }
        }

        private string _positionsnotiz;
        private string _vorgangsnotiz;
        private string _artikelnotiz;
        private bool _isSelected;
        private bool _isOffline;

        public string Positionsnotiz
        {
            get => _positionsnotiz;
            private set => this.SetProperty(ref _positionsnotiz, value);
        }

        public string Vorgangsnotiz
        {
            get => _vorgangsnotiz;
            private set => this.SetProperty(ref _vorgangsnotiz, value);
        }

        public string Artikelnotiz
        {
            get => _artikelnotiz;
            private set => this.SetProperty(ref _artikelnotiz, value);
        }

        // Notizanzeige 
        public bool HasAnyNotiz => !(string.IsNullOrEmpty(Positionsnotiz) && string.IsNullOrEmpty(Vorgangsnotiz) && string.IsNullOrEmpty(Artikelnotiz));

        /// <summary>
        /// Order notes come from every order (Bestellung) that has a position with this article's
        /// type number. Position notes are the notes on those matching positions themselves. Blank
        /// notes are skipped, and lines are joined with newlines, so no match gives an empty
        /// string. Without an article, all three notes keep their previous values.
        /// </summary>
        private void UpdateNotizen()
        {
            if (this.Artikel != null)
            {
                if (this._wareneingang?.Bestellungen != null)
                {
                    this.Vorgangsnotiz =
                      string.Join("\n",
                        this._wareneingang.Bestellungen.Where((b) => b.Positionen.Any((p) => p.ArtikelTypNr == this.Artikel.ArtikelTypNr) && !string.IsNullOrWhiteSpace(b.Notiz)).Select((b) => b.Notiz).ToList());

                    this.Positionsnotiz =
                      string.Join("\n",
                        this._wareneingang.Bestellungen.SelectMany((b) => b.Positionen).Where((p) => p.ArtikelTypNr == this.Artikel.ArtikelTypNr && !string.IsNullOrWhiteSpace(p.Notiz)).Select((b) => b.Notiz).ToList());
                }

                // HasAnyNotiz is computed, so it is raised by hand after the notes are set.
                this.Artikelnotiz = this.Artikel.Notizen == null ? null : string.Join("\n", this.Artikel.Notizen);
                this.RaisePropertyChanged(nameof(this.HasAnyNotiz));
            }
        }

        /// <summary>
        /// Null parts concatenate as empty text, so an unknown article without location gives "  ".
        /// </summary>
        public override string ToString() => this.Artikel?.Artikel + " " + this.Lagerort?.ID + " " + this.Lagerort?.Name;

        /// <summary>
        /// MemberwiseClone copies every field as-is, including Artikel, Lagerort, quantity and
        /// timestamp. The clone then gets its own ID. It also gets its own collection holding the
        /// same scan objects, so adding or removing scans on one copy leaves the other's list
        /// unchanged. Finally its handler is attached so the clone's expiry label follows its own
        /// scans.
        /// </summary>
        public object Clone()
        {
            ArtikelPositionViewModel clone = this.MemberwiseClone() as ArtikelPositionViewModel;
            clone.ID = Guid.NewGuid().ToString();
            clone.ScannedCodes = new ObservableCollection<ScanViewModel>(clone.ScannedCodes);
            clone.ScannedCodes.CollectionChanged += clone.ScannedCodes_CollectionChanged;
            return clone;
        }
    }
}
