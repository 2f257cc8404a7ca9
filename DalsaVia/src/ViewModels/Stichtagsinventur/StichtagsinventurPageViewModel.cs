/*
 * View model for a reporting-date inventory counting page. Load reads the inventory service's
 * current session and fills the observable position list from it. Scanned barcodes are resolved
 * against the session's Realm first and then the server. Each committed position is written back
 * into that Realm, and a dialog appears when a scanned article's storage location differs from the
 * one being counted. Confirm submits the whole session. Much of the flow depends on IsNotUploaded
 * and ShouldCancel, which decide what the back and confirm actions do.
 */
using AIT2.Poco.Light;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.ArtikelList;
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
using Xamarin.Essentials;
using Xamarin.Forms;
using BDS.Logging;
using static DalsaVia.Helper.Helper;

namespace DalsaVia.ViewModels.Stichtagsinventur
{
    public class StichtagsinventurPageViewModel : ArtikelListViewModel
    {
        /// <summary>
        /// Storage location categories, derived from article fields in CheckLagerort; only the one
        /// the user has confirmed is kept in currentLagerort.
        /// </summary>
        private enum Lagerort
        {
            DEFAULT,
            AUTOMAT_UEBERVORRAT,
            KUEHLSCHRANK,
            SUCHTGIFTSCHRANK
        }

        private readonly ISortimentService _sortimentService;
        private readonly IStichtagsinventurService _stichtagsinventurService;
        /// <summary>
        /// Starts at DEFAULT and changes only when the user answers "Ja" in a CheckLagerort dialog.
        /// </summary>
        private Lagerort currentLagerort = Lagerort.DEFAULT;
        private DateTime _zeitpunktInventurstart;

        public StichtagsinventurPageViewModel(
            ILogger<ArtikelListViewModel> logger,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IDependencyService dependencyService,
            ISettingsService settingsService,
            IStatusService statusService,
            IWifiService wifiService,
            IWareneingangService wareneingangService,
            ISortimentService sortimentService,
            IStichtagsinventurService stichtagsinventurService,
            IPermanenteInventurService permanenteInventurService,
            IRealmDiagnosticsService realmDiagService,
            IAppFeatureService appFeatureService)
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, wareneingangService, sortimentService, permanenteInventurService, realmDiagService, appFeatureService)
        {
            Title = "Stichtagsinventur";
            // Scanning stays ignored until Load has checked whether the session can still take
            // counts.
            Scanner.Preference = ScannerPreference.Ignore;

            _sortimentService = sortimentService;
            _stichtagsinventurService = stichtagsinventurService;
            Positionen = new ObservableCollection<ArtikelPositionViewModel>();

            // Listens to its own change notifications so that derived quantity properties are
            // refreshed when their sources change.
            this.PropertyChanged += StichtagsinventurPageViewModel_PropertyChanged;
        }


        public DateTime ZeitpunktInventurstart
        {
            get => _zeitpunktInventurstart;
            set => SetProperty(ref _zeitpunktInventurstart, value);
        }

        protected override async Task Load()
        {
            await base.Load();

            // The session's start time is read after base.Load has finished.
            ZeitpunktInventurstart = _stichtagsinventurService.CurrentSession.Started.DateTime;

            // A completed session has finished counting but has not been transferred, so the page
            // goes straight into the not-uploaded state and the scanner below stays ignored.
            if (_stichtagsinventurService.CurrentSession.IsCompleted)
            {
                IsNotUploaded = true;
            }

            if (!IsNotUploaded)
            {
                Scanner.Preference = ScannerPreference.Enabled;
                await Scanner.Start();
            }

            // Positions are rebuilt from the persisted session entities on every load, not kept
            // from an earlier visit.
            var positionsViewModels = _stichtagsinventurService.CurrentSession.Positionen.Select(p => new ArtikelPositionViewModel(p)).ToList();

            // OrderBy(p => p) sorts with the position view models' own default comparison.
            Positionen = new ObservableCollection<ArtikelPositionViewModel>(positionsViewModels.OrderBy(p => p).ToList());

        }

