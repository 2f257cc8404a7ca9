/*
 * Runs the visual-check screen ("Sichtkontrolle"), where scanned articles become positions that
 * are kept in a session Realm owned by ISichtkontrolleService. A storage-area picker (Lager,
 * Sichtwahl, Freiwahl) must be confirmed before any scan is processed, and the chosen area is
 * checked against each scanned article's drug type. Whenever the current position changes, its
 * storage locations, total stock and sales-stock capacity are reloaded from ILagerstandService,
 * with cancellation so that a stale result cannot overwrite a newer one. Entered quantities are
 * limited by that stock and capacity. On confirm, positions with a quantity and an article are
 * passed to the NachraeumListePage, and the session is then submitted.
 */
using AIT2;
using AIT2.Poco.Light;
using BDS.Collections;
using VelviTix.Data;
using DalsaVia.Dependencies;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services;
using DalsaVia.ViewModels.ArtikelList;
using DalsaVia.ViewModels.ArtikelList.Actions;
using DalsaVia.ViewModels.Common;
using DalsaVia.Views.Abstractions;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using static DalsaVia.Helper.Helper;


namespace DalsaVia.ViewModels.Sichtkontrolle
{
    public class SichtkontrollePageViewModel : ArtikelListViewModel, IPositionBezeichnungViewModel, IArtikelKennzeichenViewModel
    {
        /// <summary>
        /// Upper limit for the number of positions in the list; Positionen_CollectionChanged1
        /// removes the first entry once the count goes above it.
        /// </summary>
        private const int MAX_POS = 500;
        private readonly ISortimentService _sortimentService;
        private readonly ILagerstandService _lagerstandService;
        /// <summary>
        /// Belongs to the most recent UpdateLagerorte call; cancelling it marks that call's timer
        /// and result as outdated.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly ISichtkontrolleService _sichtkontrolleService;
        private readonly INachraeumlisteService nachraeumListeService;

        bool _isLagerstandAktuell;
        bool _isLagerorteAktuell;
        /// <summary>
        /// Starts as true; nothing in this class changes it.
        /// </summary>
        bool _hasBestellung = true;
        bool _isLagerauswahlVisible = true;
        LagerArtikeltypViewModel _selectedLagerortAuswahl;
        LagerArtikeltypViewModel _selectedLagerort;

        public SichtkontrollePageViewModel(
            ILogger<SichtkontrollePageViewModel> logger,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IDependencyService dependencyService,
            ISettingsService settingsService,
            IStatusService statusService,
            IWifiService wifiService,
            IWareneingangService wareneingangService,
            ISortimentService sortimentService,
            ILagerstandService lagerstandService,
            IRealmDiagnosticsService realmDiagService,
            ISichtkontrolleService sichtkontrolleService,
            IPermanenteInventurService permanenteInventurService,
            IAppFeatureService appFeatureService,
            INachraeumlisteService nachraeumListeService)
            : base(logger, navigationService, dialogService, dependencyService,
                  settingsService, statusService, wifiService, wareneingangService, sortimentService,
                  permanenteInventurService, realmDiagService, appFeatureService)
        {
            Title = "Sichtkontrolle";
            Scanner.Preference = ScannerPreference.Enabled;

            _sortimentService = sortimentService;
            _lagerstandService = lagerstandService;
            _sichtkontrolleService = sichtkontrolleService;
            this.nachraeumListeService = nachraeumListeService;

            this.PropertyChanged += SichtkontrollePageViewModel_PropertyChanged;

            // Runs when an area is picked by tap or by the Enter key. It commits the picker's
            // highlight as the active area and hides the picker, which also unblocks scanning.
            // Confirm is re-evaluated afterwards because its availability may depend on this
            // state.
            ChooseLagerort = new Command<LagerArtikeltypViewModel>(lagerort =>
            {
                SelectedLagerortAuswahl = lagerort;
                SelectedLagerort = SelectedLagerortAuswahl;

                IsLagerauswahlVisible = false;
                ConfirmCommand.ChangeCanExecute();
            });

            // Clearing the highlight first means the picker opens with nothing marked.
            // NavigateToLagerauswahl then commits the current position and closes the picker again
            // if that commit fails.
            ChangeLagerort = new Command(async () =>
            {
                ClosePositionMenu.Execute(null);
                SelectedLagerortAuswahl = null;
                await NavigateToLagerauswahl();
                return;
            });

            // Empties the whole session database in one write: all article, barcode, Besorger and
            // position entities. It then clears the in-memory list and the current position, so
            // the UI matches the now-empty Realm.
            ClearPositions = new Command(() =>
            {
                ClosePositionMenu.Execute(null);

                sichtkontrolleService.CurrentSession.Realm.Write(() =>
                {
                    sichtkontrolleService.CurrentSession.Realm.RemoveAll<ArtikelEntity>();
                    sichtkontrolleService.CurrentSession.Realm.RemoveAll<StrichcodeEntity>();
                    sichtkontrolleService.CurrentSession.Realm.RemoveAll<BesorgerEntity>();
                    sichtkontrolleService.CurrentSession.Realm.RemoveAll<SichtkontrollePositionEntity>();
                    Positionen.Clear();
                    CurrentPosition = null;
                });
            });

            // Needs a current position that has an article. The article goes to BestellungPage in
            // POCO form under the key "artikelPoco".
            ShowBestellMenu = new Command(async () =>
            {
                // hide menu
                IsPositionMenuOpen = false;
                if (CurrentPosition?.Artikel == null)
                {
                    await DialogService.DisplayAlertAsync("Bestellen", "Bitte wählen Sie eine Position mit Artikel aus.", "Zurück");
                    return;
                }

                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("artikelPoco", CurrentPosition.Artikel.ToPoco());

                await Navigate("BestellungPage", null, parameters);
            });

            // The order of this list sets the Up/Down key order in ChangePositionLagerortAuswahl.
            // Each entry's ArzneiTyp is what CheckArtikeltyp compares against.
            Lagerorte = new List<LagerArtikeltypViewModel>()
            {
                new LagerArtikeltypViewModel() { Bezeichnung = "Lager", ArzneiTyp = AIT2ArzneiTypEnum.Rx },
                new LagerArtikeltypViewModel() { Bezeichnung = "Sichtwahl", ArzneiTyp = AIT2ArzneiTypEnum.OTC },
                new LagerArtikeltypViewModel() { Bezeichnung = "Freiwahl", ArzneiTyp = AIT2ArzneiTypEnum.Frei }
            };
        }

