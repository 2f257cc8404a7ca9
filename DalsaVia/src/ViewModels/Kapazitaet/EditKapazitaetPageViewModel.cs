/*
 * Page for changing the sales-stock capacity of one article. OnNavigatedTo reads the article and a
 * starting quantity from the navigation parameters and releases a semaphore that Load waits on, so
 * Load continues only after the parameters are in. Load fetches the detailed stock, records the
 * server capacity as the baseline and sets the location label. The plus and minus commands then
 * change the quantity, and KapazitaetModified tracks whether it differs from the baseline. Confirm
 * sends the new value, and OnNavigatedFrom reports whether stock should be reloaded.
 */
using AIT2;
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Models;
using DalsaVia.Resources;
using DalsaVia.Resources.Enums;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.Kapazitaet
{
    public class EditKapazitaetPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Keys that callers use in the navigation parameters for the article object and the
        /// starting quantity.
        /// </summary>
        public const string ParamKeyArtikel = "artikelPoco";
        public const string ParamKeyMenge = "menge";

        /// <summary>
        /// Set only after the server has accepted a change; passed on when navigating away.
        /// </summary>
        private bool isCapacityChanged = false;

        private readonly ILagerstandService _lagerstandService;
        private AIT2ArtikelLightPoco _artikel;
        /// <summary>
        /// Starts with zero permits, so Load blocks until OnNavigatedTo releases one; each
        /// navigation to the page adds one permit.
        /// </summary>
        private SemaphoreSlim _navigated = new SemaphoreSlim(0);

        #region Bindings

        private AIT2LagerstaendeLightPocoV2 _lagerstaende;


        private string _verkaufsLagerName;
        private int _verkaufsLagerKapazitaet;
        private int _verkaufsLagerKapazitaetBefore;

        private bool _kapazitaetModified;
        #endregion

        public EditKapazitaetPageViewModel(ILogger logger, INavigationService navigationService, IPageDialogService dialogService, IDependencyService dependencyService, ISettingsService settingsService, IStatusService statusService, IWifiService wifiService, IRealmDiagnosticsService realmdiagService, IAppFeatureService appFeatureService, ILagerstandService lagerStandService)
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmdiagService, appFeatureService)
        {
            Title = "Lagerkapazität";

            _lagerstandService = lagerStandService;

            PlusKapazitaetCommand = new Xamarin.Forms.Command(() => {
                VerkaufsLagerKapazitaet++;
            });
            // Keeps the quantity at zero or above; the plus command has no upper bound.
            MinusKapazitaetCommand = new Xamarin.Forms.Command(() =>
            {
                if (VerkaufsLagerKapazitaet > 0)
                {
                    VerkaufsLagerKapazitaet--;
                }
            });
        }
        /// <summary>
        /// Requires a real change and an article number, which Confirm casts to int.
        /// </summary>
        public override bool CanConfirm => this.KapazitaetModified && Artikel.ArtikelTypNr.HasValue;
        
        public AIT2ArtikelLightPoco Artikel
        {
            get => _artikel;
            private set => SetProperty(ref _artikel, value);
        }
    
        public Xamarin.Forms.Command PlusKapazitaetCommand { get; private set; }
        public Xamarin.Forms.Command MinusKapazitaetCommand { get; private set; }

        public string VerkaufsLagerName
        {
            get => _verkaufsLagerName;
            set
            {
                if (SetProperty(ref _verkaufsLagerName, value))
                {
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        public int VerkaufsLagerKapazitaet
        {
            get => _verkaufsLagerKapazitaet;
            set
            {
                if (SetProperty(ref _verkaufsLagerKapazitaet, value))
                {
                    // Compares against the baseline from Load. Before Load sets it the baseline is
                    // 0, so a Menge parameter of 5 first marks the value as modified; Load then
                    // sets the baseline to e.g. 5 and recomputes it as unmodified.
                    KapazitaetModified = _verkaufsLagerKapazitaetBefore != _verkaufsLagerKapazitaet;
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        public bool KapazitaetModified
        {
            get => _kapazitaetModified;
            set => SetProperty(ref _kapazitaetModified, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.ContainsKey(ParamKeyArtikel))
            {
                var artikel = parameters[ParamKeyArtikel] as AIT2ArtikelLightPoco;
                this.Artikel = artikel;
                if (artikel == null)
                {
                    _logger.LogError("Der Parameter {0} konnte nicht in den Typ AIT2ArtikelLightPoco gecasted werden da er den Typ {1} hatte.", ParamKeyArtikel, parameters[ParamKeyArtikel].GetType());
                }
            }

            if (parameters.ContainsKey(ParamKeyMenge))
            {
                var paramInt = 0;
                // TryParse leaves 0 on failure, so an unreadable quantity still sets the capacity
                // to 0 and only logs an error.
                var intParam = int.TryParse(parameters[ParamKeyMenge].ToString(), out paramInt);
                this.VerkaufsLagerKapazitaet = paramInt;
                
                if (!intParam)
                {
                    _logger.LogError("Der Parameter {0} konnte nicht in den Typ Int32 gecasted werden da er den Typ {1} hatte.", ParamKeyMenge, parameters[ParamKeyMenge].GetType());
                }
            }

            _navigated.Release();

        }

        protected override async Task Load()
        {
            await base.Load();

            // Warten bs die Seite navigiert wurde, damit wir einen Artikel übergeben bekommen
            await _navigated.WaitAsync();

            // lokale Kopie der geparsten Einstellungen
            var lagerortBezeichnung = SettingsService.LagerortBezeichnung;

            try
            {
                // Only RemoteException is caught below; any other failure here propagates to the
                // caller of Load.
                _lagerstaende = await _lagerstandService.GetDetailedLagerstand((int)Artikel.ArtikelTypNr);

                // I) Überprüfen anzahl lager
                if (_lagerstaende.List.Count < 1)
                {
                    // With no stock location the method returns early, leaving the baseline at 0
                    // and the label unset.
                    _logger.LogWarning("Kein Lager gefunden");
                    return;
                }
                else if (_lagerstaende.List.Count > 2)
                {
                    // More than two locations stops loading without a label; their short codes are
                    // joined for the log, e.g. "A, B, C".
                    var concatLager = string.Join(", ", _lagerstaende.List.Select(s =>
                            s.Lagerort.Kuerzel
                        ));
                    _logger.LogWarning("Mehr als zwei Lagerorte {0}.", concatLager);
                    return;
                }

               
                // III) VerkaufsLagerKapazität laden und anzeigen
                _verkaufsLagerKapazitaetBefore = _lagerstaende.VerkaufsLagerKapazitaet ?? 0;
                // Set directly because the quantity itself does not change here, so its setter
                // would not recompute the flag. A null capacity from the server counts as 0.
                this.KapazitaetModified = _verkaufsLagerKapazitaetBefore != _verkaufsLagerKapazitaet;
                // The label comes from the first location in the list, using the configured label
                // option with its fallbacks.
                this.VerkaufsLagerName = LagerortViewModel.Fill(lagerortBezeichnung, _lagerstaende.List[0].Lagerort).DisplayName;

            }
            catch (RemoteException e)
            {
                _logger.LogError(e, "Fehler beim Laden der Kapazitätsänderung");
                await DialogService.DisplayAlertAsync("Fehler beim Laden", "Beim Laden der Kapazitätsänderung ist ein Fehler aufgetreten.\n\nMöglicherweise kann gerade keine Verbindung zum Server hergestellt werden. Versuchen Sie es später erneut.", "Zurück");

                // base.GoBack skips this class's cancel prompt.
                await base.GoBack();
            }

        }

        protected override async Task GoBack()
        {
            // Prompts only while there is an unsaved, confirmable change; answering "Nein" keeps
            // the page open.
            if (CanConfirm)
            {
                var cancel = await DialogService.DisplayAlertAsync("Kapazitätsänderung abbrechen?", "Möchten Sie die Kapazitätsänderung abbrechen?", "Ja", "Nein");
                if (cancel)
                {
                    await base.GoBack();
                }
            }
            else
            {
                await base.GoBack();
            }
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Added before the base call so the flag is among the parameters the next page
            // receives. It stays false unless Confirm succeeded.
            parameters.Add(PageViewModelBase.ParamShouldReloadLager, isCapacityChanged);
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// backToStart is ignored and false is always passed on. On success the flag is set and the
        /// base confirmation runs. On RemoteException the error is shown and the page stays open
        /// for a retry, and the loading indicator is cleared either way.
        /// </summary>
        protected override async Task Confirm(bool backToStart = false)
        {

            try
            {
                LoadingText = "Kapazität ändern";
                IsLoading = true;
                
                await _lagerstandService.ExecuteEditVerkaufsLagerKapazitaet(new VelviTix.Data.ArtikelVerkaufsLagerLightKapazitaetPoco { 
                    ArtikelNr = (int)Artikel.ArtikelTypNr, 
                    Capacity = VerkaufsLagerKapazitaet 
                });

                isCapacityChanged = true;
                await base.Confirm(false);
               
            }
            catch (RemoteException e)
            {
                _logger.LogError(e, "Fehler beim Druchführen der Kapazitätsänderung");
                await DialogService.DisplayAlertAsync("Fehler bei Kapazitätsänderung", "Beim Durchführen der Kapazitätsänderung ist ein Fehler aufgetreten.\n\nMöglicherweise kann gerade keine Verbindung zum Server hergestellt werden. Versuchen Sie es später erneut.", "Zurück");
            }
            finally
            {
                IsLoading = false;
            }
        }


    }
}