        /// <summary>
        /// The persisted entity with the same ID is removed inside a Realm write transaction. A
        /// position never committed has no entity, so only the list entry goes; SingleOrDefault
        /// throws if the session holds two entities with that ID.
        /// </summary>
        public override void DeletePosition(ArtikelPositionViewModel position)
        {
            var realm = _stichtagsinventurService.CurrentSession.Realm;

            realm.Write(() =>
            {
                var existing = _stichtagsinventurService.CurrentSession.Positionen.Where(p => p.ID == position.ID).SingleOrDefault();
                if (existing != null)
                    realm.Remove(existing);
            });

            Positionen.Remove(position);
        }

        public override string MengeLabel => "INV";

        /// <summary>
        /// INV shows the counted total, the target quantity comes from the article's stock level,
        /// and the external figure is the booked inventory stock that UpdateInvGebucht fetches.
        /// </summary>
        public override int? ArtikelMengeIst => ArtikelMengeGesamt;
        public override int? ArtikelMengeSoll
            => CurrentPosition?.Artikel?.Lagerstand;

        public override int? ArtikelMengeExtern
            => CurrentPosition?.Artikel?.InventurGebuchterLagerstand;


        /// <summary>
        /// Changing CurrentPosition starts a background fetch of the booked inventory stock and
        /// refreshes the target quantity. Changing ArtikelMengeGesamt refreshes ArtikelMengeIst,
        /// which simply mirrors it.
        /// </summary>
        private void StichtagsinventurPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CurrentPosition):
                    UpdateInvGebucht();

                    RaisePropertyChanged(nameof(ArtikelMengeSoll));
                    break;
                case nameof(ArtikelMengeGesamt):
                    RaisePropertyChanged(nameof(ArtikelMengeIst));
                    break;
            }
        }

        /// <summary>
        /// Every article entity in the session Realm is loaded into a list and searched for the
        /// barcode. Only when nothing matches is the server queried, with the session Realm and the
        /// service's assortment passed along.
        /// </summary>
        public override async Task<ArtikelResult> FindArtikel(AIT2StrichcodeLightPoco strichcode)
        {
            var artikel = Helper.Helper.FindArtikelByStrichcode(_stichtagsinventurService.CurrentSession.Realm.All<ArtikelEntity>().ToList(), strichcode);
            if (artikel != null)
                return new ArtikelResult(artikel, null, ArtikelResult_Source.Stichtagsinventur);

            return await LoadArtikelServer(strichcode, _stichtagsinventurService.CurrentSession.Realm, ArtikelResult_Source.Stichtagsinventur, _stichtagsinventurService.Sortiment);
        }


        /// <summary>
        /// The out-of-circulation alert is awaited before the storage-location check, so the user
        /// sees two dialogs one after another rather than overlapping.
        /// </summary>
        public override async Task OnArtikelScannedFirstTime(ArtikelResult artikelResult)
        {
            await base.OnArtikelScannedFirstTime(artikelResult);

            if (artikelResult.Artikel?.AusserVerkehr ?? false)
            {
                PlayWarning();

                await DialogService.DisplayAlertAsync("Außer Verkehr!",
                    $"{artikelResult.Artikel.Artikel} ist außer Verkehr.\n\nBitte bestätigen Sie diese Meldung.", "OK");
            }
            await OnArtikelScanned(artikelResult);
        }

        /// <summary>
        /// Runs the storage-location check on a repeat scan as well, then checks whether the
        /// article was counted twice.
        /// </summary>
        public override async Task OnArtikelScannedAgain(ArtikelResult artikel)
        {
            await base.OnArtikelScannedAgain(artikel);
            await OnArtikelScanned(artikel);

            // A second position with the same ID that is not the current one means the article
            // already appears elsewhere in the list.
            if (Positionen.Any(p => p.HasSameID(artikel) && p != CurrentPosition))
            {
                _warnings.Add(() =>
                {
                    // trigger that view for mehrfacherfassung really blinks,
                    // no matter what the previous value was
                    IsMehrfacherfassung = false;
                    IsMehrfacherfassung = true;
                });
            }
        }

        /// <summary>
        /// This page never asks for expiry dates.
        /// </summary>
        public override bool IsVerfalldatumEingabeSupported()
            => false;

        /// <summary>
        /// Interrupting leaves the page without calling CancelSession, so the session's data stays
        /// in place.
        /// </summary>
        protected override async Task Unterbrechen()
        {
            await base.GoBack();
        }

        /// <summary>
        /// After the user confirms, a session that failed to upload is first backed up through the
        /// diagnostics service, then the session is cancelled and the page is left.
        /// </summary>
        protected override async Task Verwerfen()
        {
            if (await DialogService.DisplayAlertAsync("Zählliste verwerfen?",
                "Sind Sie sich sicher, dass sie die Zählliste der Stichtagsinventur verwerfen wollen?\n\n" +
                "Die erfassten Daten werden unwiderruflich gelöscht.",
                "Verwerfen",
                "Abbrechen"
                ))
            {
                if (IsNotUploaded)
                {
                    _realmDiagService.BackupPart(_stichtagsinventurService.RealmName);
                }
                _stichtagsinventurService.CancelSession();
                await base.GoBack();
            }
        }

        public override bool CanConfirm => true;

        /// <summary>
        /// Back works as a two-step toggle on ShouldCancel. ConfirmCommand.ChangeCanExecute is
        /// called after every change so the command re-evaluates whether it can run.
        /// </summary>
        protected override async Task GoBack()
        {
            // After a failed or pending upload, back only flips ShouldCancel and never commits or
            // cancels anything.
            if (IsNotUploaded)
            {
                if (ShouldCancel)
                {
                    ShouldCancel = false;
                    ConfirmCommand.ChangeCanExecute();
                }
                else
                {
                    ShouldCancel = true;
                    ConfirmCommand.ChangeCanExecute();
                }
            }
            else
            {
                if (ShouldCancel)
                {
                    ShouldCancel = false;
                    ConfirmCommand.ChangeCanExecute();
                }
                else
                {
                    // With no positions counted, there is nothing to keep, so the session is
                    // cancelled and the user returns to the start page.
                    if (!Positionen.Any())
                    {
                        _stichtagsinventurService.CancelSession();
                        await Navigate("../StichtagsinventurStartPage");
                    }
                    else
                    {
                        // The current position is committed without enforcing constraints.
                        // ShouldCancel is set only if that commit succeeds, so a rejected position
                        // keeps the user on the page.
                        var committed = CurrentPosition != null ? await CommitCurrentPosition(false) : true;
                        if (committed)
                        {
                            ShouldCancel = true;
                            ConfirmCommand.ChangeCanExecute();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The open position is committed with constraints first; if that fails, nothing is
        /// submitted. The backToStart argument is not used, because base.Confirm is always called
        /// with false.
        /// </summary>
        protected override async Task Confirm(bool backToStart)
        {
            var committed = CurrentPosition != null ? await CommitCurrentPosition() : true;

            if (committed)
            {
                // Scanning is turned off while the transfer runs and stays off unless a validation
                // error brings it back.
                Scanner.Preference = ScannerPreference.Ignore;

                try
                {
                    LoadingText = "Inventurzählung übertragen";
                    IsLoading = true;

                    // submit and delay for sound to play 
                    await Task.WhenAll(
                        Task.Delay(SOUND_DELAY_MS),
                        _stichtagsinventurService.SubmitSession()
                    );

                    await base.Confirm(backToStart: false);
                }
                catch (DataValidationException ex)
                {
                    _logger.LogError(ex, "Fehler beim Validieren der Inventurzählung");

                    Scanner.Preference = ScannerPreference.Enabled;

                    // The invalid item is matched to a position by article type number or barcode
                    // value. FirstOrDefault sets CurrentPosition to null when no position matches.
                    switch (ex.Item)
                    {
                        case ArtikelEntity _:
                            CurrentPosition = Positionen.FirstOrDefault(p => p.Artikel?.ArtikelTypNr == (ex.Item as ArtikelEntity).ArtikelTypNr);
                            break;
                        case StrichcodeEntity _:
                            CurrentPosition = Positionen.FirstOrDefault(p => p.Strichcode?.Code == (ex.Item as StrichcodeEntity).Code);
                            break;
                    }

                    IsLoading = false;
                    await DialogService.DisplayAlertAsync(ex.Title, ex.Message, "Weiter");
                }
                catch (RemoteException ex)
                {
                    _logger.LogError(ex, "Fehler beim Übertragen der Inventurzählung");
                    // Marking the session as not uploaded switches back to toggle-only mode and
                    // makes Verwerfen create a backup before cancelling.
                    IsNotUploaded = true;

                    IsLoading = false;
                    await DialogService.DisplayAlertAsync("Fehler beim Übertragen der Inventurzählung", ex.Message, "Weiter");
                }
            }
        }

        /// <summary>
        /// The position is written to the session Realm only when the base commit reports success,
        /// and the result is passed on unchanged.
        /// </summary>
        public override async Task<bool> CommitCurrentPosition(bool enforceConstraints = true)
        {
            var committed = await base.CommitCurrentPosition(enforceConstraints);

            if (committed)
            {
                AddOrUpdatePosition(CurrentPosition);
            }

            return committed;
        }

        /// <summary>
        /// Inserts or updates the position's entity by ID inside one write transaction, so a
        /// position committed several times keeps a single entity.
        /// </summary>
        private void AddOrUpdatePosition(ArtikelPositionViewModel position)
        {
            var realm = _stichtagsinventurService.CurrentSession.Realm;

            realm.Write(() =>
            {
                // Find looks the entity up by primary key. A new entity is created with that ID
                // and appended to the session's position list.
                var inDb = realm.Find<StichtagsinventurPositionEntity>(position.ID);

                if (inDb == null)
                {
                    inDb = new StichtagsinventurPositionEntity
                    {
                        ID = position.ID
                    };
                    _stichtagsinventurService.CurrentSession.Positionen.Add(inDb);
                }

                // Each scalar field is overwritten from the view model on every commit, so the
                // entity always reflects the latest edit.
                inDb.Timestamp = position.Timestamp.ToDateTimeOffset();
                inDb.Artikel = position.Artikel;
                inDb.Strichcode = position.Strichcode?.ToEntity();
                inDb.Menge = position.Menge;

                // Scans
                inDb.Scans.Clear();
                // The scans were cleared just before, so the stored scans end up matching
                // ScannedCodes exactly. For example, three scanned codes give exactly three scan
                // entities, no matter how many were stored before.
                foreach (var s in position.ScannedCodes)
                {
                    inDb.Scans.Add(new ArtikelScanEntity
                    {
                        Strichcode = s.Strichcode?.ToEntity(),
                        DataMatrixCode = s.DataMatrixCode?.ToEntity(),
                        Anzahl = s.Anzahl,
                        TimestampLastScan = s.TimestampLastScan.ToDateTimeOffset()
                    });
                }
            });
        }

        private async Task OnArtikelScanned(ArtikelResult artikelResult)
        {
            // Results without a resolved article skip the storage-location check.
            if (artikelResult.Artikel != null)
                await CheckLagerort(artikelResult.Artikel);
        }

        /// <summary>
        /// The location is chosen by priority: "SG" comes before the vending-machine flag, which
        /// comes before a nonzero Lagerhinweis. An article with Rezeptzeichen "SG" that is also
        /// flagged for the machine counts as SUCHTGIFTSCHRANK, and a null Lagerhinweis fails the
        /// int test and falls through to DEFAULT.
        /// </summary>
        private async Task CheckLagerort(ArtikelEntity artikel)
        {
            Lagerort lagerortArtikel;

            if (artikel.Rezeptzeichen == "SG")
            {
                lagerortArtikel = Lagerort.SUCHTGIFTSCHRANK;
            }
            else if (artikel.ArtikelInfoAutomat)
            {
                lagerortArtikel = Lagerort.AUTOMAT_UEBERVORRAT;
            }
            else if (artikel.Lagerhinweis is int && artikel.Lagerhinweis != 0)
            {
                lagerortArtikel = Lagerort.KUEHLSCHRANK;
            }
            else
            {
                lagerortArtikel = Lagerort.DEFAULT;
            }

            // A dialog appears only when the article's location differs from the confirmed one.
            // Answering "Nein" leaves currentLagerort unchanged, so the next mismatching scan asks
            // again.
            if (lagerortArtikel != currentLagerort)
            {
                string title;
                string artikelAssignment;
                string fachLagerort;

                string beforeLagerort = "Zählen Sie gerade die Artikel im ";
                string afterLagerort = "";

                switch (lagerortArtikel)
                {
                    case Lagerort.AUTOMAT_UEBERVORRAT:
                        title = "Automatenartikel!";
                        artikelAssignment = "ein Automatenartikel";
                        fachLagerort = "Übervorrat für Automatenartikel";
                        PlayWarning();
                        break;
                    case Lagerort.KUEHLSCHRANK:
                        title = "Kühl-/Kaltware!";
                        artikelAssignment = "Kühl-/Kaltware";
                        fachLagerort = "Kühlschrank";
                        PlayWarning();
                        break;
                    case Lagerort.SUCHTGIFTSCHRANK:
                        title = "Suchgift!";
                        artikelAssignment = "ein Suchtgift";
                        fachLagerort = "Suchtgiftschrank";
                        PlayWarning();
                        break;
                    // Moving back to DEFAULT asks whether counting at the previous location is
                    // finished. For example, with currentLagerort KUEHLSCHRANK, the question reads
                    // "Haben Sie die Zählung im Kühlschrank beendet?".
                    case Lagerort.DEFAULT:
                        beforeLagerort = "Haben Sie die Zählung im ";
                        afterLagerort = " beendet";
                        {
                            switch (currentLagerort)
                            {
                                case Lagerort.AUTOMAT_UEBERVORRAT:
                                    title = "Kein Automatenartikel!";
                                    artikelAssignment = "kein Automatenartikel";
                                    fachLagerort = "Übervorrat für Automatenartikel";
                                    break;
                                case Lagerort.KUEHLSCHRANK:
                                    title = "Keine Kühl-/Kaltware!";
                                    artikelAssignment = "keine Kühl-/Kaltware";
                                    fachLagerort = "Kühlschrank";

                                    break;
                                case Lagerort.SUCHTGIFTSCHRANK:
                                    title = "Kein Suchtgift!";
                                    artikelAssignment = "kein Suchtgift";
                                    fachLagerort = "Suchtgiftschrank";
                                    break;
                                // Both locations DEFAULT means nothing changed, so the method
                                // returns without a dialog.
                                case Lagerort.DEFAULT:
                                default:
                                    return;
                            }
                            PlayWarning();
                        }
                        break;
                    default:
                        return;
                }

                // The message combines the article name, what it is, and the location question.
                // For example: "X ist Kühl-/Kaltware.\n\nZählen Sie gerade die Artikel im
                // Kühlschrank?".
                bool confirmed = await DialogService.DisplayAlertAsync(title,
                    artikel.Artikel + " ist " + artikelAssignment + ".\n\n" +
                    beforeLagerort + fachLagerort + afterLagerort + "?",
                    "Ja",
                    "Nein"
                );
                if (confirmed)
                {
                    currentLagerort = lagerortArtikel;
                }
            }
        }

        /// <summary>
        /// Runs fire-and-forget from the property-changed handler, so callers do not wait for it.
        /// </summary>
        private async void UpdateInvGebucht()
        {
            // The article type number is captured before the await so the reply can be checked
            // against the position shown when it arrives.
            var artTypNr = CurrentPosition?.Artikel?.ArtikelTypNr;
            if (artTypNr != null)
            {
                try
                {
                    int invGebuchterLagerstand = await _stichtagsinventurService.GetInvGebucht(artTypNr.Value);

                    // The value is written only if the user is still on the same article and the
                    // stored value differs. A late reply for an earlier position is dropped, and
                    // an unchanged value causes no Realm write or change notification.
                    if (artTypNr == CurrentPosition?.Artikel?.ArtikelTypNr
                        && CurrentPosition?.Artikel?.InventurGebuchterLagerstand != invGebuchterLagerstand)
                    {
                        _stichtagsinventurService.CurrentSession.Realm.Write(() =>
                            CurrentPosition.Artikel.InventurGebuchterLagerstand = invGebuchterLagerstand
                        );

                        RaisePropertyChanged(nameof(ArtikelMengeExtern));
                    }

                }
                catch (RemoteException ex)
                {
                    // A failed lookup is only logged, and the previously stored booked stock stays
                    // on display.
                    _logger.LogError(ex, "Fehler beim Abfragen des Lagerstands");
                }
            }
        }
    }
}
