/*
 * Drives the counting page of a permanent inventory session: the session's Erfassungsliste becomes
 * position view models, AvailablePositionen holds all of them and Positionen holds those taken up
 * for counting, mirrored into GroupedPositionen per Lagerort. Counting runs one Lagerort at a
 * time; SelectNextArtikel offers the next open position there, and when none is left the Lagerort
 * overlay (IsLagerauswahlVisible, Lagerorte, ChooseLagerort) asks for another. Scans pass through
 * the scan actions into OnArtikelScanned, which either raises the amount of a position at the
 * selected Lagerort or stores the scan, asks to switch Lagerort and has SelectNextArtikel replay
 * it afterwards. CommitCurrentPosition writes confirmed amounts into the session's Realm, and
 * clearing CurrentPosition lets the PropertyChanged handler advance to the next article. Confirm
 * submits the session, while GoBack, Unterbrechen and Verwerfen leave, keep or discard it.
 */
using AIT2.Poco.Light;
using VelviTix.Data;
using VelviTix.Exceptions;
using DalsaVia.Dependencies;
using DalsaVia.Helper;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Resources;
using DalsaVia.Resources.Enums;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.ArtikelList;
using DalsaVia.ViewModels.ArtikelList.Actions;
using DalsaVia.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.PermanenteInventur
{
    public class PermanenteInventurPageViewModel : ArtikelListViewModel
    {

        private readonly ISortimentService _sortimentService;
        private readonly IPermanenteInventurService _permanenteInventurService;
        private readonly ILagerstandService _lagerstandService;

        /// <summary>
        /// Label style read from settings in Load; it stays null until Load has run, which
        /// OnAppearing uses to decide whether a settings change must relabel groups and positions.
        /// </summary>
        private AIT2LagerortLabelEnum? _lagerortBezeichnung;
        /// <summary>
        /// Which stock figure the page shows; null until Load reads it, and with a current position
        /// ArtikelMengeErfasst and ArtikelMengeSoll reach their throw for null because no case
        /// matches it.
        /// </summary>
        private AIT2SollBestandAnzeigenEnum? _sollBestandAnzeigenTyp;
        /// <summary>
        /// Distinct articles of the session's Erfassungsliste; FindArtikel searches scanned
        /// barcodes here before asking the server.
        /// </summary>
        private List<ArtikelEntity> _artikel;
        /// <summary>
        /// Article and original scan kept while a new Lagerort is picked after OnArtikelScanned
        /// asked to switch; SelectNextArtikel uses them to open that article at the chosen
        /// Lagerort, replays the scan and then clears all three.
        /// </summary>
        private int? _selectedArtTypNr;
        private AIT2StrichcodeLightPoco _selectedStrichcodePoco;
        private AIT2DataMatrixCodeLightPoco _selectedDataMatrixPoco;
        /// <summary>
        /// Set by DeletePosition while it clears CurrentPosition, so the PropertyChanged handler
        /// does not pick the next article at that moment.
        /// </summary>
        private bool _doNotSelectNextPosition;
        /// <summary>
        /// Set only by GoBack around its commit: DeletePosition then still changes the Realm but
        /// leaves Positionen, CurrentPosition and _nextPoses untouched.
        /// </summary>
        private bool _doNotDeletePosition;

        /// <summary>
        /// True after a position was tapped in the list, false after SelectNextArtikel picked one;
        /// LoeschenButtonExecute blocks skipping the last open article of a Lagerort only while
        /// this is false.
        /// </summary>
        private bool isDeletionMode;

        /// <summary>
        /// Order in which SelectNextArtikel offers positions; DeletePosition moves deleted or
        /// skipped positions to the end so they come up last.
        /// </summary>
        private List<ArtikelPositionViewModel> _nextPoses;

        /// <summary>
        /// Detailed stock per Lagerort for the current article, replaced by LoadLagerstaende and by
        /// ChooseLagerort.
        /// </summary>
        private AIT2LagerstaendeLightPocoV2 _lagerstaende;

        private DateTime _inventurStichtag;

        private int _erfassungslistePositionenCount;

        private bool _isLagerauswahlVisible;
        private List<LagerortViewModel> _lagerorte;
        private ObservableCollection<ArtikelPositionViewModel> _availablePositionen;
        private ObservableCollection<PermanenteInventurGroupViewModel> _groupedPositionen;
        /// <summary>
        /// Highlighted entry in the Lagerort overlay, moved by the arrow keys; SelectedLagerort is
        /// the Lagerort actually being counted.
        /// </summary>
        private LagerortViewModel _selectedLagerortAuswahl;

        #region "Initialization"

        public PermanenteInventurPageViewModel(ILogger<ArtikelListViewModel> logger, INavigationService navigationService, IPageDialogService dialogService, IDependencyService dependencyService, ISettingsService settingsService, IStatusService statusService, IWifiService wifiService, IWareneingangService wareneingangService, ISortimentService sortimentService, IPermanenteInventurService permanenteInventurService, IRealmDiagnosticsService realmDiagService, IAppFeatureService appFeatureService, ILagerstandService lagerstandService)
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, wareneingangService, sortimentService, permanenteInventurService, realmDiagService, appFeatureService)
        {
            this.Title = "Permanente Inventur";
            this.Scanner.Preference = PageViewModelBase.ScannerPreference.Enabled;

            _sortimentService = sortimentService;
            _permanenteInventurService = permanenteInventurService;
            _lagerstandService = lagerstandService;

            // Refused once the count is complete; otherwise the overlay opens and
            // NavigateToLagerauswahl commits the current position first.
            ChangeLagerort = new Command(async () =>
            {

                ClosePositionMenu.Execute(null);

                if (IsZaehlungVollstaendig)
                {
                    await DialogService.DisplayAlertAsync("Zählung vollständig", "Es wurden bereits alle Artikel gezählt.\n\nDer aktuelle Lagerort kann nur mehr durch Anwählen einer Position in der Liste geändert werden.", "OK");
                    return;
                }

                await NavigateToLagerauswahl();

            });

            PositionUebernehmen = new Command(async () =>
            {

                ClosePositionMenu.Execute(null);

                if (CurrentPosition != null)
                {
                    // Marking the amount as set makes CommitCurrentPosition store the position
                    // instead of treating it as skipped and deleting it.
                    CurrentPosition.IsMengeSet = true;

                    var committed = await CommitCurrentPosition();

                    if (committed)
                    {
                        // Only after a successful commit; clearing CurrentPosition lets the
                        // PropertyChanged handler select the next article at this Lagerort.
                        CurrentPosition = null;
                    }
                }

            }, CanExecutePosition);

            // Executed by OnPhysicalKeyPressed on Enter and by anything bound to it; the chosen
            // entry becomes both the highlighted and the counted Lagerort.
            ChooseLagerort = new Command<LagerortViewModel>(async (lagerort) =>
            {

                this.SelectedLagerortAuswahl = lagerort;
                this.SelectedLagerort = SelectedLagerortAuswahl;

                var tmpList = Positionen.ToList();

                // GroupedPositionen is emptied by hand because ObservableCollection.Clear raises a
                // Reset without OldItems, which Positionen_CollectionChanged1 would not remove
                // from the groups; re-adding the positions rebuilds the groups in sorted order.
                this.GroupedPositionen.Clear();
                this.Positionen.Clear();

                //Erneut laden, positionen sind aktuell nach BE geordnet
                foreach (var pos in tmpList.OrderBy(p => p).ToList())
                    this.Positionen.Add(pos);


                this.IsLagerauswahlVisible = false;

                // With a pending scan from OnArtikelScanned this opens that article at the chosen
                // Lagerort, otherwise the next open position there.
                SelectNextArtikel();

                // Stock figures for the current position's article are loaded after the next
                // article is chosen; if SelectNextArtikel has not set CurrentPosition by then,
                // nothing is loaded here.
                if (this.CurrentPosition != null)
                {
                    this._lagerstaende = await _lagerstandService.GetDetailedLagerstand(this.CurrentPosition.Artikel.ArtikelTypNr.Value);
                }
                // CanConfirm depends on the current position, so the confirm button's state is
                // re-evaluated.
                this.ConfirmCommand.ChangeCanExecute();
            });

            // Derived properties follow this object's own change notifications, handled in
            // PermanenteInventurPageViewModel_PropertyChanged.
            PropertyChanged += PermanenteInventurPageViewModel_PropertyChanged;


        }

        #endregion


        #region "Properties"

        public ICommand ChooseLagerort { get; protected set; }

        /// <summary>
        /// Needs _lagerstaende and SelectedLagerort to be set. Takes the stock listed for
        /// SelectedLagerort; when that Lagerort has no entry, the first entry of the same kind
        /// (Vorrat or not) is used, and 0 when there is none. Example: selected Lagerort ID 7 is a
        /// Vorrat store, the figures list ID 3 (Vorrat, 12) and ID 5 (not Vorrat, 4): the result is
        /// 12.
        /// </summary>
        public int CurrentLagerortLagerstand
        {
            get
            {

                var current = _lagerstaende.List.FirstOrDefault(l => l.Lagerort.ID == this.SelectedLagerort.ID);

                if (current == null)
                {
                    return _lagerstaende.List.FirstOrDefault(l => l.Lagerort.IsVorrat == SelectedLagerort.IsVorratsLager)?.Lagerstand ?? 0;
                }


                return current.Lagerstand;
            }
        }

        public override string MengeLabel
        {
            get
            {
                return "INV";
            }
        }

        //aus Performance-Gründen
        public override int? ArtikelMengeExtern
        {
            get
            {
                return 0;
            }
        }

        //aus Performance-Gründen
        public override int? ArtikelMengeIst
        {
            // Mirrors ArtikelMengeGesamt; the PropertyChanged handler re-raises this name whenever
            // ArtikelMengeGesamt changes so bindings follow.
            get
            {
                return this.ArtikelMengeGesamt;
            }
        }

        /// <summary>
        /// Also true while the setting is still null before Load, since null differs from
        /// NichtAnzeigen; Load and OnAppearing raise this after reading the setting.
        /// </summary>
        public bool IsSollBestandVisible
        {
            get
            {
                return _sollBestandAnzeigenTyp != AIT2SollBestandAnzeigenEnum.NichtAnzeigen;
            }
        }

        public override int? ArtikelMengeErfasst
        {
            get
            {
                if (this.CurrentPosition == null)
                {
                    return null;
                }

                // AlleLagerorte uses the base class figure, AktuellerLagerort only the amount of
                // the position at hand.
                switch (_sollBestandAnzeigenTyp)
                {
                    case AIT2SollBestandAnzeigenEnum.NichtAnzeigen:
                        return null;

                    case AIT2SollBestandAnzeigenEnum.AlleLagerorte:
                        return base.ArtikelMengeErfasst;

                    case AIT2SollBestandAnzeigenEnum.AktuellerLagerort:
                        return this.CurrentPosition.Menge;
                }

                throw new InvalidOperationException("Unerwarteter Wert im Sollbestand Enum.");


            }
        }

        public override int? ArtikelMengeSoll
        {
            get
            {
                if (this.CurrentPosition?.Artikel == null)
                {
                    return null;
                }

                // Target stock by setting: the article's total Lagerstand for AlleLagerorte, the
                // figure for the selected Lagerort for AktuellerLagerort; LoadLagerstaende raises
                // this name once new figures arrive.
                switch (_sollBestandAnzeigenTyp)
                {
                    case AIT2SollBestandAnzeigenEnum.NichtAnzeigen:
                        return null;

                    case AIT2SollBestandAnzeigenEnum.AlleLagerorte:
                        return this.CurrentPosition.Artikel.Lagerstand;

                    case AIT2SollBestandAnzeigenEnum.AktuellerLagerort:
                        return this.CurrentLagerortLagerstand;
                }

                throw new InvalidOperationException("Unerwarteter Wert im Sollbestand Enum.");
            }
        }

        public override bool CanSwitchKeyboardMode
        {
            get
            {
                return false;
            }
        }

        public override bool IsEmptyMengeValid
        {
            get { return true; }
        }

        public bool InventurVPAnzeigen
        {
            get
            {
                return SettingsService.InventurVPAnzeigen;
            }
        }

        /// <summary>
        /// Reference date of the inventory, taken from the session's End in Load.
        /// </summary>
        public DateTime InventurStichtag
        {
            get { return _inventurStichtag; }
            private set { SetProperty( ref _inventurStichtag, value ); }
        }

        public int ErfassungslistePositionenCount
        {
            get { return _erfassungslistePositionenCount; }
            private set { SetProperty( ref _erfassungslistePositionenCount, value ); }
        }

        /// <summary>
        /// While true, scans are rejected and the Up, Down and Enter keys drive the overlay instead
        /// of the list.
        /// </summary>
        public bool IsLagerauswahlVisible
        {
            get { return _isLagerauswahlVisible; }
            set { SetProperty( ref _isLagerauswahlVisible, value ); }
        }

        /// <summary>
        /// Overlay entries rebuilt by LoadLagerorte, sorted by DisplayName.
        /// </summary>
        public List<LagerortViewModel> Lagerorte
        {
            get { return _lagerorte; }
            private set { SetProperty( ref _lagerorte, value ); }
        }

        public override bool CanConfirm
        {
            get
            {
                // Without a session list, or while ShouldCancel is set by GoBack, confirming is
                // blocked.
                if (_permanenteInventurService?.CurrentSession?.Erfassungsliste == null)
                {
                    return false;
                }

                if (ShouldCancel)
                {
                    return false;
                }

                // True when at least one article has every one of its Lagerort entries counted;
                // the current position counts as done while its amount is being typed or is above
                // zero. Example: article A listed at two Lagerorte, one already IsZaehlung and the
                // other current with Menge 3, makes A complete and confirming possible.
                return _permanenteInventurService.CurrentSession.Erfassungsliste.GroupBy(p => p.Artikel.ArtikelTypNr).Any(artikel => artikel.All(lagerPos => lagerPos.IsZaehlung || (this.CurrentPosition != null && this.CurrentPosition.ID == lagerPos.ID && (this.IsEnteringMenge || this.CurrentPosition.Menge > 0))));
            }
        }

        public bool CanSubmitPosition
        {
            get
            {
                return this.CurrentPosition != null;
            }
        }

        #endregion

        public ObservableCollection<ArtikelPositionViewModel> AvailablePositionen
        {
            get { return _availablePositionen; }
            protected set
            {
                // Only a real change of the collection re-raises the two completeness properties
                // computed from it.
                if (SetProperty(ref _availablePositionen, value))
                {
                    RaisePropertyChanged("IsZaehlungVollstaendig");
                    RaisePropertyChanged("IsZaehlungVollstaendigAndCurrentPositionEmpty");
                }
            }
        }

        public ObservableCollection<PermanenteInventurGroupViewModel> GroupedPositionen
        {
            get { return _groupedPositionen; }
            set { SetProperty( ref _groupedPositionen, value ); }
        }

        /// <summary>
        /// Lagerort being counted, without change notification. Set by ChooseLagerort, by the
        /// CurrentPosition handler when a position of another Lagerort becomes current, and by
        /// OnArtikelScanned; SelectNextArtikel does nothing while it is null.
        /// </summary>
        public LagerortViewModel SelectedLagerort { get; set; }

        public LagerortViewModel SelectedLagerortAuswahl
        {
            get { return _selectedLagerortAuswahl; }
            // Moves the IsSelected flag from the old to the new entry so the highlight follows the
            // assignment; assigning the same entry clears and then sets its flag again, leaving it
            // selected.
            set
            {
                if (_selectedLagerortAuswahl != null)
                {
                    _selectedLagerortAuswahl.IsSelected = false;
                }
                SetProperty(ref _selectedLagerortAuswahl, value);

                if (_selectedLagerortAuswahl != null)
                {
                    _selectedLagerortAuswahl.IsSelected = true;
                }
            }
        }

        public bool IsZaehlungVollstaendig
        {
            get
            {
                if (AvailablePositionen == null || Positionen == null)
                    return false;

                // Complete when no available position lacks a match in Positionen by CompareTo; an
                // empty AvailablePositionen counts as complete, and before Load sets both
                // collections the result is false. Example: 5 available positions with 5 matches
                // gives true, with 4 matches false.
                return !AvailablePositionen.Any(n => !Positionen.Any(a => a.CompareTo(n) == 0));
            }

        }

        public bool IsZaehlungVollstaendigAndCurrentPositionEmpty
        {
            get { return this.IsZaehlungVollstaendig && this.CurrentPosition == null; }
        }


        #region "Non-public methods"

        protected override async Task Load()
        {
            await base.Load();

            if (_permanenteInventurService.CurrentSession.IsCompleted)
            {
                // Wenn der Upload für eine vollständige Zählliste noch nicht funktioniert hat, muss hier der Upload wieder aufgerufen werden können.
                IsNotUploaded = true;
                return;
            }

            var session = _permanenteInventurService.CurrentSession;
            InventurStichtag = session.End.DateTime;

            // Both settings are kept here so OnAppearing can notice when they change.
            _lagerortBezeichnung = _settingsService.LagerortBezeichnung;
            _sollBestandAnzeigenTyp = SettingsService.SollBestandAnzeigenTyp;
            RaisePropertyChanged( "IsSollBestandVisible" );

            //Alphanummerisch vorab sortiert, muss aber später noch per Position nach Wegstrecke sortiert werden.
            var datenbasis = session.Erfassungsliste.Select(n => new Tuple<ArtikelPositionViewModel, bool>(new ArtikelPositionViewModel(n) { LagerortVM = LagerortViewModel.Fill(_lagerortBezeichnung.Value, n.Lagerort), IsMengeSet = n.IsZaehlung }, n.IsZaehlung)).ToList();

            // Every Erfassungsliste entry becomes a position; entries already marked IsZaehlung
            // were counted before, are flagged as set and are the only ones put into Positionen
            // below.
            ErfassungslistePositionenCount = datenbasis.Count;
            var alleZaehlungen = datenbasis.Where(p => p.Item2).Select(p => p.Item1);

            // AvailablePositionen holds all positions, counted or not, and is the reference for
            // IsZaehlungVollstaendig.
            AvailablePositionen = new ObservableCollection<ArtikelPositionViewModel>(datenbasis.Select(p => p.Item1).ToList());

            // OrderByDescending on a bool puts positions at the selected Lagerort first, each part
            // in CompareTo order; SelectNextArtikel filters by Lagerort anyway, so within a
            // Lagerort this is the order in which articles are offered.
            this._nextPoses = AvailablePositionen.OrderByDescending(n => n?.Lagerort.ID == SelectedLagerort?.ID).ThenBy(p => p).ToList();

            Positionen = new ObservableCollection<ArtikelPositionViewModel>();
            // Subscribed before any item is added so that the counted positions added below also
            // build GroupedPositionen.
            Positionen.CollectionChanged += Positionen_CollectionChanged1;
            GroupedPositionen = new ObservableCollection<PermanenteInventurGroupViewModel>();

            //Positionen nach WegstreckeNumerisch sortieren
            foreach (var item in alleZaehlungen.OrderBy(p => p).ToList())
            {
                Positionen.Add(item);
            }

            _artikel = session.Erfassungsliste.Select(e => e.Artikel).Distinct().ToList();

            // Wenn es noch nichts zu erfassen gibt, navigieren wir direkt zur Lagerauswahl
            // Es wird aber ein App-Neustart benötigt, wenn man nach Bestätigung der Lagerauswahl wieder zurück zur Inventur-Übersicht geht
            if (SelectedLagerort == null && !IsZaehlungVollstaendig)
            {
                await NavigateToLagerauswahl();
            }
            else
            {
                // With a Lagerort chosen or everything counted, continue with the next open
                // article; SelectNextArtikel returns at once while no Lagerort is selected.
                SelectNextArtikel();
            }

        }

        protected override void AfterLoad()
        {
            base.AfterLoad();

            RaisePropertyChanged("InventurVPAnzeigen");
        }

        protected override void ArtikelPositionTapped_Execute(ArtikelPositionViewModel position)
        {
            // Marks that the coming position came from a tap, which lets LoeschenButtonExecute
            // remove even the last open article of a Lagerort.
            isDeletionMode = true;

            base.ArtikelPositionTapped_Execute(position);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // A null label means Load has not run; otherwise a label setting changed while the
            // page was hidden relabels every group and position and rebuilds the overlay list.
            if (_lagerortBezeichnung != null && _lagerortBezeichnung != _settingsService.LagerortBezeichnung)
            {
                _lagerortBezeichnung = _settingsService.LagerortBezeichnung;

                foreach (var group in GroupedPositionen)
                {
                    // Groups are keyed by Lagerort, so any member supplies the Lagerort for the
                    // group name.
                    var newLagerort = group.First();

                    group.Name = LagerortViewModel.Fill(_lagerortBezeichnung.Value, newLagerort.Lagerort).DisplayName;

                    foreach (var innerpos in group)
                    {
                        innerpos.LagerortVM = LagerortViewModel.Fill(_lagerortBezeichnung.Value, innerpos.Lagerort);
                    }
                }
                LoadLagerorte();
            }

            // Likewise a changed stock display setting refreshes visibility and the target figure.
            if (_sollBestandAnzeigenTyp != null && _sollBestandAnzeigenTyp != _settingsService.SollBestandAnzeigenTyp)
            {
                _sollBestandAnzeigenTyp = _settingsService.SollBestandAnzeigenTyp;
                RaisePropertyChanged( "IsSollBestandVisible" );
                RaisePropertyChanged( "ArtikelMengeSoll" );
            }

        }


        /// <summary>
        /// Keeps GroupedPositionen in step with Positionen, one group per Lagerort ID in order of
        /// first appearance; only changes that carry OldItems or NewItems are mirrored, so a Reset
        /// from Clear leaves the groups as they are.
        /// </summary>
        private void Positionen_CollectionChanged1(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<ArtikelPositionViewModel>())
                {
                    // A removed position is expected to sit in its Lagerort's group; a group left
                    // empty is dropped.
                    var selectedGroup = GroupedPositionen.FirstOrDefault(n => n.Id == item.Lagerort.ID);

                    selectedGroup.Remove(item);

                    if (selectedGroup.Count == 0)
                    {
                        GroupedPositionen.Remove(selectedGroup);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<ArtikelPositionViewModel>())
                {
                    var selectedGroup = GroupedPositionen.FirstOrDefault(n => n.Id == item.Lagerort.ID);

                    // A new group is named with the current label style and starts with this
                    // position.
                    if (selectedGroup == null)
                    {
                        selectedGroup = new PermanenteInventurGroupViewModel(new ObservableCollection<ArtikelPositionViewModel>(), LagerortViewModel.Fill(_lagerortBezeichnung.Value, item.Lagerort).DisplayName, item.Lagerort.ID);
                        selectedGroup.Add(item);

                        GroupedPositionen.Add(selectedGroup);
                    }
                    else
                    {
                        selectedGroup.Add(item);
                    }


                }
            }
            // Completeness depends on Positionen, so it is re-raised after every change.
            RaisePropertyChanged("IsZaehlungVollstaendig");
            RaisePropertyChanged("IsZaehlungVollstaendigAndCurrentPositionEmpty");
        }

        private void PermanenteInventurPageViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            switch (e.PropertyName)
            {
                case nameof(ArtikelMengeGesamt):
                    RaisePropertyChanged(nameof(ArtikelMengeIst));
                    break;

                case nameof(CurrentPosition):
                    // Clearing CurrentPosition, as the commit paths do, advances to the next
                    // article unless DeletePosition suppressed this.
                    if (CurrentPosition == null)
                    {
                        if (!_doNotSelectNextPosition)
                            SelectNextArtikel();
                    }
                    else if (SelectedLagerort == null || SelectedLagerort.ID != CurrentPosition.LagerortVM.ID)
                    {
                        // Making a position of another Lagerort current also switches the counted
                        // Lagerort.
                        SelectedLagerort = CurrentPosition.LagerortVM;
                    }

                    // Stock for the new position is fetched in the background; LoadLagerstaende
                    // drops a reply that arrives after a further switch.
                    if (CurrentPosition != null)
                        LoadLagerstaende(CurrentPosition);

                    RaisePropertyChanged(nameof(CanSubmitPosition));
                    ConfirmCommand.ChangeCanExecute();
                    RaisePropertyChanged( "IsZaehlungVollstaendig" );
                    RaisePropertyChanged( "IsZaehlungVollstaendigAndCurrentPositionEmpty" );

                    break;

                // Confirm availability also depends on amount entry and scan processing.
                case nameof(IsEnteringMenge):
                case nameof(IsProcessingScan):
                    ConfirmCommand.ChangeCanExecute();
                    break;
            }
        }

        /// <summary>
        /// Fetches detailed stock for the position's article; the CurrentPosition check keeps a
        /// slow reply for an earlier position from overwriting newer figures. Remote errors are
        /// only logged and the old figures stay.
        /// </summary>
        private async void LoadLagerstaende(ArtikelPositionViewModel position)
        {
            try
            {
                var tmpStand = await _lagerstandService.GetDetailedLagerstand(position.Artikel.ArtikelTypNr.Value);
                if (position == CurrentPosition)
                {
                    _lagerstaende = tmpStand;
                    RaisePropertyChanged(nameof(ArtikelMengeSoll));
                }
            }
            catch (RemoteException ex)
            {
                _logger.LogError(ex, "Fehler beim Abfragen des Lagerstands");
            }
        }

        /// <summary>
        /// Runs synchronously up to its first await, so CurrentPosition is already set when a
        /// caller such as ChooseLagerort reads it right after the call.
        /// </summary>
        private async void SelectNextArtikel()
        {
            if (SelectedLagerort == null)
                return;

            var session = _permanenteInventurService.CurrentSession;

            //ArtikelNr gewünscht.
            if (_selectedArtTypNr != null)
            {
                // Pending scan from OnArtikelScanned: take this article's first position at the
                // chosen Lagerort that is not yet in Positionen; the overlay only listed Lagerorte
                // holding this article.
                var nextPosition = _nextPoses
                    .Where(n => n.Artikel.ArtikelTypNr == _selectedArtTypNr && n.Lagerort.ID == SelectedLagerort.ID && !Positionen.Any(a => a.CompareTo(n) == 0))
                    .ToList()
                    .FirstOrDefault();

                //Kein aktuell übriger Artikel am Lager
                if (nextPosition == null)
                {
                    //Letzter Artikel vor der Lagerauswahl mit der ArtikelNr
                    nextPosition = _nextPoses.Where(p => p.Artikel.ArtikelTypNr == _selectedArtTypNr && p.Lagerort.ID == SelectedLagerort.ID)?.FirstOrDefault()?.Clone() as ArtikelPositionViewModel;
                }
                // When all such positions are already listed, the fallback above clones the first
                // one so the article gets a further position here; either way it starts empty
                // before the stored scan adds to it.
                nextPosition.ScannedCodes.Clear();
                nextPosition.Menge = 0;
                nextPosition.IsMengeSet = false;

                Positionen.Add(nextPosition);
                CurrentPosition = nextPosition;

                //Mit übergebenem Scan (Strichcode / Datamatrix) fortfahren.
                if (_selectedStrichcodePoco != null)
                {
                    // Unlike a live scan, the custom callback here throws
                    // InvalidOperationException if the action invokes it, since the position for
                    // this article is already current.
                    await this.ExecuteAction(new StrichcodeScanAction(this, _selectedStrichcodePoco, false, CodeScanAction.ArtikelChangedAction.Custom, r => throw new InvalidOperationException()));   // result ignored
                }
                else
                {
                    // Without a stored barcode the stored DataMatrix code is replayed.
                    await this.ExecuteAction(new DataMatrixCodeScanAction(this, _selectedDataMatrixPoco, CodeScanAction.ArtikelChangedAction.Custom, r => throw new InvalidOperationException()));   // result ignored
                }

                // Cleared after the replay so later calls use normal selection and LoadLagerorte
                // lists all open Lagerorte again.
                _selectedArtTypNr = null;
                _selectedStrichcodePoco = null;
                _selectedDataMatrixPoco = null;
                return; //Dieser Artikel hat aber noch Zu zählen, ansonsten wäre _selectedArtTypNr null.
            }


            // Normal case: first position in _nextPoses order at the selected Lagerort that is not
            // yet in Positionen.
            var nextAvailablePosition = _nextPoses
                .Where(n => !Positionen.Any(a => a.CompareTo(n) == 0) && n.Lagerort.ID == SelectedLagerort.ID)
                .ToList()
                .FirstOrDefault();

            //Innerhalb des Lagerorts keine Artikel mehr frei
            if (nextAvailablePosition == null)
            {
                // Lagerort exhausted: offer the overlay for another one unless everything is
                // counted.
                if (!IsZaehlungVollstaendig)
                {
                    await NavigateToLagerauswahl();
                }


                RaisePropertyChanged("IsZaehlungVollstaendig");

                return;
            }


            // Reset so the position starts empty and unconfirmed even if it was taken up or
            // skipped before.
            nextAvailablePosition.ScannedCodes.Clear();
            nextAvailablePosition.Menge = 0;
            nextAvailablePosition.IsMengeSet = false;

            Positionen.Add(nextAvailablePosition);
            CurrentPosition = nextAvailablePosition;
            // An automatically picked position may not be skipped when it is the last open one of
            // its Lagerort, see LoeschenButtonExecute; the delete button reads as skip here.
            isDeletionMode = false;

            LoeschenButtonLabel = "Überspringen";

        }

        /// <summary>
        /// Shows the overlay with fresh entries and no highlight, then by default commits the
        /// current position; a failed commit hides the overlay again so editing continues.
        /// OnArtikelScanned passes false because it has already committed.
        /// </summary>
        private async Task NavigateToLagerauswahl(bool commit = true)
        {

            LoadLagerorte();

            SelectedLagerortAuswahl = null;
            IsLagerauswahlVisible = true;

            await Task.Delay(100);

            //Hinweis: Beim Löschen einer Position wird eine andere Position ausgewählt - daher wird bei der ersten Position nicht gespeichert
            //Hinweis: Bei der ersten Position wird noch kein Lagerort auswählbar sein - daher wird bis auf eine Position nicht gespeichert
            if (commit && !await CommitCurrentPosition())
            {
                IsLagerauswahlVisible = false;
            }
        }

        /// <summary>
        /// With a pending article the overlay lists only the Lagerorte holding it, otherwise every
        /// Lagerort with at least one unconfirmed position; each entry gets its number of
        /// unconfirmed positions passed to Fill. Example: L1 with three open positions and L2 with
        /// none list just L1, with the count 3.
        /// </summary>
        private void LoadLagerorte()
        {
            _lagerortBezeichnung = SettingsService.LagerortBezeichnung;

            var lagerortEntities = _permanenteInventurService.CurrentSession.Lagerorte.ToList();

            var allePositionen = _permanenteInventurService.CurrentSession.Erfassungsliste.Select(n => new ArtikelPositionViewModel(n) { LagerortVM = LagerortViewModel.Fill(_lagerortBezeichnung.Value, n.Lagerort) });
            // Confirmed means present in Positionen with IsMengeSet; session positions matching
            // one by CompareTo are left out of the unconfirmed list.
            var bestaetigtePositionen = Positionen.Where(a => a.IsMengeSet).ToList();
            var nichtBestaetigtePositionen = allePositionen.Where(n => !bestaetigtePositionen.Any(a => a.CompareTo(n) == 0)).ToList();

            var searchlist = allePositionen.Where(n => n.Artikel.ArtikelTypNr == _selectedArtTypNr).ToList();

            // Lagerorte with a null ID are left out; each remaining ID gives one entry.
            var lagerorte = (_selectedArtTypNr == null ? nichtBestaetigtePositionen : searchlist).Select(n => n.Lagerort).GroupBy(n => n.ID).Where(n => n.Count() > 0 && n.Key != null).ToList();

            this.Lagerorte = lagerorte.Select(n => LagerortViewModel.Fill(_lagerortBezeichnung.Value, n.First(), LagerortViewModel.CreateDisplayIfGreaterThanWith(0, LagerortViewModel.DisplayLagerstandWithHashtag), nichtBestaetigtePositionen.Count(r => r.Lagerort.ID == n.First().ID))).OrderBy(n => n.DisplayName).ToList();
        }

        /// <summary>
        /// Commits the typed amount, then clears CurrentPosition so the PropertyChanged handler
        /// moves to the next article.
        /// </summary>
        internal override async void CommitMengeAndChangeMode(int keyboardMode)
        {
            base.CommitMengeAndChangeMode(keyboardMode);
            await CommitCurrentPosition();
            CurrentPosition = null;
        }

        /// <summary>
        /// A position whose amount is being typed or is marked set goes through the base checks and
        /// is then stored; one without is treated as skipped and deleted. Returns false only when
        /// the base commit refuses.
        /// </summary>
        public override async Task<bool> CommitCurrentPosition(bool enforceConstraints = true)
        {
            if (CurrentPosition != null)
            {
                if (this.IsEnteringMenge || CurrentPosition.IsMengeSet)
                {
                    var retValue = await base.CommitCurrentPosition(enforceConstraints);

                    if (retValue)
                    {
                        var session = _permanenteInventurService.CurrentSession;
                        var erfassungsliste = session.Erfassungsliste;

                        var realm = session.Realm;
                        realm.Write(() =>
                        {
                            var from = CurrentPosition;

                            // Inside one Realm write, the entity is found by ID or, when the Realm
                            // has none, created with that ID and Lagerort and appended to the
                            // Erfassungsliste; it is then marked counted with the article and
                            // amount.
                            var to = realm.Find<PermanenteInventurPositionEntity>(from.ID);

                            if (to == null)
                                erfassungsliste.Add(to = new PermanenteInventurPositionEntity() { ID = from.ID, Lagerort = from.Lagerort });

                            to.IsZaehlung = true;
                            to.Artikel = from.Artikel;
                            to.Menge = from.Menge;
                            // Scans are replaced rather than appended, so repeated commits of the
                            // same position do not duplicate them.
                            to.Scans.Clear();
                            foreach (var scan in from.ScannedCodes)
                            {
                                to.Scans.Add(new ArtikelScanEntity() { Strichcode = scan.Strichcode == null ? null : StrichcodeMapper.ToEntity(scan.Strichcode), DataMatrixCode = scan.DataMatrixCode == null ? null : DataMatrixCodeMapper.ToEntity(scan.DataMatrixCode), Anzahl = scan.Anzahl, TimestampLastScan = Helper.Helper.ToDateTimeOffset(scan.TimestampLastScan) });
                            }
                        });

                        return true;
                    }
                    else return false;
                }
                else DeletePosition(CurrentPosition);
            }
            // No current position, or a skipped one that was deleted: nothing blocks the caller.
            return true;
        }

        public override void LoeschenButtonExecute()
        {
            // Counts available positions at the current Lagerort not yet in Positionen; when none
            // is left and the position was picked automatically, skipping is refused and the menu
            // closed.
            if (AvailablePositionen.Except(Positionen).Count(p => p.Lagerort.ID == CurrentPosition.Lagerort.ID) == 0 && !isDeletionMode)
            {
                DialogService.DisplayAlertAsync("Letzter Artikel für gewählten Lagerort", $"Der aktuelle Artikel ist der letzte für den aktuell gewählten Lagerort. Ein {LoeschenButtonLabel} ist in diesem Fall daher nicht möglich.", "Bestätigen");
                ClosePositionMenu.Execute(null);
                return;
            }

            base.LoeschenButtonExecute();
        }


        public override void DeletePosition(ArtikelPositionViewModel position)
        {
            _permanenteInventurService.CurrentSession.Realm.Write(() =>
            {
                // The last entry of an article at a Lagerort is kept but reset to uncounted with
                // amount 0, so it stays on the list; further entries of that article there are
                // removed. Example: article A with two entries at L1: deleting one removes it,
                // deleting the remaining one resets it.
                var anzahlPositionen = _permanenteInventurService.CurrentSession.Erfassungsliste.Count(p => p.Artikel.ArtikelTypNr == position.Artikel.ArtikelTypNr && p.Lagerort.ID == position.Lagerort.ID);

                var current = _permanenteInventurService.CurrentSession.Erfassungsliste.Where(p => p.ID == position.ID).SingleOrDefault();

                if (current != null)
                {
                    if (anzahlPositionen == 1)
                    {
                        current.IsZaehlung = false;
                        current.Menge = 0;
                    }
                    else
                    {
                        _permanenteInventurService.CurrentSession.Erfassungsliste.Remove(current);
                    }
                }
            });

            // GoBack sets _doNotDeletePosition so only the stored data changes and the screen
            // state stays.
            if (!_doNotDeletePosition)
            {
                if (position == CurrentPosition)
                {
                    // Cleared with auto-advance suppressed, so the handler does not pick the next
                    // article at this point.
                    _doNotSelectNextPosition = true;
                    CurrentPosition = null;
                    _doNotSelectNextPosition = false;

                }

                Positionen.Remove(position);
                // Moving the position to the end of _nextPoses makes a skipped article come up
                // again only after the rest of its Lagerort.
                _nextPoses.Remove(position);
                _nextPoses.Add(position);


            }

        }

        public override void SelectCurrentPositionAfterDelete()
        {
            SelectNextArtikel();
        }

        /// <summary>
        /// Looks the code up among the session's articles first; anything else ends in an alert and
        /// a null result, which stops the scan. The server lookup only decides which alert appears:
        /// unknown code, no connection, or an article outside this list.
        /// </summary>
        public override async Task<ArtikelListViewModel.ArtikelResult> FindArtikel( AIT2StrichcodeLightPoco strichcode )
        {
            //Suche nach Artikel in der Erfassungsliste
            var inlist = Helper.Helper.FindArtikelByStrichcode(_artikel, strichcode);

            if (inlist != null)
            {
                return new ArtikelListViewModel.ArtikelResult(inlist, null, ArtikelResult_Source.PermanenteInventur);
            }


            AIT2ArtikelLightPocoV2 artikelPoco = null;

            var error = false;
            try
            {
                // The loading overlay covers only the remote lookup and is reset in finally
                // whatever happens.
                LoadingText = "Artikel nachschlagen";
                IsLoading = true;
                var tmp = await _sortimentService.FindByStrichcode(strichcode);
                artikelPoco = tmp?.FirstOrDefault();
            }
            catch (RemoteException ex)
            {
                error = true;
                _logger.LogError(ex, $"Fehler beim Abfragen des unbekannten Codes: {strichcode.Code} (Typ: {strichcode.Typ})");
            }
            finally
            {
                IsLoading = false;
            }

            // Der Artikel wurde nicht gefunden, also Fehler anzeigen und Scan-Event nicht fortfahren.
            if (artikelPoco == null)
            {
                if (!error)
                {
                    await DialogService.DisplayAlertAsync("Unbekannter Code", "Der gescannte Code ist keinem Artikel zugeordnet. Lernen Sie den Code in der Warenwirtschaft an.\n\nSie können die Menge gegebenenfalls auch manuell über die Tastatur erfassen.", "Weiter");
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Kein WLAN", "Der gescannte Code ist keinem Artikel in der Erfassungsliste zugeordnet und aktuell ist kein WLAN verfügbar. Lernen Sie den Code u.U. in der Warenwirtschaft an.\n\nSie können die Menge gegebenenfalls auch manuell über die Tastatur erfassen.", "Weiter");
                }
            }
            else
            {
                // Inventurvormerkung schlechthin.
                await DialogService.DisplayAlertAsync("Falscher Artikel", $"{artikelPoco.Artikel} ist nicht in der aktuellen Erfassungsliste.\n\nMachen Sie für diesen Artikel eine Inventurvormerkung, um ihn mit der nächsten Erfassungsliste zu zählen.", "Weiter");
            }

            return null;
        }

        protected override async void OnStrichcodeScanned(AIT2StrichcodeLightPoco data)
        {
            // While the Lagerort overlay is open, scans are rejected.
            if (this.IsLagerauswahlVisible)
            {
                this.ShowScanError("Der Scan wurde nicht verarbeitet. Wählen Sie einen Lagerort aus.", MessageLocation.CENTER);
                return;
            }


            // IsProcessingScan also refreshes ConfirmCommand through the PropertyChanged handler.
            this.IsProcessingScan = true;

            // An amount still being typed is committed before the scan is handled.
            if (this.IsEnteringMenge)
            {
                await this.ExecuteAction(new CommitMengeAction(this, true));
            }

            // The custom callback routes the found article to OnArtikelScanned with the barcode
            // kept for a possible replay.
            await this.ExecuteAction(new StrichcodeScanAction(this, data, this.IsVerfalldatumEingabeSupported(), CodeScanAction.ArtikelChangedAction.Custom, r => this.OnArtikelScanned(r, data, null)));

            this.IsProcessingScan = false;
        }

        /// <summary>
        /// Only QR codes in PZN format are handled, as a PZN barcode; other QR content is ignored.
        /// </summary>
        protected override void OnQrCodeScanned(string data)
        {
            bool _isPzn;

            data = _barcodeScanner_CheckQrPZNFormat(data, out _isPzn);

            if (_isPzn)
            {
                this.OnStrichcodeScanned(new AIT2StrichcodeLightPoco() { Code = data, Typ = AIT2.AIT2StrichcodeEnum.PZN });
            }
        }

        protected override async void OnDataMatrixCodeScanned( AIT2DataMatrixCodeLightPoco data )
        {
            if (IsLagerauswahlVisible)
            {
                ShowScanError( "Der Scan wurde nicht verarbeitet. Wählen Sie einen Lagerort aus.", MessageLocation.CENTER );
                return;
            }

            IsProcessingScan = true;

            // Wenn wir im MengenEingabeModus sind, ohne Scan auf diesen beenden. Dann können wir die Maske davor sicher abfragen.
            if (IsEnteringMenge)
                await ExecuteAction( new CommitMengeAction( this, true ) );

            // DataMatrix counterpart of the barcode path; the code is passed to OnArtikelScanned
            // for a possible replay.
            await ExecuteAction( new DataMatrixCodeScanAction( this, data, CodeScanAction.ArtikelChangedAction.Custom, r => OnArtikelScanned( r, null, data ) ) );

            IsProcessingScan = false;
        }

        private async Task<CodeScanAction.CustomActionResult> OnArtikelScanned( ArtikelResult result, AIT2StrichcodeLightPoco strichcodePoco, AIT2DataMatrixCodeLightPoco dataMatrixPoco )
        {
            // Man könnte auch erst prüfen, ob der scannte Artikel gerade aktuell ausgewählt ist und erst danach nach exisitierenden Positionen suchen.

            var sameArtikelInventurVoremerkungen = _permanenteInventurService.CurrentSession.Erfassungsliste.Where(e => e.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr);
            // True when the scanned article has an entry at the selected Lagerort.
            var bestimmterLagerOrtSelected = SelectedLagerort != null && sameArtikelInventurVoremerkungen.Any(e => e.Lagerort.ID == this.SelectedLagerort.ID);
            bool committed;


            if (bestimmterLagerOrtSelected) // Scan ist am vorbestimmten LagerOrt
            {
                // The position at hand is committed first; a refused commit aborts the scan so the
                // entry can still be corrected.
                committed = CurrentPosition != null ? await CommitCurrentPosition() : true;

                if (committed)
                {

                    // A scan of an article already in Positionen at this Lagerort adds one to its
                    // amount.
                    var sameArtikelAndLagerort = Positionen.Where(p => p.Lagerort.ID == this.SelectedLagerort.ID && p.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr).FirstOrDefault();
                    if (sameArtikelAndLagerort != null)
                    {
                        // Math.Pow(10, 4) - 1 is 9999 and the increment happens only below it, so
                        // 9998 becomes 9999 and 9999 stays.
                        if (sameArtikelAndLagerort.Menge < Math.Pow(10, 4) - 1)
                            sameArtikelAndLagerort.Menge++;

                        this.CurrentPosition = sameArtikelAndLagerort;

                        return CodeScanAction.CustomActionResult.ChangedToPosition;
                    }
                    else
                    {
                        //Position ist noch nicht in der Liste.
                        var loadPos = AvailablePositionen.Where(p => p.Lagerort.ID == this.SelectedLagerort.ID && p.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr).FirstOrDefault();
                        // Otherwise the article's available position at this Lagerort is taken up
                        // with amount 1 for this scan.
                        if (loadPos != null)
                        {
                            loadPos.ScannedCodes.Clear();
                            loadPos.Menge = 1;
                            Positionen.Add(loadPos);
                            this.CurrentPosition = loadPos;
                            return CodeScanAction.CustomActionResult.ChangedToPosition;
                        }

                        // Article listed at this Lagerort but without an available position: the
                        // scan is not processed.
                        return CodeScanAction.CustomActionResult.Aborted;
                    }

                }
                else
                {
                    // den Artikel nicht verarbeiten, der Benutzer hat erst noch mal die Wahl die Änderung abzubrechen oder den Artikel einzutragen
                    return CodeScanAction.CustomActionResult.Aborted;
                }


            }

            // Records a commit done here so the switch below does not commit again.
            var committed2 = false;

            // Das hier sollte nicht passieren, da nach jedem Scan alle Felder eine Position haben
            if (IsEnteringMenge || (CurrentPosition != null && CurrentPosition.IsMengeSet))
            {
                committed = CurrentPosition != null ? await CommitCurrentPosition() : true;
                if (committed)
                {
                    committed2 = true;
                }
                else
                {
                    // den Artikel nicht verarbeiten, der Benutzer hat erst noch mal die Wahl die Änderung abzubrechen oder den Artikel einzutragen
                    return CodeScanAction.CustomActionResult.Aborted;
                }
            }

            // Lagerort-Wechsel nötig. Fragen ob gewechselt werden soll.
            var sure = false;


            //Es gibt bereits an einem Lagerort Positionen, welche abgearbeitet werden.
            if (SelectedLagerort != null)
            {
                // Article not kept at the selected Lagerort: ask whether to switch.
                sure = await DialogService.DisplayAlertAsync("Lagerort wechseln?", $"Der aktuelle Lagerort {SelectedLagerort.DisplayName} ist für {result.Artikel.Artikel} nicht hinterlegt.\n\nWollen Sie zu einem der Lagerorte des Artikels wechseln?", "Lagerort wechseln", "Abbrechen");
            }
            //Kein Lagerort war bisher ausgewählt, es wird aber an einem Artikel gearbeitet der mehr als einen Lagerort hat
            else if (Positionen.Where(p => p.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr).Select(p => p.Lagerort.ID).Distinct().Count() > 1 )
            {
                sure = await DialogService.DisplayAlertAsync("Lagerort wechseln?", $"Der Artikel {result.Artikel.Artikel} ist in mehreren Lagerorten vorhanden.\n\nWollen Sie zu einem der Lagerorte des Artikels wechseln?", "Lagerort wechseln", "Abbrechen");
            }
            else
            {
                // No Lagerort selected and the article counted at one Lagerort at most: jump to
                // its first position in Positionen and that Lagerort without asking; with no such
                // position both become null.
                sure = false;
                CurrentPosition = Positionen.Where(p => p.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr).FirstOrDefault();
                SelectedLagerort = CurrentPosition?.LagerortVM;
            }

            if (sure)
            {
                if (!committed2)
                {
                    committed = CurrentPosition != null ? await CommitCurrentPosition() : true;
                    if (!committed)
                    {
                        return CodeScanAction.CustomActionResult.Aborted;
                    }
                }

                // The article and scan are remembered; after a Lagerort is chosen,
                // SelectNextArtikel opens the article there and replays the scan.
                _selectedArtTypNr = result.Artikel.ArtikelTypNr;
                _selectedStrichcodePoco = strichcodePoco;
                _selectedDataMatrixPoco = dataMatrixPoco;

                // false because the current position was already committed above.
                await NavigateToLagerauswahl( false );
            }

            // This branch never counts the scan itself; after a switch the stored scan is replayed
            // by SelectNextArtikel.
            return CodeScanAction.CustomActionResult.Aborted;
        }

        #endregion

        public override bool IsVerfalldatumEingabeSupported()
        {
            return false;
        }

        #region "Footer"

        protected override async Task Verwerfen()
        {
            if (await DialogService.DisplayAlertAsync("Zählliste der permanenten Inventur verwerfen?", "Sind Sie sich sicher, dass sie die Zählliste der permanenten Inventur verwerfen wollen?\n\nDie erfassten Daten werden unwiderruflich gelöscht.", "Verwerfen", "Abbrechen"))
            {
                // A session whose upload failed is backed up through the diagnostics service
                // before it is discarded.
                if(IsNotUploaded)
                    _realmDiagService.BackupPart(_permanenteInventurService.RealmName);

                _permanenteInventurService.CancelSession();
                await base.GoBack();
            }
        }

        protected override async Task Unterbrechen()
        {
            // Achtung, unvollständige Inventur soll bleiben und nicht abgebrochen werden.
            await base.GoBack();
        }

        protected override async Task GoBack()
        {
            // With a failed upload, back only toggles ShouldCancel, which also blocks CanConfirm,
            // and does not leave the page here.
            if (IsNotUploaded)
            {
                if (this.ShouldCancel)
                {
                    this.ShouldCancel = false;
                    this.ConfirmCommand.ChangeCanExecute();
                }
                else
                {
                    this.ShouldCancel = true;
                    this.ConfirmCommand.ChangeCanExecute();
                }
                return;
            }

            // A second back press while ShouldCancel is set undoes it.
            if (this.ShouldCancel)
            {
                this.ShouldCancel = false;
                this.ConfirmCommand.ChangeCanExecute();
                return;
            }

            if (!this.IsEnteringMenge)
            {
                // Nothing counted and nothing being typed: the whole session is cancelled and the
                // page left.
                if ( !Positionen.Any( p => p.IsMengeSet ) )
                {
                    _permanenteInventurService.CancelSession();
                    await base.GoBack();
                    return;
                }
            }

            // Damit nichts neu geladen wird, während der commit läuft
            this.ShouldCancel = true;
            this.ConfirmCommand.ChangeCanExecute();

            await Task.Delay(100);  // Sonst kommt das Ereignis mit TextChanged "" zu spät, wenn der Text per Tastatur gelöscht wird.

            // Commits without constraints; when the position has no amount, _doNotDeletePosition
            // limits its deletion to the Realm and keeps the screen state. On success ShouldCancel
            // stays set and this method does not navigate.
            _doNotDeletePosition = true;
            var committed = await CommitCurrentPosition(false);
            _doNotDeletePosition = false;

            // Wenn der commit nicht möglich ist, können wir nicht back navigieren. Sonst geht die Eingabe verloren
            if (!committed)
            {
                this.ShouldCancel = false;
                this.ConfirmCommand.ChangeCanExecute();
                return;
            }
        }

        protected override async Task Confirm( bool backToStart )
        {
            // Hier noch Rest committen
            var committed = CurrentPosition != null ? await CommitCurrentPosition() : true;

            if (committed)
            {
                var curSession = _permanenteInventurService.CurrentSession;

                // Session entries grouped per article; an article is incomplete when any of its
                // Lagerort entries is uncounted. Example: 10 articles of which 3 have an uncounted
                // entry give 7 complete and 3 incomplete in the message.
                var curList = curSession.Erfassungsliste.GroupBy(p => p.Artikel.ArtikelTypNr);
                var anzahlBestaetigeArtikel = curList.Count();

                var artikelUnvollstaending = curList
                    .Where(artikel => artikel.Any(lagerPos => !lagerPos.IsZaehlung))
                    .Select(p => p.First().Artikel);

                var anzahlUnBestaetigeArtikel = artikelUnvollstaending.Count();


                if (anzahlUnBestaetigeArtikel > 0)
                {
                    var anzahlVollstaendigerBestaetigeArtikel = anzahlBestaetigeArtikel - anzahlUnBestaetigeArtikel;

                    string position;
                    if (anzahlVollstaendigerBestaetigeArtikel == 1)
                        position = $"Bei Übernahme der Inventur werden {anzahlVollstaendigerBestaetigeArtikel} vollständig gezählter Artikel gespeichert";
                    else
                        position = $"Bei Übernahme der Inventur werden {anzahlVollstaendigerBestaetigeArtikel} vollständig gezählte Artikel gespeichert";

                    if (anzahlUnBestaetigeArtikel == 1)
                        position += $" und {anzahlUnBestaetigeArtikel} unvollständig gezählter Artikel verworfen.";                        
                    else
                        position += $" und {anzahlUnBestaetigeArtikel} unvollständig gezählte Artikel verworfen.";


                    var doWork = await DialogService.DisplayAlertAsync("Zählliste übernehmen?", position, "Übernehmen", "Weiterzählen");


                    // Continue counting: reopen the overlay when no Lagerort is selected, or pick
                    // the next article when none is current.
                    if (!doWork)
                    {
                        if (SelectedLagerort == null)
                        {
                            await NavigateToLagerauswahl();
                        }
                        else if (CurrentPosition == null)
                        {
                            SelectNextArtikel();
                        }
                        return;
                    }
                }

                // Scans are ignored from here on while the session is submitted.
                Scanner.Preference = ScannerPreference.Ignore;

                Exception exception = null;
                int infoId = 0;

                try
                {
                    this.LoadingText = "Inventurzählung übertragen";
                    this.IsLoading = true;

                    // Awaiting both tasks together makes the submit take at least SOUND_DELAY_MS.
                    await Task.WhenAll(Task.Delay(SOUND_DELAY_MS), _permanenteInventurService.SubmitSession());

                    await base.Confirm( false );
                }
                catch (AIT2ElementNotFoundException ex)
                {
                    exception = ex;
                    infoId = 1;
                }
                catch (RemoteException ex)
                {
                    exception = ex;
                    infoId = 2;
                }

                switch (infoId)
                {
                    // List missing or changed on the server: back up the local data, discard the
                    // session and leave.
                    case 1:
                        var enfEx = (AIT2ElementNotFoundException)exception;
                        _logger.LogError(enfEx, "Fehler beim Übertragen der Inventurzählung");
                        await DialogService.DisplayAlertAsync("Fehler beim Übertragen der Inventurzählung", "Die Erfassungsliste existiert nicht mehr am Server oder sie wurde verändert und daher wird sie verworfen.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", "Weiter");

                        _realmDiagService.BackupPart(_permanenteInventurService.RealmName);
                        _permanenteInventurService.CancelSession();

                        await base.GoBack();
                        break;

                    // Remote failure: the session is kept and IsNotUploaded set, which changes how
                    // GoBack and Verwerfen behave; the page stays open.
                    case 2:
                        var remoteEx = (RemoteException)exception;
                        _logger.LogError(remoteEx, "Fehler beim Übertragen der Inventurzählung");
                        IsNotUploaded = true;
                        IsLoading = false;
                        await DialogService.DisplayAlertAsync("Fehler beim Übertragen der Inventurzählung", remoteEx.Message, "Weiter");
                        break;
                }
            }
        }

        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
            // While the overlay is open, Up and Down move the highlight and Enter chooses it;
            // Enter with nothing highlighted does nothing and other keys go to the base class.
            if (IsLagerauswahlVisible)
            {
                switch (key)
                {
                    case PhysicalKey.Up:
                        ChangePositionLagerortAuswahl(true);
                        break;
                    case PhysicalKey.Down:
                        ChangePositionLagerortAuswahl(false);
                        break;

                    //Lagerort mit Enter übernehmen
                    case PhysicalKey.Enter:
                        if (this.SelectedLagerortAuswahl == null) break;
                        this.ChooseLagerort.Execute(SelectedLagerortAuswahl);
                        break;

                    default:
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            }
            else
            {
                base.OnPhysicalKeyPressed(key);
            }
        }

        /// <summary>
        /// Moves the highlight one step with wrap-around. Example with four entries: from index 3
        /// Down gives 4, wrapped to 0; from index 0 Up gives -1, wrapped to 3. Without a highlight
        /// Up starts at the last entry and Down at the first; an empty list changes nothing.
        /// </summary>
        private void ChangePositionLagerortAuswahl(bool up)
        {
            var selected = this.SelectedLagerortAuswahl;

            if (Lagerorte.Any())
            {

                int newPosition;

                if (selected != null)
                {
                    if (Lagerorte.Contains(selected))
                    {
                        newPosition = Lagerorte.IndexOf(selected) + (up ? -1 : 1);
                    }
                    else
                    {
                        // A highlighted entry that is not in the list, as after OnAppearing
                        // rebuilt it, is placed by InsertIndex.
                        newPosition = Lagerorte.InsertIndex(selected) + (up ? -1 : 0);//0 da der nächste kontrollierte Wert der hintere ist.
                    }

                    if (newPosition >= this.Lagerorte.Count)
                    {
                        newPosition = 0;
                    }
                    else if (newPosition < 0)
                    {
                        newPosition = this.Lagerorte.Count - 1;
                    }
                }
                else
                {
                    newPosition = up ? Lagerorte.Count - 1 : 0;
                }


                SelectedLagerortAuswahl = Lagerorte[newPosition];
            }
        }
        #endregion

    }

}