        public Command ShowBestellMenu { get; }
        public Command<LagerArtikeltypViewModel> ChooseLagerort { get; }


        /// <summary>
        /// Shows the current article's stock as the external quantity. Target and actual quantities
        /// have no meaning on this screen, so both return null.
        /// </summary>
        public override int? ArtikelMengeExtern
        {
            get => CurrentPosition?.Artikel?.Lagerstand;
        }
        public override int? ArtikelMengeIst => default;
        public override int? ArtikelMengeSoll => default;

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
        public bool HasBestellung
        {
            get => _hasBestellung;
            set => SetProperty(ref _hasBestellung, value);
        }

        public override bool IsVerfalldatumEingabeSupported() => false;

        /// <summary>
        /// Confirm is blocked while a first back press has left ShouldCancel set; see GoBack.
        /// </summary>
        public override bool CanConfirm => !ShouldCancel;
        public override bool CanSwitchKeyboardMode => false;
        public override bool IsEmptyMengeValid => true;

        public override string MengeLabel => "NRL";

        public bool IsLagerauswahlVisible
        {
            get => _isLagerauswahlVisible;
            set => SetProperty(ref _isLagerauswahlVisible, value);
        }

        public List<LagerArtikeltypViewModel> Lagerorte { get; }
        /// <summary>
        /// Keeps at most one entry marked IsSelected. The old highlight is cleared before the field
        /// changes and the new one is set afterwards. A null value removes the highlight only.
        /// </summary>
        public LagerArtikeltypViewModel SelectedLagerortAuswahl
        {
            get { return _selectedLagerortAuswahl; }
            set
            {
                if (_selectedLagerortAuswahl != null)
                    _selectedLagerortAuswahl.IsSelected = false;

                SetProperty(ref _selectedLagerortAuswahl, value);

                if (_selectedLagerortAuswahl != null)
                    _selectedLagerortAuswahl.IsSelected = true;
            }
        }

        public LagerArtikeltypViewModel SelectedLagerort
        {
            get { return _selectedLagerort; }
            set { SetProperty(ref _selectedLagerort, value); }
        }

        /// <summary>
        /// Formats the location count of the current position. Null gives "(? Lagerorte)" and 1
        /// gives the singular form. Other counts use N0 with the current culture's group
        /// separators, for example 1234 gives "(1,234 Lagerorte)" under an English culture.
        /// </summary>
        public string LagerortCountLabel
        {
            get
            {
                int? anzahl = CurrentPosition?.Lagerorte?.Count;
                if (anzahl == null) return $"(? Lagerorte)";
                if (anzahl == 1) return $"(1 Lagerort)";
                return $"({anzahl.Value:N0} Lagerorte)";
            }
        }

