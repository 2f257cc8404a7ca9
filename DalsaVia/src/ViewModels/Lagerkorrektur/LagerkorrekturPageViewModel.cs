/*
 * Lets the user correct an article's stock at up to two storage locations and book the change with
 * a reason and a user. OnNavigatedTo stores the article passed in by the previous page and
 * releases a semaphore. Load waits on that semaphore, fetches the detailed stock snapshot into
 * _lagerstaende and records the starting quantities. The plus and minus commands change
 * MengeLager1 and MengeLager2, whose setters recompute the modified flags that CanConfirm reads.
 * Confirm writes the edited quantities back into the same snapshot and sends it to the service. It
 * also marks the stock as changed, so OnNavigatedFrom can tell the previous page to reload.
 */
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.Common;
using VelviTix.Data;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using AIT2ArtikelLightPoco = VelviTix.Data.AIT2ArtikelLightPocoV2;

namespace DalsaVia.ViewModels.Lagerkorrektur
{
    public class LagerkorrekturPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Navigation parameter key under which the caller passes the article; OnNavigatedTo
        /// expects an AIT2ArtikelLightPocoV2 under it.
        /// </summary>
        public const string ParamKeyArtikel = "artikelPoco";

        private readonly ILagerstandService _lagerstandService;
        /// <summary>
        /// Starts at zero, so Load blocks until OnNavigatedTo has run and Artikel is set; each
        /// navigation releases one count.
        /// </summary>
        private readonly SemaphoreSlim _navigated = new SemaphoreSlim(initialCount: 0);
        // Menge vor Änderung
        private int _menge1Before, _menge2Before;
        // Ausgangslage, wie vom Backend zurückgekommen, vor Änderungen im Frontend
        private AIT2LagerstaendeLightPocoV2 _lagerstaende;
        /// <summary>
        /// Becomes true only after ExecuteLagerkorrektur has succeeded; OnNavigatedFrom hands it
        /// back under ParamShouldReloadLager.
        /// </summary>
        private bool isLagerModified;


