/*
 * Runs the restocking list ("Nachräumen") over a session that nachraeumListeService persists in a
 * Realm database, one source Lagerort at a time. OnNavigatingTo creates the session from incoming
 * positions if none exists. Load then needs that session: it builds the Lagerort choice list,
 * restores already taken positions and fills orderedPositionen. After the user picks a Lagerort,
 * SelectNextArtikel walks that Lagerort's open positions in ArtikelTypNr order, and scans or digit
 * input set each quantity. CommitCurrentPosition writes the result back to the session, and
 * Confirm or the dialog buttons submit it. Positionen, GroupedPositionen, SelectedLagerort and
 * lagerstandMap are shared state that most methods read and update.
 */
using AIT2;
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Dependencies;
using DalsaVia.Helper;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Resources.Enums;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.ArtikelList;
using DalsaVia.ViewModels.ArtikelList.Actions;
using DalsaVia.ViewModels.Common;
using DalsaVia.ViewModels.Sichtkontrolle.Data;
using BDS.Collections;
using Microsoft.Extensions.Logging;
using Polly;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Sichtkontrolle
{
    /// <summary>
    /// Builds on ArtikelListViewModel and overrides its scan, commit, delete, confirm and
    /// navigation hooks. Positionen holds the position view models in use, and
    /// Positionen_CollectionChanged mirrors it into GroupedPositionen, keyed by Lagerort ID.
    /// </summary>
    public class SichtkontrolleNachraeumlisteViewModel : ArtikelListViewModel
    {
        /// <summary>
        /// OnNavigatingTo expects an IEnumerable&lt;ArtikelPositionViewModel&gt; under this key; a
        /// value of any other type is only logged.
        /// </summary>
        public const string ParamKeyNachraeumListeArtikel = "nachraeumListeArtikel";

        private readonly ISortimentService sortimentService;
        private readonly INachraeumlisteService nachraeumListeService;
        private readonly ILagerOrtService lagerortService;
        private readonly ILagerstandService lagerstandService;

        /// <summary>
        /// Written together with the two scan fields below when the user agrees to change Lagerort
        /// after scanning an article that has no position at the selected one.
        /// </summary>
        private int? _selectedArtTypNr;
        /// <summary>
        /// Distinct articles of all session positions, rebuilt in Load; FindArtikel searches it
        /// before asking the remote service.
        /// </summary>
        private List<ArtikelEntity> _artikel;
        private AIT2StrichcodeLightPoco _selectedStrichcodePoco;
        private AIT2DataMatrixCodeLightPoco _selectedDataMatrixPoco;
        /// <summary>
        /// Maps each source Lagerort ID to the quantity still open there, summed over its untaken
        /// positions; UpdateLagerstandMap rebuilds it, and the Lagerort view models show it as
        /// their display amount.
        /// </summary>
        private Dictionary<string, int> lagerstandMap = new Dictionary<string, int>();
        /// <summary>
        /// Snapshot of the Lagerort label setting; OnAppearing compares it with the current setting
        /// to detect a change and rebuild display names.
        /// </summary>
        private AIT2LagerortLabelEnum lagerDisplayConfig;
        /// <summary>
        /// All session positions sorted by ArtikelTypNr; SelectNextArtikel takes candidates from it
        /// in this order, and DeletePosition moves a reset position to its end.
        /// </summary>
        private List<NachraeumListePositionEntity> orderedPositionen;
        /// <summary>
        /// Set by ExecutePositionUebernehmen and cleared by a tap on a position;
        /// CommitCurrentPosition advances to the next article only while it is true.
        /// </summary>
        private bool shouldSelectNextArtikel;
        private ButtonViewModel _restBehaltenButton;
        private ButtonViewModel _restVerwerfenButton;
        private ButtonViewModel _cancelButton;
        /// <summary>
        /// Raw flag; the public getter also requires other Lagerorte with open positions.
        /// </summary>
        private bool _isLagerortAuswahlVisible;
        private bool _showConfirmDialog;
        private ObservableCollection<NachraeumListeArtikelGroup> _groupedPositionen;
        private List<NachraeumListeLagerortGroup> _lagerorte;
        private LagerortViewModel _selectedLagerort;

        /// <summary>
        /// Passes the shared services to the base class and keeps the four it uses itself. The
        /// PropertyChanged handler is attached before any property is set, so later changes to
        /// CurrentPosition update the Lagerort state.
        /// </summary>
        public SichtkontrolleNachraeumlisteViewModel(ILogger<SichtkontrollePageViewModel> logger,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IDependencyService dependencyService,
            ISettingsService settingsService,
            IStatusService statusService,
            IWifiService wifiService,
            IWareneingangService wareneingangService,
            ISortimentService sortimentService,
            IRealmDiagnosticsService realmDiagService,
            IPermanenteInventurService permanenteInventurService,
            IAppFeatureService appFeatureService,
            INachraeumlisteService nachraeumListeService,
            ILagerOrtService lagerortService,
            ILagerstandService lagerstandService)
            : base(logger, navigationService, dialogService, dependencyService,
                  settingsService, statusService, wifiService, wareneingangService, sortimentService, permanenteInventurService, realmDiagService, appFeatureService)
        {
            Title = "Nachräumen";
            // Stored here so OnAppearing can later tell whether the setting changed while another
            // page was shown.
            this.lagerDisplayConfig = SettingsService.LagerortBezeichnung;
            this.Scanner.Preference = PageViewModelBase.ScannerPreference.Enabled;
            this.sortimentService = sortimentService;
            this.nachraeumListeService = nachraeumListeService;
            this.lagerortService = lagerortService;
            this.lagerstandService = lagerstandService;
            Positionen = new ObservableCollection<ArtikelPositionViewModel>();
            GroupedPositionen = new ObservableCollection<NachraeumListeArtikelGroup>();
            // The handler keeps SelectedLagerort in line with CurrentPosition and refreshes
            // dependent properties and ConfirmCommand.
            PropertyChanged += SichtkontrolleNachraeumlisteViewModel_PropertyChanged;
            // The choice list starts visible, but the getter still hides it until
            // RemainingLagerorteCount is above zero.
            IsLagerortAuswahlVisible = true;

            // Called with the Lagerort the user picks in the choice list.
            StarteNachraeumen = new Command<LagerortViewModel>(ExecuteStartNachraeumen);

            // Used by the confirm dialog that Confirm opens while untaken positions remain; it
            // closes the dialog and submits with resetPartially set to true.
            RestBehaltenButton = new ButtonViewModel()
            {
                Command = new Command(async () =>
                {
                    ShowConfirmDialog = false;
                    await SubmitNachraeumListe(true);
                }),
                IsSelected = false,
            };

            // Same as RestBehaltenButton, but submits with resetPartially left at false.
            RestVerwerfenButton = new ButtonViewModel()
            {
                Command = new Command(async () =>
                {
                    ShowConfirmDialog = false;
                    await SubmitNachraeumListe();
                }),
                IsSelected = false,
            };

            // Only closes the dialog, so nothing is submitted; it is the one dialog button created
            // with IsSelected true.
            CancelButton = new ButtonViewModel()
            {
                Command = new Command(() =>
                {
                    ShowConfirmDialog = false;
                }),
                IsSelected = true,
            };

            // Lets the user leave the current Lagerort. It refuses when no other Lagerort has open
            // positions. Otherwise it drops the current position's view model without committing
            // it, clears the selection and reopens the choice list.
            ChangeLagerort = new Command(async () =>
            {
                // RemainingLagerorteCount already leaves out the selected Lagerort, so zero means
                // no other Lagerort has open work.
                if (RemainingLagerorteCount < 1)
                {
                    await DialogService.DisplayAlertAsync("Keine Lagerorte mehr übrig",
                        "Es gibt keine weiteren Lagerorte mehr zum Abarbeiten.",
                        "Bestätigen");
                    return;
                }

                // This removal must happen while SelectedLagerort is still set.
                // Positionen_CollectionChanged ignores changes once it is null, and the view model
                // would then stay in GroupedPositionen.
                if (Positionen.Contains(CurrentPosition))
                    Positionen.Remove(CurrentPosition);

                ClosePositionMenu.Execute(null);
                SelectedLagerort = null;
                CurrentPosition = null;
                NavigateToLagerortAuswahl();
            });
        }

        #region Properties

        /// <summary>
        /// Always zero here.
        /// </summary>
        public override int? ArtikelMengeExtern => 0;

        public override int? ArtikelMengeIst => CurrentPosition?.Menge;

        /// <summary>
        /// Matches by ArtikelTypNr only, so an article that has positions at several Lagerorte
        /// shows the MengeNachraeumen of the first one in the session.
        /// </summary>
        public override int? ArtikelMengeSoll
        {
            get
            {
                var session = nachraeumListeService.CurrentSession;
                return session?.NachraeumPositionen.FirstOrDefault(p => p.Artikel.ArtikelTypNr == CurrentPosition?.Artikel.ArtikelTypNr)?.MengeNachraeumen;
            }
        }

        public override string MengeLabel => "NRL";

        /// <summary>
        /// Kept in step by the PropertyChanged handler whenever CurrentPosition changes.
        /// </summary>
        public bool CanSubmitPosition => CurrentPosition != null;

        /// <summary>
        /// The private setter does not notify, so NavigateToLagerortAuswahl raises the change by
        /// hand; the shown code only ever sets it to true.
        /// </summary>
        public bool IsAtLeastOneFinished { get; private set; }

        public ButtonViewModel RestBehaltenButton
        {
            get => _restBehaltenButton;
            set => SetProperty(ref _restBehaltenButton, value);
        }

        public ButtonViewModel RestVerwerfenButton
        {
            get => _restVerwerfenButton;
            set => SetProperty(ref _restVerwerfenButton, value);
        }

        public ButtonViewModel CancelButton
        {
            get => _cancelButton;
            set => SetProperty(ref _cancelButton, value);
        }

        public Command StarteNachraeumen { get; }

        /// <summary>
        /// Counts the distinct source Lagerort IDs that still have an untaken position, not
        /// counting the selected one. Example: open A and B at L1, open C at L2, taken D at L3.
        /// With L1 selected the result is 1 (only L2); with nothing selected it is 2.
        /// </summary>
        public int RemainingLagerorteCount
        {
            get
            {
                var session = nachraeumListeService.CurrentSession;
                return session != null
                    ? session.NachraeumPositionen
                        .Where(p => !p.IsUebernommen
                                    && p.SourceLagerort.ID != SelectedLagerort?.ID)
                        .Select(p => p.SourceLagerort.ID)
                        .Distinct()
                        .Count()
                    : 0;
            }
        }

        public string CurrentListeLagerortDisplayName => SelectedLagerort?.DisplayName;

        /// <summary>
        /// The setter raises the change even when the value is unchanged, which callers rely on
        /// because the getter also depends on RemainingLagerorteCount.
        /// </summary>
        public bool IsLagerortAuswahlVisible
        {
            get => _isLagerortAuswahlVisible && RemainingLagerorteCount > 0;
            set
            {
                _isLagerortAuswahlVisible = value;
                RaisePropertyChanged(nameof(IsLagerortAuswahlVisible));
            }
        }

        /// <summary>
        /// Confirm sets this while untaken positions remain; each of the three dialog buttons
        /// clears it.
        /// </summary>
        public bool ShowConfirmDialog
        {
            get => _showConfirmDialog;
            set
            {
                SetProperty(ref _showConfirmDialog, value);
            }
        }

        public override bool CanConfirm => true;

        /// <summary>
        /// True only when nothing is current and the count is complete.
        /// </summary>
        public bool IsZaehlungVollstaendigAndCurrentPositionEmpty => CurrentPosition == null && IsZaehlungVollstaendig;

        /// <summary>
        /// Enumerable.All returns true on an empty sequence, so a session without positions counts
        /// as complete.
        /// </summary>
        public bool IsZaehlungVollstaendig => nachraeumListeService.CurrentSession != null
                    && nachraeumListeService.CurrentSession.NachraeumPositionen.All(p => p.IsUebernommen);

        public int TotalPositionenAmount => nachraeumListeService.CurrentSession?.NachraeumPositionen.Count ?? 0;

        /// <summary>
        /// Number of session positions with IsUebernommen set; its callers raise the change after
        /// each write.
        /// </summary>
        public int CurrentPositionenErfasstCount => nachraeumListeService.CurrentSession?.NachraeumPositionen.Count(p => p.IsUebernommen) ?? 0;

        public ObservableCollection<NachraeumListeArtikelGroup> GroupedPositionen
        {
            get => _groupedPositionen;
            set => SetProperty(ref _groupedPositionen, value);
        }

        public List<NachraeumListeLagerortGroup> Lagerorte
        {
            get => _lagerorte;
            set => SetProperty(ref _lagerorte, value);
        }

        /// <summary>
        /// RemainingLagerorteCount and the display name both depend on the selection, so their
        /// changes are raised with it.
        /// </summary>
        public LagerortViewModel SelectedLagerort
        {
            get => _selectedLagerort;
            set
            {
                SetProperty(ref _selectedLagerort, value);
                RaisePropertyChanged(nameof(RemainingLagerorteCount));
                RaisePropertyChanged(nameof(CurrentListeLagerortDisplayName));
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Resets the matching session entity to untaken with MengeErfasst 0, drops the view model
        /// and updates the counter. SingleOrDefault throws if two entities share the ID.
        /// </summary>
        public override void DeletePosition(ArtikelPositionViewModel position)
        {
            NachraeumListePositionEntity pos = nachraeumListeService.CurrentSession.NachraeumPositionen.Where(p => p.ID == position.ID).SingleOrDefault();
            nachraeumListeService.CurrentSession.Realm.Write(() =>
                {
                    if (pos != null)
                    {
                        // Resetting both fields makes the position count as open again in
                        // RemainingLagerorteCount, lagerstandMap and SelectNextArtikel.
                        pos.IsUebernommen = false;
                        pos.MengeErfasst = 0;
                    }
                });
            // Cleared first so the removal below does not leave CurrentPosition pointing at a view
            // model that is no longer listed.
            if (position == this.CurrentPosition)
                this.CurrentPosition = null;

            Positionen.Remove(position);
            orderedPositionen.Remove(pos);
            // SelectNextArtikel skips articles already in Positionen, so this one becomes
            // selectable again but comes last among the open positions of its Lagerort.
            orderedPositionen.Add(pos);//add the deleted position at the end so we dont immediately select it again
            RaisePropertyChanged(nameof(CurrentPositionenErfasstCount));
        }

        /// <summary>
        /// Picks the next open article of the selected Lagerort, or opens the choice list when none
        /// is left there.
        /// </summary>
        public override void SelectCurrentPositionAfterDelete()
        {
            SelectNextArtikel();
        }

        /// <summary>
        /// Blocks skipping or deleting when the current article is the last open one at its
        /// Lagerort. Example: L1 has open A and B and A is current; count is 1 and the base action
        /// runs. With only A left, count is 0 and the alert shows.
        /// </summary>
        public override void LoeschenButtonExecute()
        {
            int count = nachraeumListeService.CurrentSession.NachraeumPositionen.Count(p =>
                           p.SourceLagerort.ID == CurrentPosition.Lagerort.ID
                           && !p.IsUebernommen
                           && p.Artikel.ArtikelTypNr != CurrentPosition.Artikel.ArtikelTypNr);
            // Matched by ArtikelTypNr across all Lagerorte; First throws if the session has no
            // such position.
            var currentArtikelVm = nachraeumListeService.CurrentSession.NachraeumPositionen.First(p =>
                                       p.Artikel.ArtikelTypNr == CurrentPosition.Artikel.ArtikelTypNr);
            if (count == 0 && !currentArtikelVm.IsUebernommen)
            {
                // The alert is not awaited, so the position menu closes while the message is still
                // shown.
                _ = DialogService.DisplayAlertAsync("Letzter Artikel für gewählten Lagerort",
                   "Der aktuelle Artikel ist der letzte für den aktuell gewählten Lagerort. "
                   + "Ein "
                   + $"{LoeschenButtonLabel}"
                   + " ist in diesem Fall daher nicht möglich.",
                       "Bestätigen");
                ClosePositionMenu.Execute(null);
                return;
            }
            base.LoeschenButtonExecute();

        }

        /// <summary>
        /// Ignores scans until a Lagerort is chosen and the choice list is closed. A pending typed
        /// quantity is committed first. The scan action then passes the found article to
        /// OnArtikelScanned, and afterwards the sales-store capacity of the resulting position is
        /// refreshed.
        /// </summary>
        protected override async void OnStrichcodeScanned(AIT2StrichcodeLightPoco data)
        {
            //Lagerort not set yet or selecting new lagerort
            if (SelectedLagerort == null || IsLagerortAuswahlVisible)
            {
                ShowScanError("Der Scan wurde nicht verarbeitet. Wählen Sie einen Lagerort aus.", MessageLocation.CENTER);
                return;
            }

            // The PropertyChanged handler re-evaluates ConfirmCommand whenever this flag changes,
            // both here and when it is cleared at the end.
            IsProcessingScan = true;

            // user is scanning for a new artikel
            if (IsEnteringMenge)
            {
                //Save menge only if its > 0
                CommitMengeAction nextAction = new CommitMengeAction(this, true);
                // Runs before the scan action so the typed quantity is stored on the previous
                // position before CurrentPosition can change.
                await ExecuteAction(nextAction);
            }

            // With ArtikelChangedAction.Custom, the callback decides what happens with the found
            // article, and its CustomActionResult tells the action whether the position changed.
            await ExecuteAction(new StrichcodeScanAction(this, data, IsVerfalldatumEingabeSupported(), CodeScanAction.ArtikelChangedAction.Custom,
                async result =>
                {
                    return await OnArtikelScanned(result, data, null);
                }, true));

            if (CurrentPosition?.Artikel != null)
            {
                // ArtikelTypNr.Value throws if the number is null; the stored capacity is the
                // limit OnDigitTapped enforces.
                var lagerstaende = await lagerstandService.GetDetailedLagerstand(CurrentPosition.Artikel.ArtikelTypNr.Value);
                CurrentPosition.VerkaufsLagerKapazitaet = lagerstaende.VerkaufsLagerKapazitaet;
            }

            IsProcessingScan = false;
        }

        /// <summary>
        /// Handles only QR codes the base helper recognises as PZN, re-wrapped as a CDCode25
        /// barcode; other QR codes are ignored without a message. The async void handler is started
        /// without being awaited.
        /// </summary>
        protected override void OnQrCodeScanned(string data)
        {
            var result = _barcodeScanner_CheckQrPZNFormat(data, out bool qrIsPzn);
            if (qrIsPzn)
                OnStrichcodeScanned(new AIT2StrichcodeLightPoco() { Code = result, Typ = AIT2StrichcodeEnum.CDCode25 });
        }

        /// <summary>
        /// Follows the same steps as OnStrichcodeScanned, but hands the data matrix code to
        /// OnArtikelScanned instead of a barcode.
        /// </summary>
        protected override async void OnDataMatrixCodeScanned(AIT2DataMatrixCodeLightPoco data)
        {
            if (SelectedLagerort == null || IsLagerortAuswahlVisible)
            {
                ShowScanError("Der Scan wurde nicht verarbeitet. Wählen Sie einen Lagerort aus.", MessageLocation.CENTER);
                return;
            }

            IsProcessingScan = true;

            if (IsEnteringMenge)
            {
                //Save menge only if its > 0
                CommitMengeAction nextAction = new CommitMengeAction(this, true);
                await ExecuteAction(nextAction);
            }

            await ExecuteAction(new DataMatrixCodeScanAction(this, data, CodeScanAction.ArtikelChangedAction.Custom,
                async result =>
                {
                    return await OnArtikelScanned(result, null, data);
                }, true));

            if (CurrentPosition?.Artikel != null)
            {
                var lagerstaende = await lagerstandService.GetDetailedLagerstand(CurrentPosition.Artikel.ArtikelTypNr.Value);
                CurrentPosition.VerkaufsLagerKapazitaet = lagerstaende.VerkaufsLagerKapazitaet;
            }

            IsProcessingScan = false;
        }

        /// <summary>
        /// Also passed to StrichcodeScanAction, so no expiry date is asked for while restocking.
        /// </summary>
        public override bool IsVerfalldatumEingabeSupported() => false;

        /// <summary>
        /// Looks in the session's articles first. Otherwise it asks the sortiment service and
        /// offers to add the first remote match after the user confirms. A null result means
        /// nothing is added. A RemoteException is logged and reported as missing WLAN; other
        /// exceptions propagate.
        /// </summary>
        public override async Task<ArtikelListViewModel.ArtikelResult> FindArtikel(AIT2StrichcodeLightPoco data)
        {
            var artikelAusListe = Helper.Helper.FindArtikelByStrichcode(_artikel, data);

            if (artikelAusListe != null)
            {
                // No source-position data is passed for articles that are already in the list.
                return new ArtikelListViewModel.ArtikelResult(artikelAusListe, null, ArtikelResult_Source.Nachraeumliste);
            }
            else
            {
                AIT2ArtikelLightPocoV3 artikelPoco = null;
                bool error = false;
                try
                {
                    LoadingText = "Artikel nachschlagen";
                    IsLoading = true;
                    var liste = await sortimentService.FindByStrichcode(data);
                    artikelPoco = liste?.FirstOrDefault();
                }
                catch (RemoteException ex)
                {
                    error = true;
                    _logger.LogError(ex, $"Fehler beim Abfragen des unbekannten Codes: {data.Code} (Typ: {data.Typ})");
                }
                finally
                {
                    // Runs even when the lookup throws, so the loading overlay is always removed.
                    IsLoading = false;
                }

                if (artikelPoco == null)
                {
                    // The error flag picks the message: an unknown code when the service answered,
                    // missing WLAN when it threw.
                    if (!error)
                    {
                        await DialogService.DisplayAlertAsync("Unbekannter Code",
                            $"Der gescannte Code ist keinem Artikel zugeordnet. "
                            + $"Lernen Sie den Code in der Warenwirtschaft an.\n\n"
                            + $"Sie können die Menge gegebenenfalls auch manuell über die Tastatur erfassen.",
                        "Weiter");
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Kein WLAN",
                            $"Der gescannte Code ist keinem Artikel in der Nachräumliste zugeordnet und aktuell ist kein WLAN verfügbar. "
                            + $"Lernen Sie den Code u.U. in der Warenwirtschaft an.\n\n"
                            + $"Sie können die Menge gegebenenfalls auch manuell über die Tastatur erfassen.",
                       "Weiter");
                    }
                    return null;

                }
                else if (await DialogService.DisplayAlertAsync("Artikel nicht in liste",
                          $"{artikelPoco.Artikel} ist nicht in der aktuellen Nachräumliste.\n\nWollen Sie diesen Artikel dennoch übernehmen?", "Ja", "Nein"))
                {
                        
                    var artikelEntity = artikelPoco.ToEntity(); //in this case we dont want to set IsStrichcodeKlaerungNoetig
                    // Articles from outside the list get the "Löschen" label; SelectNextArtikel
                    // sets "Überspringen" for list positions.
                    LoeschenButtonLabel = "Löschen";
                    return new ArtikelListViewModel.ArtikelResult(artikelEntity, null, ArtikelResult_Source.Nachraeumliste);
                }
            }
            return null;
        }

        /// <summary>
        /// When the Lagerort label setting changed since the last snapshot, it rebuilds the display
        /// of the choice list and of the grouped positions. It assumes Lagerorte was already filled
        /// by Load.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            if (lagerDisplayConfig != SettingsService.LagerortBezeichnung)
            {
                lagerDisplayConfig = SettingsService.LagerortBezeichnung;
                foreach (var group in Lagerorte)
                {
                    // Only the first entry of each group is removed, rebuilt with the new label
                    // mode and appended again, keeping its ID, type, short code, name and display
                    // amount.
                    var lager = group.First();
                    group.Remove(lager);
                    lager = LagerortViewModel.Fill(lagerDisplayConfig,
                                                   new LagerorteLightPocoV3()
                                                   {
                                                       ID = lager.ID,
                                                       IsVorrat = lager.IsVorratsLager,
                                                       Kuerzel = lager.Kuerzel,
                                                       Name = lager.Bezeichnung
                                                   },
                                                   p => p.ToString(),
                                                   Convert.ToInt32(lager.DisplayAmount));
                    group.Add(lager);
                }

                foreach (var group in GroupedPositionen)
                {
                    var artikel = group.First();
                    // The group name is taken from the first position's Lagerort, since all
                    // positions in a group share that Lagerort ID.
                    group.Name = LagerortViewModel.Fill(lagerDisplayConfig, artikel.Lagerort).DisplayName;
                    foreach (var posVM in group)
                    {
                        posVM.LagerortVM = LagerortViewModel.Fill(lagerDisplayConfig, posVM.Lagerort);
                    }
                }
            }
        }
        /// <summary>
        /// Takes the positions handed over under ParamKeyNachraeumListeArtikel. It creates a
        /// session from them only when none is active, then adds them to Positionen either way.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.ContainsKey(ParamKeyNachraeumListeArtikel))
            {
                IEnumerable<ArtikelPositionViewModel> incomingArtikelCollection = parameters[ParamKeyNachraeumListeArtikel] as IEnumerable<ArtikelPositionViewModel>;

                if (incomingArtikelCollection != null)
                {
                    if (nachraeumListeService.CurrentSession == null)//no session active -> Start new session
                    {
                        var informationen = new List<NachraeumListeInformation>();
                        foreach (var position in incomingArtikelCollection)
                        {
                            // First throws when a position has no non-Vorrat Lagerort; the Vorrat
                            // Lagerort is optional and becomes null if missing.
                            var startLager = position.Lagerorte.First(l => !l.IsVorratsLager);
                            var destLager = position.Lagerorte.FirstOrDefault(l => l.IsVorratsLager);
                            informationen.Add(new NachraeumListeInformation(startLager, destLager, position.Artikel.ToPoco(), position.Menge));
                        }

                        // An existing session is kept as it is: incoming positions are then not
                        // added to it, only to Positionen.
                        nachraeumListeService.CreateSession(informationen);
                    }

                    // Load later replaces Positionen with a new collection built from the session.
                    Positionen.AddRange(incomingArtikelCollection);
                }

                // Only reached when the key is present but its value is not an
                // IEnumerable<ArtikelPositionViewModel>.
                if (incomingArtikelCollection == null)
                    _logger.LogError("Der Parameter {0} konnte nicht in den Typ IEnumerable gecasted werden da er den Typ {1} hatte.", ParamKeyNachraeumListeArtikel, parameters[ParamKeyNachraeumListeArtikel].GetType());
            }
        }

        /// <summary>
        /// Returns true when nothing is current. A position with neither typed input nor a set
        /// quantity is deleted instead of committed. Otherwise the base commit runs; on success the
        /// entity with the view model's ID is updated in one Realm write. In both outcomes the list
        /// advances when shouldSelectNextArtikel is set.
        /// </summary>
        public override async Task<bool> CommitCurrentPosition(bool enforceConstraints = true)
        {
            if (CurrentPosition != null)
            {
                if (IsEnteringMenge || CurrentPosition.IsMengeSet)
                {
                    var currentPositionCommited = await base.CommitCurrentPosition(enforceConstraints);
                    if (currentPositionCommited)
                    {
                        var realm = nachraeumListeService.CurrentSession.Realm;
                        realm.Write(() =>
                        {
                            var vm = CurrentPosition;
                            // Looks up the entity by primary key and throws when it is missing,
                            // for example if the view model was built for a position that is not
                            // in the session.
                            var position = realm.Find<NachraeumListePositionEntity>(vm.ID);
                            if (position == null)
                                throw new Exception("Position wurde in der Nachräumliste nicht gefunden.");
                            position.ID = vm.ID;
                            position.SourceLagerort = vm.Lagerort;
                            position.Artikel = vm.Artikel;
                            position.MengeErfasst = vm.Menge;
                            position.IsUebernommen = true;
                            // Cleared first so committing the same position again replaces the
                            // stored scans instead of adding duplicates.
                            position.Scans.Clear();
                            foreach (var scan in vm.ScannedCodes)
                            {
                                position.Scans.Add(new ArtikelScanEntity()
                                {
                                    Strichcode = scan.Strichcode?.ToEntity(),
                                    DataMatrixCode = scan.DataMatrixCode?.ToEntity(),
                                    Anzahl = scan.Anzahl,
                                    TimestampLastScan = scan.TimestampLastScan.ToDateTimeOffset()
                                });
                            }
                        });
                        // Raised by hand because the count is derived from the session and sends
                        // no notification of its own.
                        RaisePropertyChanged(nameof(CurrentPositionenErfasstCount));

                        if (shouldSelectNextArtikel)
                            SelectNextArtikel();

                        return true;
                    }
                    else
                    {
                        // The list still advances after a failed commit when auto-advance is on,
                        // and the caller receives false.
                        if (shouldSelectNextArtikel)
                            SelectNextArtikel();

                        return false;
                    }
                }
                else
                    DeletePosition(CurrentPosition);                          // keine Menge und nichts gescannt => CurrentPosition löschen
            }
            return true;
        }

        /// <summary>
        /// A position the user tapped should stay selected after its commit, so auto-advance is
        /// switched off before the base handler runs.
        /// </summary>
        protected override void ArtikelPositionTapped_Execute(ArtikelPositionViewModel position)
        {
            shouldSelectNextArtikel = false;
            base.ArtikelPositionTapped_Execute(position);
        }

        /// <summary>
        /// Needs an active session. It refreshes sales-store stock, then builds the choice list
        /// from the source Lagerorte of open positions. It restores taken positions as view models
        /// and groups them, and finally selects the next article if a Lagerort is already chosen.
        /// </summary>
        protected override async Task Load()
        {
            await base.Load();

            // Makes one service call and one Realm write per position, one after another.
            await UpdateLagerstaende();
            var distinctEntities = nachraeumListeService.CurrentSession.NachraeumPositionen
                                  .Where(p => !p.IsUebernommen)
                                  .Select(p => p.SourceLagerort);

            orderedPositionen = nachraeumListeService.CurrentSession.NachraeumPositionen.OrderBy(p => p.Artikel.ArtikelTypNr).ToList();
            // Must run before UpdateLagerorte enumerates the lazy query below, which reads
            // lagerstandMap for each Lagerort ID; the map holds an entry for every source
            // Lagerort, so the lookup finds one.
            UpdateLagerstandMap();
            // Yields one view model per open position, so a Lagerort can appear several times;
            // UpdateLagerorte removes the duplicates.
            var distinctLocations = distinctEntities.Select(p => LagerortViewModel.Fill(lagerDisplayConfig, p.ToPoco(), c => c.ToString(), lagerstandMap[p.ID]));

            UpdateLagerorte(distinctLocations);

            // Only taken positions are restored; open ones are created one by one later by
            // SelectNextArtikel.
            Positionen = new ObservableCollection<ArtikelPositionViewModel>();
            var foundArtikels = nachraeumListeService.CurrentSession.NachraeumPositionen.Where(p => p.IsUebernommen).Select(p => new ArtikelPositionViewModel(p)).ToList();
            // Positionen_CollectionChanged ignores changes while SelectedLagerort is null, so the
            // loop below groups the restored positions explicitly under their own Lagerort.
            Positionen.AddRange(foundArtikels);
            _artikel = nachraeumListeService.CurrentSession.NachraeumPositionen.Select(p => p.Artikel).Distinct().ToList();

            foreach (var artikel in foundArtikels)
            {
                // Each restored position gets a group for its own Lagerort, and its Menge is
                // passed as display amount and is reapplied when above zero.
                AddGroupedPosition(artikel, LagerortViewModel.Fill(lagerDisplayConfig, artikel.Lagerort, p => p.ToString(), artikel.Menge), artikel.Menge);
            }

            RaisePropertyChanged(nameof(IsLagerortAuswahlVisible));
            RaisePropertyChanged(nameof(CurrentPositionenErfasstCount));
            RaisePropertyChanged(nameof(TotalPositionenAmount));

            // Returns at once while no Lagerort is selected, so on a first load the user picks one
            // from Lagerorte.
            SelectNextArtikel();
        }

        /// <summary>
        /// Toggles the cancel mode of the header. A second back press leaves cancel mode and, if
        /// nothing is current, selects the next article. Otherwise it commits the current position
        /// without enforcing constraints and enters cancel mode only when that succeeds.
        /// </summary>
        protected override async Task GoBack()
        {
            if (ShouldCancel)
            {
                ShouldCancel = false;
                // Re-evaluated after every change of ShouldCancel so the confirm button's state
                // follows the mode.
                ConfirmCommand.ChangeCanExecute();
                if (CurrentPosition == null)
                {
                    SelectNextArtikel();
                }
            }
            else
            {
                Boolean commitSuccess =
                    CurrentPosition != null ?
                    await CommitCurrentPosition(enforceConstraints: false)
                    : true;

                if (commitSuccess) // User could have used the physical back button or there is an existing position => show cancel button in header
                {
                    ShouldCancel = true;
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Returns to the root page without cancelling or submitting the session, so the recorded
        /// data stays in CurrentSession.
        /// </summary>
        protected override async Task Unterbrechen()
        {
            await base.GoBackToRoot();
        }

        /// <summary>
        /// After the user confirms, it backs up the session's Realm part if the completed list was
        /// not uploaded, cancels the session and returns to the root page.
        /// </summary>
        protected override async Task Verwerfen()
        {
            if (await DialogService.DisplayAlertAsync("Nachräumliste verwerfen?",
                "Sind Sie sich sicher, dass Sie die Nachräumliste verwerfen wollen?\n\nDie erfassten Daten werden unwiderruflich gelöscht.",
                "Ja", "Nein"))
            {
                // IsNotUploaded is set by SelectNextArtikel once every position is taken.
                if (IsNotUploaded)
                    _realmDiagService.BackupPart(nachraeumListeService.RealmName);
                nachraeumListeService.CancelSession();
                await GoBackToRoot();
            }
        }

        #region Helper
        /// <summary>
        /// Chooses what comes after a commit, skip or Lagerort choice; it does nothing without a
        /// selected Lagerort. Example: ordered A (L1, in Positionen), B (L1), C (L2) with L1
        /// selected gives B. Once B is in Positionen, no candidate is left and the choice list
        /// opens, unless all positions are taken.
        /// </summary>
        private void SelectNextArtikel()
        {
            if (SelectedLagerort == null)
                return;

            //sets the next artikel as current
            var currentSession = nachraeumListeService.CurrentSession;
            // An article is skipped once any view model with its ArtikelTypNr is in Positionen,
            // whatever Lagerort that view model belongs to.
            var pos = orderedPositionen
                      .Where(p =>
                      p.SourceLagerort.ID == SelectedLagerort.ID
                      && !Positionen.Any(a => a.Artikel.ArtikelTypNr == p.Artikel.ArtikelTypNr))
                      .FirstOrDefault();
            // Checked before the candidate so that finishing the last position ends the list
            // instead of opening the choice list.
            if (nachraeumListeService.CurrentSession.NachraeumPositionen.All(p => p.IsUebernommen))
            {
                IsNotUploaded = true;
                CurrentPosition = null;
            }
            else if (pos == null)
            {
                NavigateToLagerortAuswahl();
            }
            else
            {
                // A fresh view model starts at quantity 0 with no scans, whatever the entity
                // already holds.
                var vm = new ArtikelPositionViewModel(pos);
                vm.Menge = 0;
                vm.ScannedCodes.Clear();
                LoeschenButtonLabel = "Überspringen";
                // Adding to Positionen also puts the view model into the selected Lagerort's group
                // via Positionen_CollectionChanged.
                Positionen.Add(vm);
                CurrentPosition = vm;
                // Built after CurrentPosition is set so the label follows the current label mode.
                CurrentPosition.LagerortVM = LagerortViewModel.Fill(lagerDisplayConfig, CurrentPosition.Lagerort);
            }
        }

        /// <summary>
        /// Called from the choice list. The selection is set before SelectNextArtikel, which needs
        /// it, and the list is hidden so scans are accepted again.
        /// </summary>
        private void ExecuteStartNachraeumen(LagerortViewModel selectedItem)
        {
            SelectedLagerort = selectedItem;
            IsLagerortAuswahlVisible = false;
            SelectNextArtikel();
        }

        /// <summary>
        /// Keeps GroupedPositionen in step with Positionen. It does nothing, including the base
        /// handling, while no Lagerort is selected. Removed items leave the group with their
        /// Lagerort ID, and an empty group is dropped. Added items at the selected Lagerort go to
        /// its group; others get a Lagerort view model showing their Menge.
        /// </summary>
        protected override void Positionen_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedLagerort == null)
                return;

            base.Positionen_CollectionChanged(sender, e);

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<ArtikelPositionViewModel>())
                {
                    // FirstOrDefault returns null when no group has the item's Lagerort ID.
                    var group = GroupedPositionen.FirstOrDefault(n => n.Id == item.Lagerort.ID);
                    group.Remove(item);
                    if (group.Count == 0)
                    {
                        GroupedPositionen.Remove(group);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<ArtikelPositionViewModel>())
                {
                    // Null makes AddGroupedPosition fall back to SelectedLagerort for both the
                    // group lookup and a new group's name.
                    LagerortViewModel lagerort = (item.Lagerort.ID != SelectedLagerort.ID ?
                                                  LagerortViewModel.Fill(lagerDisplayConfig,
                                                                         item.Lagerort,
                                                                         p => p.ToString(),
                                                                         item.Menge)
                                                  : null);
                    AddGroupedPosition(item, lagerort);
                }
            }

            // Completion depends on which positions are taken, so both flags are raised after
            // every change.
            RaisePropertyChanged(nameof(IsZaehlungVollstaendig));
            RaisePropertyChanged(nameof(IsZaehlungVollstaendigAndCurrentPositionEmpty));
        }

        /// <summary>
        /// Adds the view model to the group for lagerort, or for SelectedLagerort when lagerort is
        /// null, creating the group if needed. A menge above zero overwrites the view model's
        /// Menge; the default 0 leaves it unchanged.
        /// </summary>
        private void AddGroupedPosition(ArtikelPositionViewModel artikel, LagerortViewModel lagerort = null, int menge = 0)
        {
            var group = GroupedPositionen.FirstOrDefault(n => n.Id == (lagerort?.ID ?? SelectedLagerort.ID));
            if (group == null)
            {
                var lagerVM = lagerort ?? SelectedLagerort;
                group = new NachraeumListeArtikelGroup(new ObservableCollection<ArtikelPositionViewModel>(), lagerVM.DisplayName, lagerVM.ID);
                if (menge > 0)
                    artikel.Menge = menge;

                // Only when a new group is created, a view model without a Lagerort gets the
                // source Lagerort of the first session position whose source matches lagerort.
                if (artikel.Lagerort == null)
                    artikel.Lagerort = nachraeumListeService.CurrentSession.NachraeumPositionen.FirstOrDefault(p => p.SourceLagerort.ID == lagerort?.ID)?.SourceLagerort;

                group.Add(artikel);
                GroupedPositionen.Add(group);
            }
            else
            {
                if (menge > 0)
                    artikel.Menge = menge;
                group.Add(artikel);
            }
        }

        /// <summary>
        /// Marks the session position with the current ArtikelTypNr as taken and sets IsMengeSet.
        /// That makes CommitCurrentPosition take the commit path even without typed input, and
        /// auto-advance is switched on before the commit.
        /// </summary>
        protected override async Task ExecutePositionUebernehmen()
        {
            var artikel = nachraeumListeService.CurrentSession.NachraeumPositionen.FirstOrDefault(p => p.Artikel.ArtikelTypNr == CurrentPosition.Artikel.ArtikelTypNr);
            CurrentPosition.IsMengeSet = true;
            nachraeumListeService.CurrentSession.Realm.Write(() =>
            {
                artikel.IsUebernommen = true;
                RaisePropertyChanged(nameof(CurrentPositionenErfasstCount));
            });

            shouldSelectNextArtikel = true;
            await CommitCurrentPosition();
        }

        /// <summary>
        /// Commits the current position with constraints. If any position is still untaken it shows
        /// the confirm dialog and stops, leaving the submit to the dialog buttons; otherwise it
        /// submits without resetPartially.
        /// </summary>
        protected override async Task Confirm(bool backToStart = false)
        {
            var commitSuccess =
                CurrentPosition != null ?
                await CommitCurrentPosition()
                : true;

            if (commitSuccess)
            {
                if (nachraeumListeService.CurrentSession.NachraeumPositionen.Any(p => !p.IsUebernommen))
                {
                    ShowConfirmDialog = true;
                }

                // Also returns when the dialog was already open from an earlier call.
                if (ShowConfirmDialog)
                    return;

                await SubmitNachraeumListe();
            }
        }

        /// <summary>
        /// Applies the digit through the base class, then checks two limits: the article's total
        /// Lagerstand and the capacity of the sales store. On either failure the input is undone.
        /// Example: capacity 12 and a Menge that becomes 15 shows the capacity alert and runs Undo.
        /// </summary>
        protected override async Task OnDigitTapped(int d)
        {
            int previousValue = this.CurrentPosition.Menge;
            await base.OnDigitTapped(d);
            // CheckMengeValid has already shown its alert and run Undo when it returns false.
            if (!await CheckMengeValid(previousValue))
            {
                return;
            }

            if (CurrentPosition.VerkaufsLagerKapazitaet < CurrentPosition.Menge)
            {
                await DialogService.DisplayAlertAsync("Kapazität überschritten",
                    string.Format("Durch Ihre Eingabe würde die Kapazität des Verkaufslagers von {0} überschritten werden.", CurrentPosition.VerkaufsLagerKapazitaet),
                    "Bestätigen");
                Undo.Execute(null);
            }
        }

        /// <summary>
        /// Rejects a Menge above Artikel.Lagerstand with an alert and runs Undo itself, so callers
        /// only need to stop.
        /// </summary>
        private async Task<bool> CheckMengeValid(int previousMenge)
        {
            // Artikelmenge nicht beachten/überschreiten, falls Artikelmenge noch nicht vorher geladen wurde
            if (CurrentPosition.Artikel.Lagerstand != null && CurrentPosition.Menge > CurrentPosition.Artikel.Lagerstand)
            {
                await DialogService.DisplayAlertAsync("Lagerstand darf nicht geändert werden",
                    "Der Gesamtlagerstand darf beim Nachräumen nicht geändert werden. " +
                    $"Eine Menge von {CurrentPosition.Artikel.Lagerstand} darf daher nicht überschritten werden.",
                    "Bestätigen");
                Undo.Execute(null);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The delay and the session submit run concurrently and both must finish. If SubmitSession
        /// throws, WhenAll rethrows and base.Confirm is not reached.
        /// </summary>
        private async Task SubmitNachraeumListe(bool resetPartially = false)
        {
            // Wait for Vibration
            await Task.WhenAll(Task.Delay(SOUND_DELAY_MS), nachraeumListeService.SubmitSession(resetPartially));

            // Confirm in the base class with true, called only after the submit succeeded.
            await base.Confirm(true);
        }

        /// <summary>
        /// Recomputes properties that depend on the changed one. A new CurrentPosition at another
        /// Lagerort also becomes the selected Lagerort, which is how a tapped or scanned position
        /// from elsewhere switches the active Lagerort.
        /// </summary>
        private void SichtkontrolleNachraeumlisteViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ArtikelMengeGesamt):
                    RaisePropertyChanged(nameof(ArtikelMengeIst));
                    break;
                case nameof(CurrentPosition):
                    {
                        if (CurrentPosition != null && (SelectedLagerort == null || SelectedLagerort.ID != CurrentPosition.Lagerort.ID))
                        {
                            // Only when the Lagerort IDs differ; the position's Menge is used as
                            // the display amount.
                            SelectedLagerort = LagerortViewModel.Fill(lagerDisplayConfig, CurrentPosition.Lagerort, p => p.ToString(), CurrentPosition.Menge);
                        }
                        RaisePropertyChanged(nameof(CanSubmitPosition));
                        ConfirmCommand.ChangeCanExecute();
                        RaisePropertyChanged(nameof(IsZaehlungVollstaendig));
                        RaisePropertyChanged(nameof(IsZaehlungVollstaendigAndCurrentPositionEmpty));
                        RaisePropertyChanged(nameof(SelectedLagerort));
                        RaisePropertyChanged(nameof(RemainingLagerorteCount));
                        break;
                    }
                // Both flags affect whether ConfirmCommand may run, so its state is re-evaluated
                // on either change.
                case nameof(IsEnteringMenge):
                case nameof(IsProcessingScan):
                    ConfirmCommand.ChangeCanExecute();
                    break;
            }
        }

        /// <summary>
        /// Stores for every position the stock of the first non-Vorrat entry the service returns;
        /// First throws when that entry is missing.
        /// </summary>
        private async Task UpdateLagerstaende()
        {
            foreach (var item in nachraeumListeService.CurrentSession.NachraeumPositionen)
            {
                var lagerstand = await lagerstandService.GetDetailedLagerstand(item.Artikel.ArtikelTypNr.Value);
                nachraeumListeService.CurrentSession.Realm.Write(() =>
                {
                    item.CurrentVerkaufsLagerstand = lagerstand.List.First(p => !p.Lagerort.IsVorrat).Lagerstand;
                });
            }
        }

        /// <summary>
        /// Rebuilds lagerstandMap from the session. Every source Lagerort gets an entry, even if
        /// all its positions are taken. Example for L1: open with MengeNachraeumen 10 and
        /// MengeErfasst 3 adds 7; open with 2 and 5 adds 0 instead of -3; a taken one adds 0; L1
        /// maps to 7.
        /// </summary>
        private void UpdateLagerstandMap()
        {
            lagerstandMap.Clear();
            foreach (var item in nachraeumListeService.CurrentSession.NachraeumPositionen)
            {
                int diff = !item.IsUebernommen ? (item.MengeNachraeumen - item.MengeErfasst) : 0;

                int max = diff < 0 ? 0 : diff;

                if (lagerstandMap.ContainsKey(item.SourceLagerort.ID))
                    lagerstandMap[item.SourceLagerort.ID] += max;
                else
                    lagerstandMap.Add(item.SourceLagerort.ID, max);
            }

            // Raised so the choice list refreshes the amounts its entries show.
            RaisePropertyChanged(nameof(Lagerorte));
        }

        /// <summary>
        /// Removes duplicate Lagerorte with KeyEqComparer, groups them by LagerTypString in
        /// descending key order, and sorts each group by Bezeichnung.
        /// </summary>
        private void UpdateLagerorte(IEnumerable<LagerortViewModel> lagerorte)
        {
            Lagerorte = lagerorte
                       .Distinct(LagerortViewModel.KeyEqComparer)
                       .GroupBy(p => p.LagerTypString)
                       .OrderByDescending(g => g.Key)
                       .Select(g => new NachraeumListeLagerortGroup(g.OrderBy(b => b.Bezeichnung), g.Key.ToString()))
                       .ToList();
        }

        /// <summary>
        /// Shows the Lagerort choice again with current amounts. Only Lagerorte already in the list
        /// and still holding untaken positions are kept, so the list can only shrink from what Load
        /// built.
        /// </summary>
        private void NavigateToLagerortAuswahl()
        {
            UpdateLagerstandMap();
            var lagerortIDs = nachraeumListeService.CurrentSession.NachraeumPositionen
                                .Where(p => !p.IsUebernommen)
                                .Select(p => p.SourceLagerort.ID);
            var distinctEntities = Lagerorte
                                    .SelectMany(p => p)
                                    .Where(p => lagerortIDs.Any(l => l == p.ID));
            UpdateLagerorte(distinctEntities);
            // Each group refreshes its entries' display amounts from the rebuilt map.
            Lagerorte.ForEach(p => p.ChangeDisplayAmount(lagerstandMap));
            IsLagerortAuswahlVisible = true;
            IsAtLeastOneFinished = true;
            RaisePropertyChanged(nameof(Lagerorte));
            RaisePropertyChanged(nameof(IsAtLeastOneFinished));
        }

        /// <summary>
        /// Decides what a scan of a known article does, in three cases. Without any session
        /// position it creates a new taken position. With a position at the selected Lagerort it
        /// increments or starts that one. Otherwise it offers to change Lagerort. The returned
        /// CustomActionResult tells the scan action whether CurrentPosition moved.
        /// </summary>
        private async Task<CodeScanAction.CustomActionResult> OnArtikelScanned(ArtikelListViewModel.ArtikelResult result, AIT2StrichcodeLightPoco strichcodePoco, AIT2DataMatrixCodeLightPoco dataMatrixPoco)
        {
            var session = nachraeumListeService.CurrentSession;
            var artikelpositionen = session.NachraeumPositionen.Where(e => e.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr);
            // Artikelpositionen is a lazy query, so each use re-reads the session.
            bool hasPositionAtSelectedLagerort = SelectedLagerort != null && artikelpositionen.Where(e => e.SourceLagerort.ID == SelectedLagerort.ID).Any();

            //NoPositionForArtikelFound
            if (!artikelpositionen.Any())
            {
                // The sales-store entry becomes the destination, and the Vorrat entry the source
                // if one exists. Example: entries V (sales) and R (Vorrat) give source R and
                // destination V; only V gives V for both.
                var artikelbestand = await lagerstandService.GetDetailedLagerstand(result.Artikel.ArtikelTypNr.Value);
                var destinationLager = artikelbestand.List.First(p => !p.Lagerort.IsVorrat);
                var sourceLager = artikelbestand.List.FirstOrDefault(p => p.Lagerort.IsVorrat) ?? destinationLager;

                // An existing Lagerort entity is reused so the new position references the stored
                // object; otherwise one is created and added first.
                var sourceLagerEntity = nachraeumListeService.CurrentSession.Realm.Find<LagerortEntity>(sourceLager.Lagerort.ID);
                if (sourceLagerEntity == null)
                {
                    sourceLagerEntity = new LagerortEntity()
                    {
                        ID = sourceLager.Lagerort.ID,
                        IsVorratsLager = sourceLager.Lagerort.IsVorrat,
                        Kuerzel = sourceLager.Lagerort.Kuerzel,
                        Name = sourceLager.Lagerort.Name,
                    };
                    nachraeumListeService.CurrentSession.Realm.Write(() =>
                    {
                        nachraeumListeService.CurrentSession.Realm.Add(sourceLagerEntity);
                    });
                }

                var destLagerEntity = nachraeumListeService.CurrentSession.Realm.Find<LagerortEntity>(destinationLager.Lagerort.ID);
                // Starts as taken with MengeErfasst 1 and MengeNachraeumen 0, so it adds nothing
                // to the open quantity in lagerstandMap.
                var nachraeumPosition = new NachraeumListePositionEntity()
                {
                    Artikel = result.Artikel,
                    ID = Guid.NewGuid().ToString(),
                    IsUebernommen = true,
                    SourceLagerort = sourceLagerEntity ?? sourceLager.Lagerort.ToEntity(),
                    CurrentVerkaufsLagerstand = destinationLager.Lagerstand,
                    DestinationLagerort = destLagerEntity ?? destinationLager.Lagerort.ToEntity(),
                    MengeErfasst = 1,
                    MengeNachraeumen = 0
                };
                nachraeumListeService.CurrentSession.Realm.Write(() =>
                {
                    nachraeumListeService.CurrentSession.NachraeumPositionen.Add(nachraeumPosition);
                });
                var posVM = new ArtikelPositionViewModel(nachraeumPosition);

                posVM.ScannedCodes.Clear();
                posVM.Menge = 1;
                // Added before the commit below, so the new view model is already grouped under
                // its Lagerort.
                Positionen.Add(posVM);
                // Commits the previous CurrentPosition, which is still set at this point, before
                // the new position becomes current.
                await CommitCurrentPosition();
                CurrentPosition = posVM;
                CurrentPosition.LagerortVM = LagerortViewModel.Fill(lagerDisplayConfig, CurrentPosition.Lagerort.ToPoco());
                RaisePropertyChanged(nameof(CurrentPositionenErfasstCount));
                RaisePropertyChanged(nameof(TotalPositionenAmount));
                return CodeScanAction.CustomActionResult.ChangedToPosition;
            }
            else if (hasPositionAtSelectedLagerort) //NoPositionForLocationFound
            {
                // A failed commit leaves the current position in place and returns Aborted,
                // without opening the choice list.
                var committed = CurrentPosition != null ? await CommitCurrentPosition() : true;

                if (committed)
                {
                    var position = Positionen.FirstOrDefault(p => p.Lagerort.ID == SelectedLagerort.ID && p.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr);
                    if (position != null)
                    {
                        // Math.Pow(10, 4) - 1 is 9999, so repeated scans stop increasing the
                        // quantity at 9999.
                        if (position.Menge < Math.Pow(10, 4) - 1)
                            position.Menge++;
                        CurrentPosition = position;
                        CurrentPosition.LagerortVM = LagerortViewModel.Fill(lagerDisplayConfig, CurrentPosition.Lagerort);
                        return CodeScanAction.CustomActionResult.ChangedToPosition;
                    }

                    var entity = session.NachraeumPositionen.Where(p => p.SourceLagerort.ID == SelectedLagerort.ID && p.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr)
                                    .FirstOrDefault();
                    if (entity != null)
                    {
                        // No view model exists yet for this Lagerort and article, so one is built
                        // from the entity and starts at 1 for this scan.
                        var posVM = new ArtikelPositionViewModel(entity);
                        posVM.ScannedCodes.Clear();
                        posVM.Menge = 1;
                        Positionen.Add(posVM);
                        CurrentPosition = posVM;
                        CurrentPosition.LagerortVM = LagerortViewModel.Fill(lagerDisplayConfig, CurrentPosition.Lagerort);
                        return CodeScanAction.CustomActionResult.ChangedToPosition;
                    }

                    //Should not be able to happen
                    return CodeScanAction.CustomActionResult.Aborted;
                }

                // Lagerort wählen wird nicht ausgelöst da currentposition nicht gespeichert wird 
                return CodeScanAction.CustomActionResult.Aborted;
            }
            else  //NeedToChangeLocation  Artikel is available at the selectedlagerort
            {
                // Remembers whether the pending input was already committed, so the confirm path
                // below does not commit it a second time.
                var committed = false;
                if (IsEnteringMenge ||
                    (CurrentPosition != null && CurrentPosition.IsMengeSet))
                {
                    var currentPositionCommited = CurrentPosition != null ? await CommitCurrentPosition() : true;
                    if (currentPositionCommited)
                    {
                        committed = true;
                    }
                    else
                    {
                        //This should never happen
                        return CodeScanAction.CustomActionResult.Aborted;
                    }
                }

                bool navigateToLagerortWahl;
                // The message names the selected Lagerort when there is one; otherwise the user is
                // asked only if the article appears at more than one Lagerort in Positionen.
                if (SelectedLagerort != null)
                {
                    navigateToLagerortWahl = await DialogService.DisplayAlertAsync("Lagerort wechseln?",
                        $"Der aktuelle Lagerort {SelectedLagerort.DisplayName} ist für {result.Artikel.Artikel} nicht hinterlegt.\n\nWollen Sie zu einem der Lagerorte des Artikels wechseln?",
                        "Lagerort wechseln",
                        "Abbrechen");
                }
                else if (Positionen.Where(p => p.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr).Select(p => p.Lagerort.ID).Distinct().Count() > 1)
                {
                    navigateToLagerortWahl = await DialogService.DisplayAlertAsync("Lagerort wechseln?",
                        $"Der Artikel {result.Artikel.Artikel} ist in mehreren Lagerorten vorhanden.\n\nWollen Sie zu einem der Lagerorte des Artikels wechseln?",
                        "Lagerort wechseln",
                        "Abbrechen");
                }
                else
                {
                    navigateToLagerortWahl = false;
                    // With a single candidate the view switches straight to that position and its
                    // Lagerort without asking.
                    CurrentPosition = Positionen.FirstOrDefault(p => p.Artikel.ArtikelTypNr == result.Artikel.ArtikelTypNr);
                    CurrentPosition.LagerortVM = LagerortViewModel.Fill(lagerDisplayConfig, CurrentPosition.Lagerort);
                    // Set after CurrentPosition, so it overrides the Lagerort the PropertyChanged
                    // handler may already have chosen.
                    SelectedLagerort = CurrentPosition?.LagerortVM;
                }

                if (navigateToLagerortWahl)
                {
                    if (!committed)
                    {
                        var currentPositionCommited = CurrentPosition != null ? await CommitCurrentPosition() : true;
                        if (!currentPositionCommited)
                        {
                            //This should never happen
                            return CodeScanAction.CustomActionResult.Aborted;
                        }
                    }

                    // The scanned article and codes are stored before the choice list opens.
                    _selectedArtTypNr = result.Artikel.ArtikelTypNr;
                    _selectedStrichcodePoco = strichcodePoco;
                    _selectedDataMatrixPoco = dataMatrixPoco;
                    NavigateToLagerortAuswahl();
                }
                // This branch always returns Aborted, even after switching directly to an existing
                // position.
                return CodeScanAction.CustomActionResult.Aborted;
            }
        }
        #endregion

        #endregion
    }
}