        /// <summary>
        /// An open Nachräumliste session takes precedence: any Sichtkontrolle session is cancelled,
        /// and the user is sent to that page without loading anything here.
        /// </summary>
        protected override async Task Load()
        {
            if (nachraeumListeService.CurrentSession != null)
            {
                if (_sichtkontrolleService.CurrentSession != null)
                    _sichtkontrolleService.CancelSession();

                await Navigate("NachraeumListePage");
                return;
            }

            await base.Load();

            // Session
            bool newSession = false;
            // An existing session is reused, which is what allows Unterbrechen to leave the page
            // without losing scans.
            if (_sichtkontrolleService.CurrentSession == null)
            {
                _sichtkontrolleService.CreateSession();
                newSession = true;
            }

            // load Positions
            List<ArtikelPositionViewModel> pos = _sichtkontrolleService.CurrentSession.Positionen.Select(p => { return new ArtikelPositionViewModel(p) { }; }).ToList();
            // Sorted with the default comparer of ArtikelPositionViewModel, so that type must be
            // comparable or the sort throws.
            Positionen = new ObservableCollection<ArtikelPositionViewModel>(pos.OrderBy(p => p).ToList());
            // Subscribed after the list is built, so loading the stored positions does not trigger
            // the MAX_POS trim.
            Positionen.CollectionChanged += Positionen_CollectionChanged1;

            RaisePropertyChanged(nameof(MengeArtikelGesamt));
            RaisePropertyChanged(nameof(MengeGesamt));

            // Sortiment / Lagerstand prüfen
            if (newSession || !_sortimentService.LastSuccessfulUpdate.HasValue || (_sortimentService.LastSuccessfulUpdate.Value.AddHours(1) < DateTime.Now))
            {
                // A refresh starts for a new session, when there has never been a successful
                // update, or when the last one is more than an hour old. For example, a last
                // update at 09:00 and a load at 10:01 gives 10:00 < 10:01, so a refresh starts.
                // The stock check below follows the same rule.
                _sortimentService.BeginUpdate();
            }
            if (newSession || !_lagerstandService.LastSuccessfulUpdate.HasValue || (_lagerstandService.LastSuccessfulUpdate.Value.AddHours(1) < DateTime.Now))
            {
                _lagerstandService.BeginUpdate();
            }

            // Freiwahl is highlighted by default, but SelectedLagerort stays unset until the user
            // confirms a choice.
            SelectedLagerortAuswahl = Lagerorte.First(l => l.ArzneiTyp == AIT2ArzneiTypEnum.Frei);

            // The picker is opened without committing, because no position is being edited yet at
            // load time.
            await NavigateToLagerauswahl(false);
        }

        /// <summary>
        /// Refreshes capacity and storage locations for every loaded position with a known article;
        /// an unknown code has none. Each position is awaited in turn, so with many positions this
        /// runs sequentially after navigation.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Lagerorte
            if (Positionen != null && Positionen.Any())
            {
                foreach (var position in Positionen.Where(p => p.Artikel != null))
                {
                    var result = await _lagerstandService.GetDetailedLagerstand(position.Artikel.ArtikelTypNr.Value);

                    position.VerkaufsLagerKapazitaet = result.VerkaufsLagerKapazitaet;
                    // Unlike UpdateLagerorte, this keeps every location unfiltered and unsorted,
                    // and it changes neither the Aktuell flags nor the article's total stock.
                    position.Lagerorte = result.List.Select(p => LagerortViewModel.Fill(_settingsService.LagerortBezeichnung, p.Lagerort)).ToList();

                }
            }
        }

        protected override async Task GoBack()
        {
            // A second back press after the commit below only clears the pending-cancel state and
            // re-enables Confirm. It does not leave the page.
            if (ShouldCancel)
            {
                ShouldCancel = false;
                ConfirmCommand.ChangeCanExecute();
                return;
            }

            // With no positions there is nothing to keep, so the session is discarded and the page
            // is left.
            if (!Positionen.Any())
            {
                // Session löschen
                this._sichtkontrolleService.CancelSession();

                // zurückgehen zur Eingangsseite
                await base.GoBack();
                return;
            }

            // With positions, the first back press commits without enforcing constraints. Only on
            // success does it enter the pending-cancel state that disables Confirm.
            bool committed = false;
            if (CurrentPosition != null)
            {
                committed = await CommitCurrentPosition(false);
            }
            else
                committed = true;

            if (committed)
            {
                ShouldCancel = true;
                ConfirmCommand.ChangeCanExecute();
            }
        }

