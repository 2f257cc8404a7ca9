/*
 * Base view model for a page where the user picks one or more orders before starting a goods
 * receipt. Barcode, QR and Data Matrix scans are turned into one barcode object and passed to the
 * abstract CodeScanned, which subclasses implement along with ReloadBestellungen and
 * DisplayTextFor. NavigateWareneingang asks for confirmation if any chosen order already has an
 * unposted receipt, then creates a session from the orders and _artikel and replaces this page
 * with WareneingangPage, forwarding the last scanned code. IgnoreScan rejects new scans while that
 * flow runs. In the filtered state, GoBack resets the filter and reloads instead of leaving the
 * page.
 */
using AIT2;
using VelviTix.Data;
using DalsaVia.Dependencies;
using DalsaVia.Services;
using DalsaVia.ViewModels.Common;
using DalsaVia.Views;
using AIT2.Poco.Light;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Wareneingang
{
    public abstract class BestellauswahlPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Navigation parameter key whose value must be a bool, because OnNavigatingTo casts it
        /// directly and any other type throws.
        /// </summary>
        public const string PARAM_UPDATE_SORTIMENT = "updateSortiment";

        protected const string DEFAULT_SCAN_STATUS_LINE_1 = "";
        protected const string DEFAULT_SCAN_STATUS_LINE_2 = "";

        private readonly ISortimentService _sortimentService;
        private readonly IWareneingangService _wareneingangService;

        protected AIT2StrichcodeLightPoco _scannedCode;
        /// <summary>
        /// After any scan, at most one of these two fields is non-null, because each scan handler
        /// clears the other one; NavigateWareneingang forwards whichever is set.
        /// </summary>
        protected AIT2StrichcodeLightPoco _scannedStrichcode;
        protected AIT2DataMatrixCodeLightPoco _scannedDataMatrixCode;
        /// <summary>
        /// Passed together with the chosen orders to CreateSession in NavigateWareneingang.
        /// </summary>
        protected List<AIT2ArtikelLightPocoV3> _artikel;
        /// <summary>
        /// Cleared both by GoBack and by HideListOverlays.
        /// </summary>
        protected bool _showOverlay;

        /// <summary>
        /// Starts as true, so the sortiment update runs on load unless a navigation parameter sets
        /// it to false.
        /// </summary>
        private bool _updateSortiment = true;

        /// <summary>
        /// All three buttons start hidden; GoBack hides two of them again when it leaves the
        /// filtered state.
        /// </summary>
        private ButtonViewModel _lieferungOhneBestellung = new ButtonViewModel() { IsVisible = false };
        private ButtonViewModel _alleBestellungenAnzeigen = new ButtonViewModel() { IsVisible = false };
        private ButtonViewModel _bestellungenAktualisieren = new ButtonViewModel() { IsVisible = false };
        private bool _isArtikelUnknown = false;
        private bool _isFiltered = false;
        private string _alleBestellungenAnzeigenText;
        private string _errorMessage;

        public BestellauswahlPageViewModel(ILogger<BestellauswahlPageViewModel> logger,
            INavigationService navigationService, IPageDialogService dialogService,
            IDependencyService dependencyService, ISettingsService settingsService,
            IStatusService statusService, IWifiService wifiService, ISortimentService sortimentService,
            IWareneingangService wareneingangService, IRealmDiagnosticsService realmDiagService,
            IAppFeatureService appFeatureService)
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmDiagService, appFeatureService)
        {
            Title = "Bestellung wählen";
            Scanner.Preference = ScannerPreference.Enabled;

            _sortimentService = sortimentService;
            _wareneingangService = wareneingangService;
            
            // The button commands below are attached to the initial ButtonViewModel instances; an
            // instance assigned later through a setter does not receive them.
            HideListOverlays = new Command(HideListOverlays_Execute);

            AlleBestellungenAnzeigen.Command = new Command(AlleBestellungenAnzeigen_Execute);
            LieferungOhneBestellung.Command = new Command(LieferungOhneBestellung_Execute);
            BestellungenAktualisieren.Command = new Command(BestellungenAktualisieren_Execute);
        }

        public ICommand ChooseBestellung
        {
            get; protected set;
        }
        public ICommand HideListOverlays
        {
            get; private set;
        }
        public bool IsArtikelUnknown
        {
            get { return _isArtikelUnknown; }
            set { SetProperty(ref _isArtikelUnknown, value); }
        }
        public bool IsFiltered
        {
            get { return _isFiltered; }
            protected set { SetProperty(ref _isFiltered, value); }
        }

        public ButtonViewModel LieferungOhneBestellung
        {
            get { return _lieferungOhneBestellung; }
            set { SetProperty(ref _lieferungOhneBestellung, value); }
        }
        public ButtonViewModel AlleBestellungenAnzeigen
        {
            get { return _alleBestellungenAnzeigen; }
            set { SetProperty(ref _alleBestellungenAnzeigen, value); }
        }
        public ButtonViewModel BestellungenAktualisieren
        {
            get { return _bestellungenAktualisieren; }
            set { SetProperty(ref _bestellungenAktualisieren, value); }
        }
        
        public string AlleBestellungenAnzeigenText
        {
            get { return _alleBestellungenAnzeigenText; }
            set { SetProperty(ref _alleBestellungenAnzeigenText, value); }
        }
        
        public string ErrorMessage
        {
            get { return _errorMessage; }
            // HasError is derived from ErrorMessage, so its change is raised here too.
            set { SetProperty(ref _errorMessage, value); RaisePropertyChanged(nameof(HasError)); }
        }
        public bool HasError
        {
            get { return ErrorMessage != null; }
        }

        /// <summary>
        /// True only while NavigateWareneingang is running.
        /// </summary>
        public bool IgnoreScan { get; private set; }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Changed only when the key is present; otherwise the previous value stays, which is
            // true at first.
            if (parameters.ContainsKey(PARAM_UPDATE_SORTIMENT))
            {
                _updateSortiment = (bool)parameters[PARAM_UPDATE_SORTIMENT];
            }
        }

        protected override async Task Load()
        {
            await base.Load();
            // The sortiment update is skipped while an error message is set.
            if (_updateSortiment && ErrorMessage == null)
            {
                _sortimentService.BeginUpdate();
            }
        }

        protected override void OnStrichcodeScanned(AIT2StrichcodeLightPoco data)
        {
            // A scan made while the re-entry dialog or navigation is pending is rejected with a
            // message rather than queued.
            if (IgnoreScan)
            {
                ShowScanError("Der Scan wurde nicht verarbeitet. Die Meldung wurde noch nicht bestätigt.", MessageLocation.CENTER);
                return;
            }

            // Clearing the Data Matrix code ensures this barcode is the one forwarded on
            // navigation.
            _scannedStrichcode = data;
            _scannedDataMatrixCode = null;

            CodeScanned(data);
        }

        protected override void OnQrCodeScanned(string data)
        {
            // format check, barcode as qr code
            bool isKnown;
            // Only QR contents that the format check reports as known are processed; anything else
            // is silently dropped. Known codes go through OnStrichcodeScanned as PZN, so the
            // IgnoreScan check applies to them too.
            data = _barcodeScanner_CheckQrPZNFormat(data, out isKnown);
            if (isKnown)
            {
                OnStrichcodeScanned(new AIT2StrichcodeLightPoco { Code = data, Typ = AIT2StrichcodeEnum.PZN });
            }
        }

        protected override void OnDataMatrixCodeScanned(AIT2DataMatrixCodeLightPoco data)
        {
            if (IgnoreScan)
            {
                ShowScanError("Der Scan wurde nicht verarbeitet. Die Meldung wurde noch nicht bestätigt.", MessageLocation.CENTER);
                return;
            }
            
            _scannedStrichcode = null;
            _scannedDataMatrixCode = data;

            // The GTIN is preferred and the PPN is the fallback; the full Data Matrix object stays
            // in _scannedDataMatrixCode for navigation.
            if (data.GTIN != null)
            {
                CodeScanned(new AIT2StrichcodeLightPoco() { Code = data.GTIN, Typ = AIT2StrichcodeEnum.GTIN });
            }
            else
            {
                CodeScanned(new AIT2StrichcodeLightPoco() { Code = data.PPN, Typ = AIT2StrichcodeEnum.PPN });
            }
        }

        protected override async Task GoBack()
        {
            // In the filtered state, going back clears the filter, the overlay, both scanned codes
            // and two buttons, then reloads the list through the subclass, staying on the page.
            if(IsFiltered)
            {
                _showOverlay = false;
                IsFiltered = false;
                IsArtikelUnknown = false;

                LieferungOhneBestellung.IsVisible = false;
                LieferungOhneBestellung.IsSelected = false;

                AlleBestellungenAnzeigen.IsVisible = false;
                AlleBestellungenAnzeigen.IsSelected = false;

                _scannedStrichcode = null;
                _scannedDataMatrixCode = null;

                ReloadBestellungen();
            }
            else
            {
                await base.GoBack();
            }
        }

        protected abstract void CodeScanned(AIT2StrichcodeLightPoco data);
        protected abstract void ReloadBestellungen();
        protected abstract string DisplayTextFor(AIT2BestellungLightPocoV2 bestellung);

        /// <summary>
        /// The caller does not await this method, so the IgnoreScan flag is what keeps scans out
        /// until it has finished.
        /// </summary>
        protected async void NavigateWareneingang(List<AIT2BestellungLightPocoV2> bestellungen)
        {
            try
            {
                // Reset in finally, so scanning resumes after a cancel, a completed navigation or
                // an exception.
                IgnoreScan = true;

                // This query is deferred and is evaluated again by Any and Count below.
                var alreadySubmitted = bestellungen.Where(b => b.WareneingangSubmitted);
                if (alreadySubmitted.Any())
                {
                    string postfix = "\n\nEine Neuerfassung startet mit einem leeren Wareneingang.";
                    string message;
                    // For example, with three orders selected and one already submitted, neither
                    // of the first two conditions holds, so the last message lists that one order
                    // through DisplayTextFor. A single selected order that was submitted takes the
                    // first branch.
                    if (bestellungen.Count == 1)
                    {
                        message = "Für die ausgewählte Bestellung wurde bereits ein Wareneingang erfasst. Dieser wurde aber noch nicht verbucht." + postfix;
                    }
                    else if (bestellungen.Count == alreadySubmitted.Count())
                    {
                        message = "Für alle ausgewählten Bestellungen wurde bereits ein Wareneingang erfasst. Diese wurden aber noch nicht verbucht." + postfix;
                    }
                    else
                    {
                        message = "Für manche der ausgewählten Bestellungen wurde bereits ein Wareneingang erfasst. Diese wurden aber noch nicht verbucht." + postfix
                            + "\n\nBereits erfasste Bestellungen:\n" + string.Join("\n", alreadySubmitted.Select(DisplayTextFor));
                    }
                    // Choosing "Abbrechen" returns false and ends the method here; the finally
                    // block still clears IgnoreScan.
                    if (!await DialogService.DisplayAlertAsync("Wareneingang erneut erfassen?", message, "Erneut erfassen", "Abbrechen"))
                    {
                        return;
                    }
                }

                // If CanNavigate is false, neither the session nor the navigation happens, even
                // after a confirmed dialog.
                if (CanNavigate)
                {
                    _wareneingangService.CreateSession(bestellungen, _artikel);
                    var parameters = new NavigationParameters();
                    // A barcode takes precedence over a Data Matrix code, although the scan
                    // handlers already keep only one of them set.
                    if (_scannedStrichcode != null)
                    {
                        parameters.Add("strichcode", _scannedStrichcode);
                    }
                    else if (_scannedDataMatrixCode != null)
                    {
                        parameters.Add("datamatrixcode", _scannedDataMatrixCode);
                    }

                    // The "../" prefix makes Prism remove this page from the stack before pushing
                    // WareneingangPage, so going back from the receipt skips the order selection.
                    await Navigate("../" + nameof(WareneingangPage), parameters: parameters);
                }
            }
            finally
            {
                IgnoreScan = false;
            }
        }

        private void AlleBestellungenAnzeigen_Execute()
        {
            // Delegates to the base GoBackCommand instead of reloading here.
            GoBackCommand.Execute(null);
        }

        private void LieferungOhneBestellung_Execute()
        {
            // The alert is not awaited; it only tells the user that the function is not available.
            DialogService.DisplayAlertAsync("Lieferung ohne Bestellung", "Diese Funktion ist noch nicht verfügbar.", "Zurück");
        }

        private async void BestellungenAktualisieren_Execute()
        {
            // IsLoading is reset after Load returns; Load also restarts the sortiment update when
            // _updateSortiment is true and there is no error.
            IsLoading = true;
            await Load();
            IsLoading = false;
        }

        private void HideListOverlays_Execute(object obj)
        {
            // IsArtikelUnknown is cleared only while an overlay is shown, so otherwise tapping
            // does nothing.
            if (_showOverlay)
            {
                _showOverlay = false;
                IsArtikelUnknown = false;
            }
        }
    }
}
