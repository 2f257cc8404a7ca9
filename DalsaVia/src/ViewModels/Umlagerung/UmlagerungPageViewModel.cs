/*
 * Runs a relocation screen: the user first picks a target storage location, then scans articles
 * and sets, for each one, the quantity held by the chosen kind of location (stock or sales).
 * Positions live in a session kept by the relocation service and are written to its Realm database
 * on commit. The session is submitted on confirm and cancelled on discard. Each time the current
 * position changes, UpdateLagerorte fetches per-location stock for the article, or uses a cached
 * copy if that fails, and this feeds the derived names, amounts and previewed new stock and sales
 * amounts. Scans and keypad input are refused while the location picker is visible, and typed
 * quantities are checked against total stock and sales capacity.
 */
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Controls;
using DalsaVia.Dependencies;
using DalsaVia.Helper;
using DalsaVia.Login.Helper;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Printer.Helpers.Module;
using DalsaVia.Resources.Enums;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.Settings;
using DalsaVia.ViewModels.ArtikelList;
using DalsaVia.ViewModels.ArtikelList.Actions;
using DalsaVia.ViewModels.Common;
using BDS.Collections;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Umlagerung
{
    public class UmlagerungPageViewModel : ArtikelListViewModel
    {
        #region Fields

        /// <summary>
        /// Snapshot of the location naming setting used to build the location view models;
        /// OnNavigatedTo compares it with the live setting to decide whether the lists must be
        /// rebuilt.
        /// </summary>
        AIT2LagerortLabelEnum lagerDisplayConfig;

        #region Constants

        private const int MAX_POS = 500;
        private const string DEFAULT_TITLE = "Lagerort auswählen";

        #endregion

        #region Services

        private readonly ILagerOrtService lagerOrtService;
        private readonly IUmlagerungService umlagerungService;
        private readonly ILagerstandService lagerStandService;
        private readonly ISortimentService _sortimentService;

        #endregion

        #region Attributes

        /// <summary>
        /// Keyboard state found when Load ran; Load collapses the keyboard and OnNavigatedFrom
        /// writes this value back to the status service.
        /// </summary>
        private bool keyboardPreviouslyCollapsed;

        /// <summary>
        /// Stock and location flags are set true after a successful stock query and false after a
        /// failed one. A delayed task in UpdateLagerorte also clears them if a new query runs
        /// longer than 2.5 seconds.
        /// </summary>
        private bool _isLagerstandAktuell;
        private bool _isLagerorteAktuell;

        /// <summary>
        /// Starts true so that scans are refused until a target location is chosen; the constructor
        /// hides the picker when the session already has a location.
        /// </summary>
        private bool _isLagerauswahlVisible = true;
        /// <summary>
        /// Location highlighted in the picker list, moved by the arrow keys; it is separate from
        /// the confirmed target in _selectedUmlagerungsOrt.
        /// </summary>
        private LagerortViewModel _selectedLagerortAuswahl;

        private LagerortViewModel _selectedUmlagerungsOrt;

        private List<LagerortViewModel> _lagerOrte;
        private List<UmlagerungGroupViewModel> _groupedLagerorte;

        private List<ButtonViewModel> _buttonsZeitpunkt = new List<ButtonViewModel>();

        #endregion

        #endregion

        #region Constructor

        public UmlagerungPageViewModel(
            ILogger<ArtikelListViewModel> logger,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IDependencyService dependencyService,
            ISettingsService settingsService,
            IStatusService statusService,
            IWifiService wifiService,
            IWareneingangService wareneingangService,
            ISortimentService sortimentService,
            IPermanenteInventurService permanenteInventurService,
            IRealmDiagnosticsService realmDiagService,
            IAppFeatureService appFeatureService,
            ILagerOrtService lagerOrtService,
            IUmlagerungService umlagerungService,
            ILagerstandService lagerStandService)
        : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, wareneingangService, sortimentService, permanenteInventurService, realmDiagService, appFeatureService)
        {
            Lagerorte = new List<LagerortViewModel>();
            Title = "Umlagerung";
            Scanner.Preference = ScannerPreference.Enabled;

            lagerDisplayConfig = SettingsService.LagerortBezeichnung;

            _sortimentService = sortimentService;
            this.lagerOrtService = lagerOrtService;
            this.umlagerungService = umlagerungService;
            this.lagerStandService = lagerStandService;

            Positionen = new System.Collections.ObjectModel.ObservableCollection<ArtikelPositionViewModel>();

            // The handler only reacts to CurrentPosition changes, where it reloads stock data for
            // the new article.
            PropertyChanged += UmlagerungPageViewModel_PropertyChanged;

            // A session that already carries a target location skips the picker and restores that
            // location as the relocation target.
            if (umlagerungService.CurrentSession != null && umlagerungService.CurrentSession.Lagerort != null)
            {
                IsLagerauswahlVisible = false;
                SelectedUmlagerungsOrt = LagerortViewModel.Fill(lagerDisplayConfig, LagerortMapper.ToPoco(umlagerungService.CurrentSession.Lagerort));
            }

            // Picking a location sets both the highlighted and the confirmed target. The location
            // is persisted into the session only when it has none yet.
            ChooseLagerort = new Command<LagerortViewModel>(lagerort =>
            {
                SelectedLagerortAuswahl = lagerort;
                SelectedUmlagerungsOrt = SelectedLagerortAuswahl;

                if (this.umlagerungService.CurrentSession.Lagerort == null)
                {
                    // Assigning a Realm-managed property must happen inside a write transaction.
                    this.umlagerungService.CurrentSession.Realm.Write(() =>
                    {
                        umlagerungService.CurrentSession.Lagerort = new LagerortEntity()
                        {
                            ID = lagerort.ID,
                            Kuerzel = lagerort.Kuerzel,
                            Name = lagerort.Bezeichnung
                        };

                        umlagerungService.CurrentSession.Lagerort.IsVorratsLager = SelectedUmlagerungsOrt.IsVorratsLager;
                    });
                }

                IsLagerauswahlVisible = false;

                // Confirm availability and the header text depend on whether a target is set, so
                // both are refreshed after picking.
                ConfirmCommand.ChangeCanExecute();

                RaisePropertyChanged(nameof(UmlagerungHeader));
            });
        }

        #endregion

        #region ArtikelListViewModel

        /// <summary>
        /// The "is" value shown is the running total; the expected value is the article's locally
        /// stored stock, which UpdateLagerorte corrects from the server answer.
        /// </summary>
        public override int? ArtikelMengeIst => ArtikelMengeGesamt;

        public override int? ArtikelMengeSoll => CurrentPosition?.Artikel?.Lagerstand;

        public override int? ArtikelMengeExtern => CurrentPosition?.Artikel?.InventurGebuchterLagerstand;

        /// <summary>
        /// GoBack sets ShouldCancel on the first back press with positions, and that disables
        /// confirming until it is cleared again.
        /// </summary>
        public override bool CanConfirm => !ShouldCancel;

        public override string MengeLabel => "UML";

        #endregion

        #region Properties

        #region Current Position Props

        public string CurrentPositionVerkaufsLagerKapazitaet => CurrentPosition?.VerkaufsLagerKapazitaet?.ToString();
        /// <summary>
        /// The first location of the current article whose ID matches a sales location in the full
        /// location list; the next property does the same for stock locations.
        /// </summary>
        public LagerortViewModel CurrentPositionVerkaufsLager => CurrentPosition?
            .Lagerorte?.FirstOrDefault(p => VerkaufsLagerList.Any(v => v.ID == p.ID));
        public LagerortViewModel CurrentPositionVorratsLager => CurrentPosition?
            .Lagerorte?.FirstOrDefault(p => VorratsLagerList.Any(v => v.ID == p.ID));

        /// <summary>
        /// Both lists are recomputed on every access from Lagerorte and split on IsVorratsLager.
        /// </summary>
        public List<LagerortViewModel> VerkaufsLagerList => Lagerorte.Where(p => p.IsVorratsLager == false).ToList();
        public List<LagerortViewModel> VorratsLagerList => Lagerorte.Where(p => p.IsVorratsLager == true).ToList();

        public string VorratsLagerName => CurrentPositionVorratsLager?.DisplayName ?? "-";
        public string VerkaufsLagerName => CurrentPositionVerkaufsLager?.DisplayName ?? "-";

        public bool HasVorratsLager => CurrentPositionVorratsLager != null;

        /// <summary>
        /// Null when the article has no stock location, unless the target itself is a stock
        /// location. In that case TryParse of a null amount fails and the result is 0. A
        /// non-numeric DisplayAmount also gives 0.
        /// </summary>
        public int? VorratsLagerAmount => (CurrentPositionVorratsLager?.DisplayAmount == null && SelectedUmlagerungsOrt?.IsVorratsLager != true) ? (int?)null : int.TryParse(CurrentPositionVorratsLager?.DisplayAmount, out var vl) ? vl : 0;
        /// <summary>
        /// Null when the article has no sales location; otherwise the parsed amount, or 0 when
        /// DisplayAmount is not a number.
        /// </summary>
        public int? VerkaufsLagerAmount => CurrentPositionVerkaufsLager?.DisplayAmount == null ? (int?)null : int.TryParse(CurrentPositionVerkaufsLager.DisplayAmount, out var vl) ? vl : 0;

        /// <summary>
        /// Beschränkung aus dynamischem Lagerstand -> Menge = Vorrats + (Verkaufslager - Menge)
        /// </summary>
        public int? NewVorratsLagerAmount => SelectedUmlagerungsOrt != null ? SelectedUmlagerungsOrt.IsVorratsLager ?
                       CurrentPosition?.Menge == VorratsLagerAmount ?
                            CurrentPosition?.Menge
                            : (CurrentPosition?.Menge < VorratsLagerAmount && VorratsLagerAmount - CurrentPosition?.Menge + VerkaufsLagerAmount > CurrentPosition?.VerkaufsLagerKapazitaet) ?
                                CurrentPosition?.Artikel.Lagerstand - CurrentPosition?.VerkaufsLagerKapazitaet
                                : CurrentPosition?.Menge
                        : SelectedUmlagerungsOrt.IsVorratsLager ?
                            CurrentPosition?.Menge
                            : VorratsLagerAmount + (VerkaufsLagerAmount - CurrentPosition?.Menge)
                        : (int?)null;

        /// <summary>
        /// Neue Berechnung -> Menge = Vorrats + Verkauf
        /// Beschränkung: Kapa nicht überschreiben, Vorrats nicht in den negativen Bereich setzen
        /// </summary>
        public int? NewVerkaufsLagerAmount => SelectedUmlagerungsOrt != null ?
                        SelectedUmlagerungsOrt.IsVorratsLager ? VorratsLagerAmount == CurrentPosition?.Menge ?
                                VerkaufsLagerAmount
                                : CurrentPosition?.Menge > VorratsLagerAmount ?
                                    VerkaufsLagerAmount - (CurrentPosition?.Menge - VorratsLagerAmount)
                                    : (VorratsLagerAmount - CurrentPosition?.Menge + VerkaufsLagerAmount) > CurrentPosition?.VerkaufsLagerKapazitaet ?
                                        CurrentPosition?.VerkaufsLagerKapazitaet
                                        : VorratsLagerAmount - CurrentPosition?.Menge + VerkaufsLagerAmount
                            : CurrentPosition?.Menge
                        : (int?)null;

        #endregion

        #region Lagerort Auswahl

        public bool IsLagerauswahlVisible
        {
            get => _isLagerauswahlVisible;
            set => SetProperty(ref _isLagerauswahlVisible, value);
        }

        public bool IsLagerstandAktuell
        {
            get => _isLagerstandAktuell;
            set => SetProperty(ref _isLagerstandAktuell, value);
        }

        public bool IsLagerorteAktuell
        {
            get => _isLagerorteAktuell;
            set => SetProperty(ref _isLagerorteAktuell, value);
        }

        public LagerortViewModel SelectedLagerortAuswahl
        {
            get => _selectedLagerortAuswahl;
            set
            {
                // Only the newly selected location keeps IsSelected, so the picker shows a single
                // highlighted row.
                if (_selectedLagerortAuswahl != null)
                    _selectedLagerortAuswahl.IsSelected = false;

                SetProperty(ref _selectedLagerortAuswahl, value);

                if (_selectedLagerortAuswahl != null)
                    _selectedLagerortAuswahl.IsSelected = true;
            }
        }

        public LagerortViewModel SelectedUmlagerungsOrt
        {
            get => _selectedUmlagerungsOrt;
            set => SetProperty(ref _selectedUmlagerungsOrt, value);
        }

        public Command<LagerortViewModel> ChooseLagerort { get; }
        /// <summary>
        /// Names longer than 18 characters are cut to 16 plus "..", e.g. a 22-character name
        /// becomes 16 characters followed by "..", which is 18 in total.
        /// </summary>
        public string UmlagerungHeader => SelectedUmlagerungsOrt != null ? $"Artikel auf {(SelectedUmlagerungsOrt.Bezeichnung.Length <= 18 ? SelectedUmlagerungsOrt.Bezeichnung : $"{new string(SelectedUmlagerungsOrt.Bezeichnung.Substring(0, 16).Concat("..").ToArray())}")} umlagern" : "Artikel auf - umlagern";
        /// <summary>
        /// The side that does not receive the relocation keeps the article's existing location
        /// name; "?" and "-" stand in when nothing is known.
        /// </summary>
        public string NewVerkaufsLagerKurz => SelectedUmlagerungsOrt != null ? SelectedUmlagerungsOrt.IsVorratsLager ? CurrentPositionVerkaufsLager?.DisplayName ?? "?" : SelectedUmlagerungsOrt.DisplayName : "?";
        public string NewVorratsLagerKurz => SelectedUmlagerungsOrt != null ? !SelectedUmlagerungsOrt.IsVorratsLager ? CurrentPositionVorratsLager?.DisplayName ?? "-" : SelectedUmlagerungsOrt.DisplayName : "-";
        /// <summary>
        /// The setter always raises a change, even for the same list, because OnNavigatedTo
        /// replaces the list to pick up a new naming setting.
        /// </summary>
        public List<LagerortViewModel> Lagerorte
        {
            get => _lagerOrte;
            set
            {
                _lagerOrte = value;
                RaisePropertyChanged();
            }
        }
        public List<UmlagerungGroupViewModel> GroupedLagerorte => _groupedLagerorte;

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Prepares the page on each load: collapses the keyboard, makes sure a session exists,
        /// starts a product range refresh when needed, restores stored positions and builds both
        /// location lists.
        /// </summary>
        protected override async Task Load()
        {
            await base.Load();

            keyboardPreviouslyCollapsed = IsKeyboardCollapsed;
            IsKeyboardCollapsed = true;

            var didCreateSession = false;

            // Later code reads CurrentSession without checks, so one is created here if missing.
            if (umlagerungService.CurrentSession == null)
            {
                umlagerungService.CreateSession();
                didCreateSession = true;
            }

            // Refresh when a new session was opened, when no update has ever succeeded, or when
            // the last success is more than one hour old.
            var needSortimentUpdate = !_sortimentService.LastSuccessfulUpdate.HasValue
                || _sortimentService.LastSuccessfulUpdate.Value.AddHours(1) < DateTime.Now;
            if (didCreateSession || needSortimentUpdate)
            {
                _sortimentService.BeginUpdate();
            }

            var sorted = umlagerungService.CurrentSession.Positionen.Select(p => new ArtikelPositionViewModel(p)).ToList();

            // Ordering relies on the default comparer of ArtikelPositionViewModel.
            Positionen = new System.Collections.ObjectModel.ObservableCollection<ArtikelPositionViewModel>(
                sorted.OrderBy(p => p)
                .ToList());

            // Load and fill Lagerorte
            var lagerorte = await lagerOrtService.GetLagerorteLightPocos();

            // GroupedLagerorte for the picker
            var list = new List<LagerortViewModel>();
            foreach (var item in lagerorte)
            {
                list.Add(LagerortViewModel.Fill(lagerDisplayConfig, item));
            }

            // Picker groups are keyed by LagerTypString and ordered by key; entries inside each
            // group are sorted by DisplayName.
            _groupedLagerorte = list.GroupBy(b => b.LagerTypString).OrderBy(g => (g.Key).ToString()).Select(g => new UmlagerungGroupViewModel(g.OrderBy(b => b.DisplayName), g.Key.ToString())).ToList();
            // The flat list used for arrow-key navigation puts sales locations (false) before
            // stock locations (true), each sorted by DisplayName.
            Lagerorte = list.OrderBy(p => p.IsVorratsLager).ThenBy(p => p.DisplayName).ToList();

            // Preselects the first entry so Enter can confirm at once; the result is null when
            // there are no locations.
            SelectedLagerortAuswahl = Lagerorte.FirstOrDefault();

            RaisePropertyChanged(nameof(SelectedLagerortAuswahl));
            RaisePropertyChanged(nameof(GroupedLagerorte));
            RaisePropertyChanged(nameof(MengeArtikelGesamt));
            RaisePropertyChanged(nameof(MengeGesamt));
            RaisePropertyChanged(nameof(IsKeyboardCollapsed));
        }

        /// <summary>
        /// An absent position counts as valid. The base check always runs with constraints
        /// enforced, whatever the argument, and only a valid position is written to Realm.
        /// </summary>
        public override async Task<bool> CommitCurrentPosition(bool enforceConstraints = true)
        {
            if (CurrentPosition == null)
                return true;

            var valid = await base.CommitCurrentPosition(true);
            if (valid)
                AddOrUpdatePosition(CurrentPosition);

            return valid;
        }

        /// <summary>
        /// Loads per-location stock for the current article and keeps it on CurrentPosition. The
        /// article number is captured first, so an answer that arrives after the user moved to
        /// another article is dropped.
        /// </summary>
        private async Task UpdateLagerorte()
        {
            var artTypNr = CurrentPosition?.Artikel?.ArtikelTypNr;

            // Lagerorte abfragen
            if (artTypNr != null)
            {
                var cts = new CancellationTokenSource();

                // The timer only starts when a flag is currently true. If the query is still
                // running after 2.5 seconds, the flags are cleared on the UI thread. A successful
                // answer cancels the timer first.
                if (IsLagerorteAktuell || IsLagerstandAktuell)
                {
                    var updateStatus = Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            await Task.Delay(2500, cts.Token);

                            void callback() {
                                // Checks again on the main thread, since the query may have
                                // finished or the article changed while the delay ran.
                                if (!cts.IsCancellationRequested && artTypNr == CurrentPosition?.Artikel?.ArtikelTypNr)
                                {
                                    IsLagerorteAktuell = false;
                                    IsLagerstandAktuell = false;
                                }
                            }

                            Device.BeginInvokeOnMainThread(callback);
                        }
                        catch (TaskCanceledException)
                        { }
                    });
                }

                AIT2LagerstaendeLightPocoV2 response = null;

                var failed = false;
                // Only RemoteException is handled here; any other exception leaves the method
                // before the flags or lists are updated.
                try
                {
                    response = await lagerStandService.GetDetailedLagerstand(artTypNr.Value);

                    cts.Cancel();
                }
                catch (RemoteException ex)
                {
                    _logger.LogError(ex, "Fehler beim Abfragen der Lagerorte mit Lagerständen");
                    failed = true;
                }

                // Sicherstellen, dass sich der Artikel nicht geändert hat
                if (artTypNr == CurrentPosition?.Artikel?.ArtikelTypNr)
                {
                    if (!failed)
                    {
                        IsLagerorteAktuell = true;
                        IsLagerstandAktuell = true;

                        var lagerstand = response?.GesamtLagerstand;
                        // Wenn der Lagerstand aus AIT2 anders ist als der lokal gepflegte, direkt korrigieren
                        if (CurrentPosition.Artikel.Lagerstand != lagerstand && lagerstand != null)
                        {
                            umlagerungService.CurrentSession.Realm.Write(() =>
                            {
                                CurrentPosition.Artikel.Lagerstand = lagerstand;
                            });

                            RaisePropertyChanged(nameof(ArtikelMengeExtern));
                        }
                    }
                    else
                    {
                        IsLagerorteAktuell = false;
                        IsLagerstandAktuell = false;

                        // On failure the last stock snapshot cached by the stock service for this
                        // article is used, if there is one.
                        if (lagerStandService.Sortiment.TryGetValue(artTypNr.Value, out var cached))
                            response = cached;
                    }

                    if (response != null)
                    {
                        // Wenn Lagerstände gefunden wurden
                        var sortedLagerorte = response.List.Where(l => !(l.IsAutoCreatedNotRemoved && l.Lagerstand == 0)) // Ausblenden, wenn automatisch erstellt und Lagerstand 0
                            .SelectTuple(l => LagerortViewModel.Fill(_settingsService.LagerortBezeichnung, l, LagerortViewModel.DisplayLagerstand))
                            .OrderByDescending(t => t.Item1.IsDefaultLagerortForArtikel);

                        // With IsAIT, auto-created locations come next, then all entries are
                        // sorted by display name.
                        if (IsAIT)
                            sortedLagerorte = sortedLagerorte.ThenByDescending(t => t.Item1.IsAutoCreatedNotRemoved);

                        CurrentPosition.VerkaufsLagerKapazitaet = response.VerkaufsLagerKapazitaet;

                        // Replacing Lagerorte triggers the Lagerorte case in
                        // CurrentPosition_PropertyChanged, which refreshes the derived names and
                        // amounts.
                        CurrentPosition.Lagerorte = sortedLagerorte
                            .ThenBy(t => t.Item2.DisplayName)
                            .Select(t => t.Item2)
                            .ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Starts Menge at the current amount of the targeted kind, so the preview shows no
        /// movement: with a stock target, Menge equals the stock amount and NewVerkaufsLagerAmount
        /// stays at the sales amount. A missing amount becomes 0.
        /// </summary>
        private void SetMengeToLagerAmount()
        {
            if (SelectedUmlagerungsOrt.IsVorratsLager)
                CurrentPosition.Menge = VorratsLagerAmount ?? 0;
            else
                CurrentPosition.Menge = VerkaufsLagerAmount ?? 0;
        }

        public override async Task OnArtikelScannedFirstTime(ArtikelListViewModel.ArtikelResult artikelResult)
        {
            await base.OnArtikelScannedFirstTime(artikelResult);

            // Stock data must be loaded before SetMengeToLagerAmount, because that method reads
            // amounts derived from CurrentPosition.Lagerorte.
            await UpdateLagerorte();

            SetMengeToLagerAmount();

            if (artikelResult.Artikel?.AusserVerkehr == true)
            {
                PlayWarning();
                await DialogService.DisplayAlertAsync("Außer Verkehr!", $"{artikelResult.Artikel.Artikel} ist außer Verkehr.\n\nBitte bestätigen Sie diese Meldung.", "OK");
            }
        }

        public override async Task OnArtikelScannedAgain(ArtikelResult artikel)
        {
            await base.OnArtikelScannedAgain(artikel);

            // Warns only when another position holds the same article. Setting the flag to false
            // and then true makes sure it changes even if it was already true.
            if (Positionen.Any(p => p.HasSameID(artikel) && p != CurrentPosition))
                _warnings.Add(() =>
                {
                    IsMehrfacherfassung = false;
                    IsMehrfacherfassung = true;
                });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Restores the keyboard state recorded by Load.
            StatusService.IsKeyboardCollapsed = keyboardPreviouslyCollapsed;

            base.OnNavigatedFrom(parameters);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Rebuilds the location view models when the naming setting changed, using new pocos
            // made from each entry's ID, kind, short code and name, and regroups them for the
            // picker.
            if (lagerDisplayConfig != SettingsService.LagerortBezeichnung)
            {
                lagerDisplayConfig = SettingsService.LagerortBezeichnung;

                Lagerorte = Lagerorte.Select(p => LagerortViewModel.Fill(lagerDisplayConfig, new LagerorteLightPocoV3()
                {
                    ID = p.ID,
                    IsVorrat = p.IsVorratsLager,
                    Kuerzel = p.Kuerzel,
                    Name = p.Bezeichnung
                })).ToList();

                _groupedLagerorte = Lagerorte.GroupBy(b => b.LagerTypString).OrderBy(g => g.Key.ToString()).Select(g => new UmlagerungGroupViewModel(g.OrderBy(b => b.DisplayName), g.Key.ToString())).ToList();

                RaisePropertyChanged(nameof(GroupedLagerorte));
            }

            if (parameters.ContainsKey(ParamShouldReloadLager))
            {
                // A missing or unparsable value leaves v false, so no reload happens.
                bool.TryParse(parameters[ParamShouldReloadLager].ToString(), out var v);

                if (v == true)
                    _ = UpdateLagerorte();
            }

            base.OnNavigatedTo(parameters);
        }

        public override async Task<ArtikelResult> FindArtikel(AIT2StrichcodeLightPoco data)
        {
            // Load datasets dependent on artikel type -> online if possible and on status, else from realm
            IReadOnlyList<AIT2ArtikelLightPocoV3> sortiment = null;
            // Shows a loading indicator while the product range is still updating, and uses it as
            // lookup data only when WaitForUpdate reports success.
            if (_sortimentService.IsUpdating)
            {
                LoadingText = "Sortiment laden";
                IsLoading = true;
            }
            if (await _sortimentService.WaitForUpdate())
            {
                sortiment = _sortimentService.Sortiment;
            }

            return await LoadArtikelServer(data, umlagerungService.CurrentSession.Realm, ArtikelResult_Source.Sichtkontrolle, sortiment, null, true);
        }

        public override bool IsVerfalldatumEingabeSupported()
        {
            return false;
        }

        /// <summary>
        /// Removes the stored entity when one with the same ID exists in the session, and always
        /// removes the position from the visible list.
        /// </summary>
        public override void DeletePosition(ArtikelPositionViewModel position)
        {
            var realm = umlagerungService.CurrentSession.Realm;

            realm.Write(() =>
            {
                var dbScan = umlagerungService.CurrentSession.Positionen.Where(p => p.ID == position.ID).SingleOrDefault();

                // Remove from umlagerung session
                if (dbScan != null)
                {
                    realm.Remove(dbScan);
                }
            });

            // Remove from page view
            Positionen.Remove(position);
        }

        #region Scan

        /// <summary>
        /// Runs through the data matrix scan action, then undoes the position if no article was
        /// found. A repeat scan of the current position lowers Menge by one. After that it checks
        /// for a missing stock location and reloads stock data when the position changed.
        /// </summary>
        protected override async void OnDataMatrixCodeScanned(AIT2DataMatrixCodeLightPoco data)
        {
            if (IsLagerauswahlVisible)
            {
                ShowScanError($"Der Scan wurde nicht verarbeitet. Wählen Sie einen Lagerort aus.", MessageLocation.CENTER);

                return;
            }

            IsProcessingScan = true;

            var oldCurrentPosition = CurrentPosition;

            await ExecuteAction(new DataMatrixCodeScanAction(this, data, changedAction: CodeScanAction.ArtikelChangedAction.UpdateAndReorder));

            // A scan of an unknown article leaves a position without an article; it is deleted and
            // the previous position restored, because only articles in the database can be
            // relocated.
            if (CurrentPosition.Artikel == null)
            {
                DeletePosition(CurrentPosition);
                CurrentPosition = oldCurrentPosition;

                await DialogService.DisplayAlertAsync("Artikel nicht gefunden", "Der Artikel wurde nicht in der Datenbank gefunden. Wenn Sie ihn umlagern möchten, pflegen Sie ihn bitte vorher in der Artikelübersicht.", "Bestätigen");

                IsProcessingScan = false;

                return;
            }

            // The same position object before and after the action means the scan hit the current
            // article, and Menge is reduced by one.
            if (oldCurrentPosition == CurrentPosition)
                CurrentPosition.Menge--;

            // This may delete the new position and restore the old one, so the comparison below
            // uses the position as it is after this check.
            await CheckMissingVorratsLager(oldCurrentPosition);

            if (CurrentPosition != null && oldCurrentPosition != CurrentPosition)
            {
                await UpdateLagerorte();
            }

            IsProcessingScan = false;
        }

        /// <summary>
        /// Same flow as the data matrix handler for barcodes, with an extra early exit when no
        /// position is current after the action.
        /// </summary>
        protected override async void OnStrichcodeScanned(AIT2StrichcodeLightPoco data)
        {
            if (IsLagerauswahlVisible)
            {
                ShowScanError($"Der Scan wurde nicht verarbeitet. Wählen Sie einen Lagerort aus.", MessageLocation.CENTER);

                return;
            }

            IsProcessingScan = true;

            var oldCurrentPosition = CurrentPosition;

            await ExecuteAction(new StrichcodeScanAction(this, data, IsVerfalldatumEingabeSupported(), changedAction: CodeScanAction.ArtikelChangedAction.UpdateAndReorder));

            // An expiry-date code scanned while no position is current leaves none.
            if (CurrentPosition == null)
            {
                IsProcessingScan = false;

                return;
            }

            if (CurrentPosition.Artikel == null)
            {
                DeletePosition(CurrentPosition);
                CurrentPosition = oldCurrentPosition;

                await DialogService.DisplayAlertAsync("Artikel nicht gefunden", "Der Artikel wurde nicht in der Datenbank gefunden. Wenn Sie ihn umlagern möchten, pflegen Sie ihn bitte vorher in der Artikelübersicht.", "Bestätigen");

                IsProcessingScan = false;

                return;
            }

            if (oldCurrentPosition == CurrentPosition)
                CurrentPosition.Menge--;

            await CheckMissingVorratsLager(oldCurrentPosition);

            if (CurrentPosition != null && oldCurrentPosition != CurrentPosition)
            {
                await UpdateLagerorte();
            }

            IsProcessingScan = false;
        }
        #endregion

        /// <summary>
        /// Commits any open position, then submits the session while waiting for the sound delay in
        /// parallel. If the submission throws, base Confirm is skipped.
        /// </summary>
        protected override async Task Confirm(bool backToStart)
        {
            var valid = CurrentPosition != null ? await CommitCurrentPosition(true) : true;
            if (valid)
            {
                // Delay gespielten Ton abwarten
                await Task.WhenAll(Task.Delay(SOUND_DELAY_MS), umlagerungService.SubmitSession());

                // Always calls the base with false, whatever backToStart holds.
                await base.Confirm(false);
            }
        }

        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
            // While the picker is open, Up and Down move the highlight and Enter confirms it as
            // the target. Otherwise Enter takes over the current position, and other keys go to
            // the base class.
            if (IsLagerauswahlVisible)
            {
                switch(key)
                {
                    case PhysicalKey.Up:
                        ChangePositionLagerortAuswahl(true);
                        break;
                    case PhysicalKey.Down:
                        ChangePositionLagerortAuswahl(false);
                        break;
                    case PhysicalKey.Enter:
                        if (SelectedLagerortAuswahl != null)
                            ChooseLagerort.Execute(SelectedLagerortAuswahl);
                        break;
                    default:
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            }
            else
            {
                if (key == PhysicalKey.Enter)
                    PositionUebernehmen.Execute(null);
                else
                    base.OnPhysicalKeyPressed(key);
            }
        }

        /// <summary>
        /// Moves the highlight one row and wraps around at both ends. Example: with 5 locations and
        /// the last one highlighted, Down gives index 5, which wraps to 0. With nothing
        /// highlighted, Up picks the last row and Down the first.
        /// </summary>
        private void ChangePositionLagerortAuswahl(bool up)
        {
            var position = SelectedLagerortAuswahl;

            // GroupedLagerorte and Lagerorte are built from the same list, so an empty group list
            // means there is nothing to index.
            if (GroupedLagerorte.Any())
            {
                var delta = up ? -1 : 1;
                int index;

                if (position != null)
                {
                    if (Lagerorte.Contains(position))
                    {
                        index = Lagerorte.IndexOf(position) + delta;
                    }
                    else
                    {
                        index = Lagerorte.InsertIndex(position) + (up ? -1 : 0);
                    }

                    if (index >= Lagerorte.Count)
                    {
                        index = 0;
                    }
                    else if (index < 0)
                    {
                        index = Lagerorte.Count - 1;
                    }
                }
                else
                {
                    index = up ? Lagerorte.Count - 1 : 0;
                }

                SelectedLagerortAuswahl = Lagerorte[index];
            }
        }

        /// <summary>
        /// Typed digits are refused when the article's stock is zero or negative, or when moving to
        /// a sales location while the article has no stock location. A null stock passes this
        /// check, because a null comparison is false.
        /// </summary>
        protected override async Task OnDigitTapped(int d)
        {
            if (CurrentPosition.Artikel.Lagerstand <= 0)
            {
                await DialogService.DisplayAlertAsync("Keine Mengenänderung möglich", $"Weil der aktuelle Lagerstand des Artikels im negativen Bereich liegt, ist keine Änderung der Menge bei der Umlagerung möglich.", "Bestätigen");

                return;
            }

            // Wenn es kein Lager gibt, darf Menge nicht geändert werden.
            if (!SelectedUmlagerungsOrt.IsVorratsLager && CurrentPositionVorratsLager == null)
            {
                await DialogService.DisplayAlertAsync("Keine Mengenänderung möglich", $"Weil für den Artikel kein Vorratslager definiert ist, ist keine Änderung der Menge bei der Umlagerung möglich.", "Bestätigen");

                return;
            }

            // Undo in the following checks reverts to the value that was in place before the
            // digit.
            var previousValue = CurrentPosition.Menge;

            await base.OnDigitTapped(d);

            // The capacity check only runs when the quantity stays within total stock.
            if (!await CheckMengeValid(previousValue))
                return;

            // Weiter geht es beim Capacity check
            await CheckCapacity();
        }

        #region Button commands

        /// <summary>
        /// Relocation cannot be paused, so this skips the GoBack override below and leaves the page
        /// directly.
        /// </summary>
        protected override async Task Unterbrechen()
        {
            // Ausnahme: Bei Umlagerung gibt es keine Unterbrechen-Funktion, daher normale Zurück-Funktionalität aufrufen
            await base.GoBack();
        }

        protected override async Task Verwerfen()
        {
            var answer = await DialogService.DisplayAlertAsync("Umlagerung verwerfen?", "Sind Sie sich sicher, dass Sie die Umlagerung verwerfen wollen?\n\nDie erfassten Daten werden unwiderruflich gelöscht.", "Ja", "Nein");

            if (answer)
            {
                // Positions that were not uploaded are backed up from the session's Realm before
                // the session is cancelled.
                if (IsNotUploaded)
                {
                    _realmDiagService.BackupPart(umlagerungService.RealmName);
                }

                umlagerungService.CancelSession();

                await base.GoBack();
            }
        }
        /// <summary>
        /// Back works in three steps: with positions, the first press commits the current one and
        /// sets ShouldCancel, which blocks confirming; a second press clears it again. With no
        /// positions, the session is cancelled and the page closed.
        /// </summary>
        protected override async Task GoBack()
        {
            if (ShouldCancel)
            {
                ShouldCancel = false;

                ConfirmCommand.ChangeCanExecute();
            }
            else if (!Positionen.Any())
            {
                umlagerungService.CancelSession();

                await base.GoBack();
            }
            else
            {
                var valid = CurrentPosition != null ? await CommitCurrentPosition(false) : true;

                if (valid)
                {
                    ShouldCancel = true;

                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs only for a sales target. If Menge exceeds a known sales capacity, the user can
        /// either raise the capacity to Menge on the server, which is followed by a stock reload,
        /// or undo the last input. Example: capacity 8 and Menge 10 asks for capacity 10.
        /// </summary>
        private async Task CheckCapacity()
        {
            // Check capacity constraint
            // Kapazität gegen die neue Menge im Verkaufslager prüfen, wenn nicht im Vorratslager umlagern
            if (!SelectedUmlagerungsOrt.IsVorratsLager)
            {
                if (CurrentPosition.VerkaufsLagerKapazitaet.HasValue && CurrentPosition.Menge > CurrentPosition.VerkaufsLagerKapazitaet)
                {
                    // Wollen Sie die Kapazität auf diese Menge anpassen? Hinweis: Dazu muss entsprechende Berechtigung bestehen.
                    var setCapacity = await DialogService.DisplayAlertAsync("Kapazität überschritten", "Durch Ihre aktuelle Mengeneingabe würde bei einer Umlagerung die Kapazität des Verkaufslagers überschritten. Wollen Sie fortfahren und die Kapazität automatisch anpassen?", "Ja", "Nein");

                    if (setCapacity)
                    {
                        // Delay gespielten Ton abwarten
                        await Task.WhenAll(
                            Task.Delay(SOUND_DELAY_MS),
                            lagerStandService.ExecuteEditVerkaufsLagerKapazitaet(new ArtikelVerkaufsLagerLightKapazitaetPoco()
                            {
                                ArtikelNr = CurrentPosition.Artikel.ArtikelTypNr.Value,
                                Capacity = CurrentPosition.Menge
                            })
                        );

                        await UpdateLagerorte();
                    }
                    else
                    {
                        // Reset to previous
                        Undo.Execute(null);
                    }
                }
            }
        }

        /// <summary>
        /// Total stock must not change during a relocation, so Menge above the article's total
        /// stock is undone and false returned. Example: stock 12 and Menge 15 is rejected, while
        /// Menge 12 passes.
        /// </summary>
        private async Task<bool> CheckMengeValid(int previousMenge)
        {
            // Check new Menge constraint (not more than Stock overall assuming the valid cases -> Vorrats or Verkaufslager)
            if (CurrentPosition.Artikel.Lagerstand != null && CurrentPosition.Menge > CurrentPosition.Artikel.Lagerstand)
            {
                await DialogService.DisplayAlertAsync("Lagerstand darf nicht geändert werden", $"Der Gesamtlagerstand darf bei der Umlagerung nicht geändert werden. Eine Menge von {CurrentPosition.Artikel.Lagerstand} darf daher nicht überschritten werden.", "Bestätigen");

                Undo.Execute(null);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Zeigt eine Meldung an, wenn der Artikel noch keine Vorratslager besitzt, es aber auf ein Vorratslager gebucht werden würde.
        /// </summary>
        private async Task CheckMissingVorratsLager(ArtikelPositionViewModel previousPosition)
        {
            // Counts positions of this article with Menge 0. Once SetMengeToLagerAmount has run
            // for a stock target without any stock location, VorratsLagerAmount is 0, so Menge is
            // 0 and exactly one such position matches.
            if (!CurrentPosition.IsUnknownArtikel)
            {
                // Wenn Doppeleingabe gefunden -> kein Vorratslager zugewiesen
                var deleted = Positionen.Count(p => p.Artikel.ArtikelTypNr == CurrentPosition.Artikel.ArtikelTypNr && p.Menge == 0) == 1;

                // Wenn nicht doppelt, dann ist ein Vorratslager nicht vorhanden
                if (SelectedUmlagerungsOrt.IsVorratsLager && CurrentPositionVorratsLager == null && deleted)
                {
                    // Warning: No Vorratsplatz found
                    var @continue = await DialogService.DisplayAlertAsync("Kein Vorratslager vorhanden", $"Dieser Artikel hat kein Vorratslager. Durch eine Umlagerung wird der gewählte Ziellagerort zum neuen Vorratslager.", "Fortfahren", "Abbrechen");
                    // Cancelling drops the new position and returns to the previous one.
                    if (!@continue)
                    {
                        DeletePosition(CurrentPosition);

                        CurrentPosition = previousPosition;
                    }
                }
            }
        }

        /// <summary>
        /// This handler is async void, so the derived amounts are raised only after the stock
        /// reload has finished.
        /// </summary>
        private async void UmlagerungPageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CurrentPosition):
                    await UpdateLagerorte();

                    RaisePropertyChanged(nameof(NewVerkaufsLagerAmount));
                    RaisePropertyChanged(nameof(NewVorratsLagerAmount));
                    RaisePropertyChanged(nameof(HasVorratsLager));
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Lagerorte changes refresh every value derived from the article's locations. Menge
        /// changes refresh only the two previewed new amounts.
        /// </summary>
        protected override void CurrentPosition_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.CurrentPosition_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(CurrentPosition.Lagerorte):
                    RaisePropertyChanged(nameof(VerkaufsLagerName));
                    RaisePropertyChanged(nameof(VorratsLagerName));
                    RaisePropertyChanged(nameof(VerkaufsLagerAmount));
                    RaisePropertyChanged(nameof(VorratsLagerAmount));
                    RaisePropertyChanged(nameof(NewVorratsLagerKurz));
                    RaisePropertyChanged(nameof(NewVerkaufsLagerKurz));
                    RaisePropertyChanged(nameof(CurrentPositionVerkaufsLagerKapazitaet));
                    break;
                case nameof(CurrentPosition.Menge):
                    RaisePropertyChanged(nameof(NewVerkaufsLagerAmount));
                    RaisePropertyChanged(nameof(NewVorratsLagerAmount));
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Upserts the position by ID in a single Realm write. Scans are cleared and rebuilt from
        /// ScannedCodes, so repeated commits mirror the current scan list instead of appending
        /// duplicates.
        /// </summary>
        private void AddOrUpdatePosition(ArtikelPositionViewModel position)
        {
            var realm = umlagerungService.CurrentSession.Realm;

            realm.Write(() =>
            {
                // Fetch current db object
                var pos = realm.Find<UmlagerungPositionEntity>(position.ID);

                // If the object doesn't exist create it
                if (pos == null)
                {
                    pos = new UmlagerungPositionEntity()
                    {
                        ID = position.ID
                    };

                    umlagerungService.CurrentSession.Positionen.Add(pos);
                }

                // Fill properties
                pos.Timestamp = position.Timestamp.ToDateTimeOffset();
                pos.Artikel = position.Artikel;
                pos.Strichcode = position.Strichcode?.ToEntity();
                pos.Menge = position.Menge;

                pos.Scans.Clear();

                foreach (var scan in position.ScannedCodes)
                {
                    pos.Scans.Add(new ArtikelScanEntity()
                    {
                        Strichcode = scan.Strichcode?.ToEntity(),
                        DataMatrixCode = scan.DataMatrixCode?.ToEntity(),
                        Anzahl = scan.Anzahl,
                        TimestampLastScan = scan.TimestampLastScan.ToDateTimeOffset()
                    });
                }
            });
        }

        #endregion
    }
}