        protected async override Task Confirm(bool backToStart)
        {
            bool committed = false;
            if (CurrentPosition != null)
            {
                committed = await CommitCurrentPosition(true);
            }
            else
                committed = true;

            if (committed)
            {
                NavigationParameters parameters = new NavigationParameters();
                // Nachgeräumte Artikel aufs Sammelrezept schreiben
                var nachraeumArtikel = new List<ArtikelPositionViewModel>();
                // Only positions with a quantity above zero and a known article are passed on to
                // the Nachräumliste.
                foreach (var position in Positionen.Where(p => p.Menge > 0 && p.Artikel != null))
                {
                    // The barcode is taken from the position itself, then from the first scan's
                    // barcode, then from the first scan's DataMatrix code converted to a barcode.
                    var strichcode = position.Strichcode
                        ?? position.ScannedCodes?.FirstOrDefault()?.Strichcode
                        ?? position.ScannedCodes?.FirstOrDefault()?.DataMatrixCode?.ToStrichcode();

                    if (strichcode == null)
                    {
                        _logger.LogError($"Strichcode für Artikel mit ID {position.ID} für Nachräumliste nicht gefunden.");
                        continue;
                    }

                    // The position is rewritten in place with the resolved barcode and with the
                    // article converted to its POCO form and back to an entity.
                    var artikel = position.Artikel.ToPoco().ToEntity();
                    position.Strichcode = strichcode;
                    position.Artikel = artikel;
                    nachraeumArtikel.Add(position);
                }

                // With nothing to pass on, the base confirm runs without returning to the start.
                // In both branches the session is submitted afterwards.
                if (nachraeumArtikel.Count == 0)
                {
                    await base.Confirm(false);
                }
                else
                {
                    parameters.Add("nachraeumListeArtikel", nachraeumArtikel);
                    await Navigate("NachraeumListePage", parameters: parameters);
                }

                // Upload starten
                await this._sichtkontrolleService.SubmitSession();
            }
        }

        public async override Task<bool> CommitCurrentPosition(bool enforceConstraints = true)
        {
            // With no current position there is nothing to commit, and this counts as success.
            if (CurrentPosition == null)
                return true; //doch, ist ja im Grund eine Art Erfolg

            // On success the position is written to the session Realm through AddOrUpdatePosition.
            // The base commit is always called with true here, whatever the caller passed.
            var success = await base.CommitCurrentPosition(true);

            if (success)
            {
                AddOrUpdatePosition(CurrentPosition);
            }

            return success;
        }

        public override async Task<ArtikelResult> FindArtikel(AIT2StrichcodeLightPoco data)
        {
            IReadOnlyList<AIT2ArtikelLightPocoV3> sortiment = null;

            // The loading text appears only when a product-range update is actually running. The
            // downloaded range is used only if waiting for the update succeeds; otherwise null is
            // passed to the server lookup.
            if (_sortimentService.IsUpdating)
            {
                LoadingText = "Sortiment laden";
                IsLoading = true;
            }

            if (await _sortimentService.WaitForUpdate())
            {
                sortiment = _sortimentService.Sortiment;
            }

            return await LoadArtikelServer(data, _sichtkontrolleService.CurrentSession.Realm, ArtikelResult_Source.Sichtkontrolle, sortiment, null, true);
        }

        public async override Task OnArtikelScannedAgain(ArtikelResult artikel)
        {
            await OnArtikelScanned(artikel);
            await base.OnArtikelScannedAgain(artikel);
        }
        /// <summary>
        /// The drug-type check runs before the base handling. The quantity is reset after it,
        /// because the base call is where the prefill happens.
        /// </summary>
        public async override Task OnArtikelScannedFirstTime(ArtikelResult artikelResult)
        {
            await OnArtikelScanned(artikelResult);
            await base.OnArtikelScannedFirstTime(artikelResult);
            // Beim Sichtkontrollieren brauchen wir die Vorbelegung mit Vorratsmenge des Artikels nicht.
            CurrentPosition.Menge = 0;
        }

        private async Task OnArtikelScanned(ArtikelResult artikelResult)
        {
            if (artikelResult.Artikel != null)
            {
                await CheckArtikeltyp(artikelResult.Artikel);
            }
        }