        public LagerkorrekturPageViewModel(ILogger logger, INavigationService navigationService, IPageDialogService dialogService, IDependencyService dependencyService, ISettingsService settingsService, IStatusService statusService, IWifiService wifiService, IRealmDiagnosticsService realmDiagservice, IAppFeatureService appFeatureService, ILagerstandService lagerstandService) : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmDiagservice, appFeatureService)
        {
            Title = "Lagerkorrektur";
            Scanner.Preference = ScannerPreference.Ignore;
            _lagerstandService = lagerstandService;

            PlusLager1Command = new Command(() => { MengeLager1++; });
            MinusLager1Command = new Command(() => { MengeLager1--; });
            PlusLager2Command = new Command(() => { MengeLager2++; });
            MinusLager2Command = new Command(() => { MengeLager2--; });
        }

        public Command PlusLager1Command { get; private set; }
        public Command MinusLager1Command { get; private set; }
        public Command PlusLager2Command { get; private set; }
        public Command MinusLager2Command { get; private set; }

        private AIT2ArtikelLightPoco _artikel;

        public AIT2ArtikelLightPoco Artikel
        {
            get => _artikel;
            private set => SetProperty(ref _artikel, value);
        }

        private bool _hasLager2;

        public bool HasLager2
        {
            get => _hasLager2;
            set => SetProperty(ref _hasLager2, value);
        }

        private string _nameLager1, _nameLager2;

        public string NameLager1
        {
            get => _nameLager1;
            set
            {
                if (SetProperty(ref _nameLager1, value))
                {
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }
        public string NameLager2
        {
            get => _nameLager2;
            set
            {
                if (SetProperty(ref _nameLager2, value))
                {
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        private int _mengeLager1;

        public int MengeLager1
        {
            get => _mengeLager1;
            set
            {
                if (SetProperty(ref _mengeLager1, value))
                {
                    // Compares against the loaded value, not the previous one. With a start of 5,
                    // pressing plus then minus gives 6 and then 5 again, so the flag ends false.
                    // The flag is set before ChangeCanExecute so that CanConfirm sees the new
                    // value.
                    MengeLager1Modified = (_menge1Before != _mengeLager1);
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }
        private int _mengeLager2;

        public int MengeLager2
        {
            get => _mengeLager2;
            set
            {
                if (SetProperty(ref _mengeLager2, value))
                {
                    MengeLager2Modified = (_menge2Before != _mengeLager2);
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        private bool _mengeLager1Modified;

        public bool MengeLager1Modified
        {
            get => _mengeLager1Modified;
            set => SetProperty(ref _mengeLager1Modified, value);
        }

        private bool _mengeLager2Modified;

        public bool MengeLager2Modified
        {
            get => _mengeLager2Modified;
            set => SetProperty(ref _mengeLager2Modified, value);
        }

        private int? _selectedGrund;
        /// <summary>
        /// Holds a list index into Lagerkorrekturgruende rather than an id, since Confirm reads
        /// Lagerkorrekturgruende[SelectedGrund.Value]. A null or negative value keeps CanConfirm
        /// false.
        /// </summary>
        public int? SelectedGrund
        {
            get => _selectedGrund;
            set
            {
                if (SetProperty(ref _selectedGrund, value))
                {
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        private int? _selectedBenutzer;
        /// <summary>
        /// Index into Benutzer, used the same way as SelectedGrund when confirming.
        /// </summary>
        public int? SelectedBenutzer
        {
            get => _selectedBenutzer;
            set
            {
                if (SetProperty(ref _selectedBenutzer, value))
                {
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        private List<LagerkorrekturGrundLightPocoV1> _lagerkorrekturgruende;

        public List<LagerkorrekturGrundLightPocoV1> Lagerkorrekturgruende
        {
            get => _lagerkorrekturgruende;
            set => SetProperty(ref _lagerkorrekturgruende, value);
        }
        private List<UserLightPocoV1> _benutzer;

        public List<UserLightPocoV1> Benutzer
        {
            get => _benutzer;
            set => SetProperty(ref _benutzer, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // If the key is missing, Artikel keeps its earlier value. If the value has another
            // type, Artikel becomes null and the actual type is logged.
            if (parameters.ContainsKey(ParamKeyArtikel))
            {
                var art = parameters[ParamKeyArtikel] as AIT2ArtikelLightPoco;
                Artikel = art;
                if (art == null)
                {
                    _logger.LogError("Der Parameter {0} konnte nicht in den Typ AIT2ArtikelLightPoco gecasted werden da er den Typ {1} hatte.", ParamKeyArtikel, parameters[ParamKeyArtikel].GetType());
                }
            }
            // Released even when the parameter is absent, so Load is not left waiting after a
            // navigation.
            _navigated.Release();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Added before the base call so the page navigated to next learns whether a correction
            // was booked.
            parameters.Add(ParamShouldReloadLager, isLagerModified);
            base.OnNavigatedFrom(parameters);
        }

        protected override async Task Load()
        {
            await base.Load();

            // Load may start before the navigation parameters arrive; waiting here ensures Artikel
            // has been assigned first.
            await _navigated.WaitAsync();

            var lagerortBezeichnung = SettingsService.LagerortBezeichnung;
            try
            {
                _lagerstaende = await _lagerstandService.GetDetailedLagerstand(Artikel.ArtikelTypNr.Value);

                // An empty location list means only a total is reported. The total is then edited
                // as the single quantity under the name "Gesamtmenge", and Lager2 stays hidden.
                if (_lagerstaende.List.Count == 0)
                {
                    HasLager2 = false;
                    NameLager1 = "Gesamtmenge";
                    // The assignment runs right to left, so _menge1Before is set first. The setter
                    // then compares equal values and MengeLager1Modified starts false; reversing
                    // the order would mark a freshly loaded value as modified.
                    MengeLager1 = _menge1Before = _lagerstaende.GesamtLagerstand;
                }
                else
                {
                    // With one location the second row is hidden and MengeLager2 keeps its
                    // default. With two locations holding 5 and 3, both rows are shown.
                    HasLager2 = _lagerstaende.List.Count > 1;
                    NameLager1 = LagerortViewModel.Fill(lagerortBezeichnung, _lagerstaende.List[0].Lagerort).DisplayName;
                    MengeLager1 = _menge1Before = _lagerstaende.List[0].Lagerstand;
                    if (_lagerstaende.List.Count > 1)
                    {
                        NameLager2 = LagerortViewModel.Fill(lagerortBezeichnung, _lagerstaende.List[1].Lagerort).DisplayName;
                        MengeLager2 = _menge2Before = _lagerstaende.List[1].Lagerstand;
                    }
                    // Only the first two locations are shown and written back; any further ones
                    // are only logged by their short codes.
                    if (_lagerstaende.List.Count > 2)
                    {
                        _logger.LogWarning("Mehr als zwei Lagerorte {0}.", string.Join(", ", _lagerstaende.List.Select(s => s.Lagerort.Kuerzel)));
                    }
                }

                Lagerkorrekturgruende = await _lagerstandService.GetLagerkorrekturGruende();
                Benutzer = await SettingsService.GetUsers();
            }
            catch (RemoteException e)
            {
                _logger.LogError(e, "Fehler beim Laden der Lagerkorrektur");
                await DialogService.DisplayAlertAsync("Fehler beim Laden", $"Beim Laden der Lagerkorrektur ist ein Fehler aufgetreten.\n\nMöglicherweise kann gerade keine Verbindung zum Server hergestellt werden. Versuchen Sie es später erneut.", "Zurück");
                // Calls base.GoBack directly, which skips the cancel prompt in the override below.
                await base.GoBack();
            }
        }

        protected override async Task GoBack()
        {
            // CanConfirm also serves as "has pending changes". The prompt appears only when a
            // quantity changed and both a reason and a user are chosen; otherwise the page closes
            // without asking.
            if (CanConfirm)
            {
                if (await DialogService.DisplayAlertAsync("Lagerkorrektur abbrechen?", "Möchten Sie die Lagerkorrektur abbrechen?", "Ja", "Nein"))
                    await base.GoBack();
            }
            else
                await base.GoBack();
        }

        protected override async Task Confirm(bool backToStart = false)
        {
            // Mirrors the branch in Load. With no locations, the edited value replaces the total.
            // Otherwise the first location's stock, and the second's when shown, are overwritten
            // in the backend snapshot.
            if (_lagerstaende.List.Count == 0)
            {
                _lagerstaende.GesamtLagerstand = MengeLager1;
            }
            else
            {
                _lagerstaende.List[0].Lagerstand = MengeLager1;
                if (HasLager2)
                {
                    _lagerstaende.List[1].Lagerstand = MengeLager2;
                }
            }

            try
            {
                LoadingText = "Lagerkorrektur durchführen";
                IsLoading = true;
                // Sends the whole snapshot with the new quantities, plus the reason and user
                // objects looked up by their list index.
                await _lagerstandService.ExecuteLagerkorrektur(_lagerstaende, Lagerkorrekturgruende[SelectedGrund.Value], Benutzer[SelectedBenutzer.Value]);
                isLagerModified = true;
                // Passes false whatever backToStart was given.
                await base.Confirm(false);
            }
            catch (RemoteException e)
            {
                // After a failure the page stays open and the snapshot keeps the edited
                // quantities, so a repeated Confirm sends them again.
                _logger.LogError(e, "Fehler beim Druchführen der Lagerkorrektur");
                await DialogService.DisplayAlertAsync("Fehler bei Lagerkorrektur", $"Beim Durchführen der Lagerkorrektur ist ein Fehler aufgetreten.\n\nMöglicherweise kann gerade keine Verbindung zum Server hergestellt werden. Versuchen Sie es später erneut.", "Zurück");
            }
            finally
            {
                // Runs on both success and failure, so the loading indicator is cleared either
                // way.
                IsLoading = false;
            }
        }

        /// <summary>
        /// The lifted comparisons on int? are false for null, so both selections must be made and
        /// at least one quantity must differ from its loaded value. For example, reason 0, user 2
        /// and Lager1 changed from 5 to 6 give true.
        /// </summary>
        public override bool CanConfirm => SelectedGrund >= 0 && SelectedBenutzer >= 0 && (MengeLager1Modified || MengeLager2Modified);
    }
}