        /// <summary>
        /// Only Arzneityp 0 and 1 can trigger the prompt. Type 0 objects to Freiwahl and Sichtwahl,
        /// and type 1 objects only to Freiwahl; any other value never prompts. For example, a type
        /// 1 article scanned while Freiwahl is active shows "OTC-Produkt!" and offers to switch to
        /// Sichtwahl.
        /// </summary>
        private async Task CheckArtikeltyp(ArtikelEntity artikel)
        {
            // Check Artikeltyp
            bool promptWrongLager = false;
            string artikelTypStr = "";
            LagerArtikeltypViewModel preSelect = null;
            switch (artikel.Arzneityp)
            {
                case 0:
                    artikelTypStr = "rezeptpflichtiger Artikel";
                    promptWrongLager = SelectedLagerort.ArzneiTyp == AIT2ArzneiTypEnum.Frei ||
                        SelectedLagerort.ArzneiTyp == AIT2ArzneiTypEnum.OTC;
                    preSelect = Lagerorte.First(l => l.ArzneiTyp == AIT2ArzneiTypEnum.Rx);
                    break;
                case 1:
                    artikelTypStr = "OTC-Produkt";
                    promptWrongLager = SelectedLagerort.ArzneiTyp == AIT2ArzneiTypEnum.Frei;
                    preSelect = Lagerorte.First(l => l.ArzneiTyp == AIT2ArzneiTypEnum.OTC);
                    break;
            }

            if (promptWrongLager)
            {
                // The title is the type text with its first letter in upper case, for example
                // "rezeptpflichtiger Artikel" becomes "Rezeptpflichtiger Artikel!".
                if (await DialogService.DisplayAlertAsync($"{artikelTypStr.Substring(0, 1).ToUpper() + artikelTypStr.Substring(1)}!",
                        $"{artikel.Artikel} ist ein {artikelTypStr} und sollte sich nicht in der {SelectedLagerort.Bezeichnung} befinden.\n\nWollen Sie das Lager wechseln?\n\nSie können über das Menü wieder zur {SelectedLagerort.Bezeichnung} zurückkehren.", "Ja", "Nein"))
                {
                    // Answering "Ja" only highlights the suggested area and reopens the picker.
                    // The active area changes once the user confirms it through ChooseLagerort.
                    SelectedLagerortAuswahl = preSelect;
                    await NavigateToLagerauswahl();
                }
            }
            return;
    
        }


        /// <summary>
        /// Deletes the session only after explicit confirmation; choosing "Abbrechen" leaves
        /// everything unchanged.
        /// </summary>
        protected override async Task Verwerfen()
        {
            if (await DialogService.DisplayAlertAsync("Scans verwerfen?", "Sind Sie sich sicher, dass sie die Sichtkontrolle beenden wollen?\n\nDie erfassten Daten werden unwiderruflich gelöscht.", "Verwerfen", "Abbrechen"))
            {
                _sichtkontrolleService.CancelSession();

                await base.GoBack();
            }
        }

        /// <summary>
        /// Leaves the page but keeps the session, so the next Load continues it.
        /// </summary>
        protected override async Task Unterbrechen()
        {
            await base.GoBack();
        }

        /// <summary>
        /// Upserts the Realm entity for a position by ID. A missing entity is created and attached
        /// to the session's position list inside the same write.
        /// </summary>
        void AddOrUpdatePosition(ArtikelPositionViewModel position)
        {
            Realm local = _sichtkontrolleService.CurrentSession.Realm;

            local.Write(() =>
            {
                var entity = local.Find<SichtkontrollePositionEntity>(position.ID);
                if (entity == null)
                {
                    entity = new SichtkontrollePositionEntity() { ID = position.ID };
                    _sichtkontrolleService.CurrentSession.Positionen.Add(entity);
                }
                entity.Timestamp = position.Timestamp.ToDateTimeOffset();

                // Artikel
                // Anmerkung: Artikel werden nicht gelöscht,
                // sondern können maximal ersetzt oder geupdatet werden.
                // Der Rest passiert durch InvalidateUploadPointers und der Garbage-Collection des Realm-DB.
                entity.Artikel = position.Artikel;

                entity.Strichcode = position.Strichcode?.ToEntity();

                entity.Menge = position.Menge;
                // Scans are cleared and rebuilt each time, so the entity mirrors the view model's
                // scan list exactly rather than accumulating duplicates.
                entity.Scans.Clear();
                foreach (var scan in position.ScannedCodes)
                {
                    entity.Scans.Add(new ArtikelScanEntity()
                    {
                        Strichcode = scan.Strichcode?.ToEntity(),
                        DataMatrixCode = scan.DataMatrixCode?.ToEntity(),
                        Anzahl = scan.Anzahl,
                        TimestampLastScan = scan.TimestampLastScan.ToDateTimeOffset()
                    });
                }
            });
        }

        /// <summary>
        /// The entity is removed from the Realm first and the view model afterwards. Removing it
        /// from Positionen also raises the collection handler that enforces MAX_POS.
        /// </summary>
        public override void DeletePosition(ArtikelPositionViewModel position)
        {
            Realm local = _sichtkontrolleService.CurrentSession.Realm;

            local.Write(() =>
            {
                // 1. ArtikelPositionEntity löschen
                var entity = _sichtkontrolleService.CurrentSession.Positionen.Where(p => p.ID == position.ID).SingleOrDefault();
                if (entity != null)
                {
                    local.Remove(entity);
                }
            });

            // 2. Position aus list ebenfalls entfernen
            Positionen.Remove(position);
        }
        private void SichtkontrollePageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A new current position invalidates the shown locations and count, so both are
                // reloaded and re-announced.
                case nameof(CurrentPosition):
                    UpdateLagerorte();
                    RaisePropertyChanged(nameof(LagerortCountLabel));
                    break;

            }
        }
        /// <summary>
        /// Every call cancels the previous token, so an earlier load that is still running discards
        /// its result in the check below. Both flags start as false and are set to true only when a
        /// matching result has been applied.
        /// </summary>
        private async void UpdateLagerorte(int? artTypNr = null)
        {
            _cts?.Cancel();
            IsLagerorteAktuell = false;
            IsLagerstandAktuell = false;

            // Dauert das Laden länger als 2,5 s, wird die Anzeige als nicht aktuell markiert
            var cts = new CancellationTokenSource();
            _cts = cts;
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(2500, cts.Token);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!cts.IsCancellationRequested)
                        {
                            if (artTypNr == CurrentPosition?.Artikel?.ArtikelTypNr)
                            {
                                IsLagerstandAktuell = false;
                                IsLagerorteAktuell = false;
                            }
                        }
                    });

                }
                catch (TaskCanceledException)
                { }
            });

            // Without an article type number there is nothing to look up, and the flags stay
            // false.
            if (artTypNr == null && CurrentPosition?.Artikel?.ArtikelTypNr == null)
                return;

            var result = await _lagerstandService.GetDetailedLagerstand(artTypNr ?? CurrentPosition.Artikel.ArtikelTypNr.Value);

            if (CurrentPosition?.Artikel == null)
            {
                IsLagerorteAktuell = false;
                IsLagerstandAktuell = false;
                return;
            }

            // The result is dropped if a newer call has cancelled this one, or if the current
            // position now holds a different article than the one requested.
            if (cts.IsCancellationRequested || CurrentPosition.Artikel.ArtikelTypNr != result.ArtikelTypNr)
                return;

            try
            {
                // Example order: the article's default location comes first, then auto-created
                // locations that have stock, then the rest alphabetically by display name.
                // Auto-created locations with zero stock are hidden.
                var lagerorteSortiert = result.List
                    .Where(l =>   // Automatisch angelegte, nicht entfernte Lagerorte nur anzeigen, wenn der Bestand ungleich 0 ist
                               !l.IsAutoCreatedNotRemoved
                            || l.Lagerstand != 0)
                    .SelectTuple(p => LagerortViewModel.Fill(_settingsService.LagerortBezeichnung, p, LagerortViewModel.DisplayLagerstand))
                    .OrderByDescending(t => t.Item1.IsDefaultLagerortForArtikel)    // anzeigen: 1. den Standardlagerort des Artikels
                    .ThenByDescending(t => t.Item1.IsAutoCreatedNotRemoved)         // 2. aktuelle automatisch angelegte Lagerorte
                    .ThenBy(t => t.Item2.DisplayName)                               // 3. alle anderen nach Namen
                    .ToList();

                CurrentPosition.Lagerorte = lagerorteSortiert.Select(t => t.Item2).ToList();
                CurrentPosition.VerkaufsLagerKapazitaet = result.VerkaufsLagerKapazitaet;
                // The service reports the total stock over all locations, hidden ones included.
                CurrentPosition.Artikel.Lagerstand = result.GesamtLagerstand;
                IsLagerorteAktuell = true;
                IsLagerstandAktuell = true;

                cts.Cancel();
            }
            catch (Exception ex)
            {
                _logger.LogError($"Lagerstand konnte nicht geladen werden.\n{ex}");
                cts.Cancel();
                return;
            }
        }


        /// <summary>
        /// Ignored without a current position, since the quantity checks below dereference it.
        /// </summary>
        protected override async Task OnDigitTapped(int d)
        {
            if (CurrentPosition == null)
            {
                _logger.LogWarning("Sichtkontrolle digit tapped, aber CurrentPosition war null.");
                return;
            }

            await base.OnDigitTapped(d);

            // The stock limit is checked before capacity, and capacity is not checked if the stock
            // limit fails.
            if (!await CheckMengeValid())
            {
                // Letzten Tastendruck in der Mengenanzeige wegnehmen
                return;
            }

            await CheckCapacity();
        }

        protected override void CurrentPosition_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.CurrentPosition_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // Keeps the count label in step when the locations of the same position are
                // replaced.
                case "Lagerorte":
                    RaisePropertyChanged(nameof(LagerortCountLabel));
                    break;
            }
        }

        /// <summary>
        /// Waiting first lets the collection finish raising this event before it is modified again.
        /// Example: at 501 positions the first one is removed from the Realm and the list. That
        /// removal raises the event again, and with 500 positions nothing more happens.
        /// </summary>
        private async void Positionen_CollectionChanged1(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            await Task.Delay(50);

            Realm local = _sichtkontrolleService.CurrentSession.Realm;

            local.Write(() =>
            {
                if (this.Positionen.Count > MAX_POS)
                {
                    ArtikelPositionViewModel posDelete = this.Positionen.First();

                    var entity = _sichtkontrolleService.CurrentSession.Positionen.Where(p => p.ID == posDelete.ID).SingleOrDefault();
                    if (entity != null)
                    {
                        local.Remove(entity);
                    }

                    Positionen.Remove(posDelete);
                }
            });
        }

        /// <summary>
        /// Shows the picker and waits briefly before committing. If the commit fails, the picker is
        /// hidden again so the user stays on the unfinished position. With commit set to false it
        /// only shows the picker.
        /// </summary>
        private async Task NavigateToLagerauswahl(bool commit = true)
        {
            IsLagerauswahlVisible = true;
            await Task.Delay(100);
            if (commit && !await CommitCurrentPosition())
                IsLagerauswahlVisible = false;

        }
        protected override void OnQrCodeScanned(string data)
        {
            // Only a QR code from which a PZN can be extracted is handled. It is then processed as
            // a PZN barcode, so the picker block in OnStrichcodeScanned applies to it as well.
            data = _barcodeScanner_CheckQrPZNFormat(data, out var found);
            if (found)
            {
                OnStrichcodeScanned(new AIT2StrichcodeLightPoco() { Code = data, Typ = AIT2StrichcodeEnum.PZN });
            }
        }

        protected async override void OnDataMatrixCodeScanned(AIT2DataMatrixCodeLightPoco data)
        {
            // Scans are rejected while the picker is open, so every processed scan has a confirmed
            // storage area for CheckArtikeltyp.
            if (IsLagerauswahlVisible)
            {
                ShowScanError("Der Scan wurde nicht verarbeitet. Wählen Sie einen Lagerort aus.", MessageLocation.CENTER);
            }
            else
            {
                IsProcessingScan = true;
                ArtikelPositionViewModel oldCurrentPosition = CurrentPosition;

                await ExecuteAction(
                    new DataMatrixCodeScanAction(this, data, CodeScanAction.ArtikelChangedAction.UpdateAndReorder));

                CurrentPosition.DisplayZeroMenge = false; // In der Sichtkontrolle muss 0 nicht zwingend zusätzlich bestätigt werden.

                IsProcessingScan = false;


                // A scan that switches to another position already reloads its locations through
                // the CurrentPosition change handler. A repeat scan of the same position does not
                // raise that change, so it refreshes here.
                if (CurrentPosition != null && oldCurrentPosition == CurrentPosition)
                {
                    UpdateLagerorte();
                }
            }

        }

        /// <summary>
        /// Same flow as OnDataMatrixCodeScanned, but for barcodes, with expiry-date support taken
        /// from IsVerfalldatumEingabeSupported.
        /// </summary>
        protected async override void OnStrichcodeScanned(AIT2StrichcodeLightPoco data)
        {
            if (IsLagerauswahlVisible)
            {
                ShowScanError("Der Scan wurde nicht verarbeitet. Wählen Sie einen Lagerort aus.", MessageLocation.CENTER);
            }
            else
            {
                IsProcessingScan = true;
                ArtikelPositionViewModel oldCurrentPosition = CurrentPosition;

                await ExecuteAction(
                    new StrichcodeScanAction(this, data, supportVerfalldaten: IsVerfalldatumEingabeSupported(), CodeScanAction.ArtikelChangedAction.UpdateAndReorder));

                // An expiry-date code scanned while no position is current leaves none.
                if (CurrentPosition != null)
                    CurrentPosition.DisplayZeroMenge = false; // In der Sichtkontrolle muss 0 nicht zwingend zusätzlich bestätigt werden.


                IsProcessingScan = false;

                if (CurrentPosition != null && oldCurrentPosition == CurrentPosition)
                {
                    UpdateLagerorte();
                }
            }
        }

        /// <summary>
        /// While the picker is open, Up, Down and Enter drive the selection and confirmation. All
        /// other keys, and all keys outside the picker, go to the base handler.
        /// </summary>
        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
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
                base.OnPhysicalKeyPressed(key);
        }

        /// <summary>
        /// Moves the highlight with wrap-around; with three areas, Up from index 0 goes to 2 and
        /// Down from 2 goes to 0. With nothing highlighted, Up picks the last area and Down picks
        /// the first.
        /// </summary>
        private void ChangePositionLagerortAuswahl(bool up)
        {
            var nextSelection = this.SelectedLagerortAuswahl;

            if (Lagerorte.Any())
            {

                int index;
                if (nextSelection != null)
                {
                    if (Lagerorte.Contains(nextSelection))
                        index = Lagerorte.IndexOf(nextSelection) + (up ? -1 : 1);
                    else
                        index = Lagerorte.InsertIndex(nextSelection) + (up ? -1 : 0);

                    if (index >= Lagerorte.Count)
                        index = 0;
                    else if (index < 0)
                        index = Lagerorte.Count - 1;
                }
                else
                    index = up ? Lagerorte.Count - 1 : 0;

                this.SelectedLagerortAuswahl = Lagerorte[index];
            }
        }
        private async Task<bool> CheckMengeValid()
        {
            // A known stock level caps the quantity. For example, with Lagerstand 5, a quantity of
            // 12 shows the alert and undoes the input. An unknown stock sets no limit.
            if (CurrentPosition.Artikel?.Lagerstand != null && CurrentPosition.Menge > CurrentPosition.Artikel.Lagerstand)
            {
                await DialogService.DisplayAlertAsync("Lagerstand darf nicht geändert werden",
                        $"Der Gesamtlagerstand darf beim Nachräumen nicht geändert werden. " +
                        $"Eine Menge von {CurrentPosition.Artikel.Lagerstand} darf daher nicht überschritten werden.",
                        "Bestätigen");
                this.Undo.Execute(null);
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Runs only when a capacity is known and the quantity exceeds it. "Ja" saves the quantity
        /// as the new capacity while the sound delay runs in parallel, then reads the capacity
        /// back. "Nein" undoes the input. For example, capacity 10 and quantity 12 set the capacity
        /// to 12.
        /// </summary>
        private async Task CheckCapacity()
        {
            if (CurrentPosition.VerkaufsLagerKapazitaet.HasValue && CurrentPosition.Menge > CurrentPosition.VerkaufsLagerKapazitaet)
            {
                if (await DialogService.DisplayAlertAsync("Kapazität überschritten",
                        $"Durch Ihre aktuelle Mengeneingabe würde bei einer Umlagerung die Kapazität des Verkaufslagers überschritten. Wollen Sie fortfahren und die Kapazität automatisch anpassen?",
                        "Ja", "Nein"))
                {
                    await Task.WhenAll(Task.Delay(SOUND_DELAY_MS), _lagerstandService.ExecuteEditVerkaufsLagerKapazitaet(new ArtikelVerkaufsLagerLightKapazitaetPoco { ArtikelNr = CurrentPosition.Artikel.ArtikelTypNr.Value, Capacity = CurrentPosition.Menge }));
                    var result = await _lagerstandService.GetDetailedLagerstand(CurrentPosition.Artikel.ArtikelTypNr.Value);
                    CurrentPosition.VerkaufsLagerKapazitaet = result.VerkaufsLagerKapazitaet;
                }
                else
                    this.Undo.Execute(null);
            }
        }
    }
}
