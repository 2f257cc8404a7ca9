/*
 * Drives a Wi-Fi connection screen. It lists nearby networks, lets the user pick one or type one
 * in, and passes SSID, password and host (or a scanned QR payload) to the device service. The app
 * is then restarted unless the user declined to go on after a connection error. IsWifiSelected
 * switches between two modes. While it is false, a repeating timer refreshes the network list and
 * arrow keys move the highlight. While it is true, a credentials form is shown and Enter confirms.
 * The scanner is switched to Wi-Fi mode on construction and back to default when the page is left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DalsaVia.Dependencies;
using DalsaVia.Helper;
using DalsaVia.Resources;
using DalsaVia.Resources.Texts;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Wifi
{
    /// <summary>
    /// Page view model holding both the network list and the credentials form, switching between
    /// them through IsWifiSelected.
    /// </summary>
    public class WifiPageViewModel : PageViewModelBase
    {

        #region Constructor

        public WifiPageViewModel(ILogger logger, INavigationService navigationService, IPageDialogService dialogService,
            IDependencyService dependencyService, ISettingsService settingsService, IStatusService statusService, IWifiService wifiService, IDeviceService deviceService, IConfigService configService, IRealmDiagnosticsService realmDiagService, IAppFeatureService appFeatureService)
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmDiagService, appFeatureService)
        {
            Title = "WLAN verbinden";
            // Wi-Fi scan mode stays active for the whole time this page is shown; OnNavigatedFrom
            // sets it back to DEFAULT.
            Scanner.Service.ChangeSettings(new ScanSettings
            {
                Mode = ScanMode.WIFI
            });
            Scanner.Preference = ScannerPreference.Enabled;
            _deviceService = deviceService;
            _configService = configService;
            _systemAPI = dependencyService.Get<ISystemAPI>();

            // The host is worked out once from the configured URI and reused by both entry
            // commands. A value that System.Uri cannot parse as absolute makes the constructor
            // throw.
            string uri = _configService.LoadURI();
            string hostName = new Uri(uri).Host;

            // Picking a network always clears the password and resets the host. A null argument
            // only clears the highlight and does not open the form.
            SelectWifi = new Command<WifiViewModel>((wifi) =>
            {
                SelectedWifi = wifi;
                if (SelectedWifi != null)
                {
                    SSID = SelectedWifi.SSID;
                    Password = "";
                    Host = hostName;
                    IsWifiSelected = true;
                }
            });
            // One command instance backs both the on-screen button and EnterWifiManually, so the
            // button and the Enter key with nothing highlighted go through the same path.
            ButtonConnectManually.Command = EnterWifiManually = new Command(() =>
            {
                SSID = "";
                Password = "";
                Host = hostName;
                IsWifiSelected = true;
            });

            // Factory reset. It is ignored while CanNavigate is false and needs a confirmation.
            // ResetDevice gets a callback that lists SSIDs it could not remove. Afterwards the
            // page is reopened with root=true, which OnNavigatingTo stores in _isRootPage.
            LogoCommand = new Command(async () =>
            {
                if (!CanNavigate)
                {
                    return;
                }

                bool deleteResult = await DialogService.DisplayAlertAsync("App zurücksetzen", "Wollen Sie die App wirklich auf Werkseinstellungen zurücksetzen?\n\nDabei werden alle lokalen Daten" +
                                                                                               " und WLAN-Einstellungen gelöscht.\n\n" +
                                                                                               "Dies sollte nur durch einen Bridalin-Kundenbetreuer erfolgen.",
                                                                                               "Ja, zurücksetzen", "Abbrechen");

                if (deleteResult)
                {
                    await _deviceService.ResetDevice(async (ssids) =>
                    {
                        await DialogService.DisplayAlertAsync("Problem beim Löschen der WLANs",
                            $"Die nachfolgend gelisteten WLANs konnten nicht entfernt werden. Diese können aber über die Systemeinstellungen gelöscht werden.\n\nWLANs: {string.Join(", ", ssids)}", "OK");
                    });

                    NavigationParameters parameters = new NavigationParameters();
                    parameters.Add("root", true);

                    // The leading slash makes this an absolute Prism navigation, so the stack is
                    // replaced and this page becomes its root.
                    await Navigate("/NavigationPage/WifiPage", null, parameters);
                }
            });
        }

        public Command<WifiViewModel> SelectWifi { get; private set; }

        public Command EnterWifiManually { get; private set; }
        
        /*
         * End Constructor
         */

        #endregion

        #region Properties

        #region Overrides of PageViewModelBase

        public override bool CanShowWifiStatus
        {
            get { return false; }
        }

        /// <summary>
        /// Host is not part of this check, so only SSID and password gate Confirm; an empty
        /// password keeps Confirm disabled even for a selected network.
        /// </summary>
        public override bool CanConfirm
        {
            get { return IsWifiSelected && !string.IsNullOrEmpty(SSID) && !string.IsNullOrEmpty(Password); }
        }
        public bool HasError => false;
        public string ErrorMessage => null;

        #endregion
        
        /// <summary>
        /// Seconds between list refreshes, passed to TimeSpan.FromSeconds in StartLoadWifis.
        /// </summary>
        private const int UPDATE_INTERVAL = 10;
        private readonly IDeviceService _deviceService;
        private readonly IConfigService _configService;
        private readonly ISystemAPI _systemAPI;
        /// <summary>
        /// The latest LoadWifis task. It is only replaced once completed, so the timer and
        /// StartLoadWifis do not start a second scan while one is running.
        /// </summary>
        private Task _loadWifiTask = null;

        public ObservableCollection<WifiViewModel> WifiList
        {
            get => _wifiList;
            set => SetProperty(ref _wifiList, value);
        }

        public WifiViewModel SelectedWifi
        {
            get { return _selectedWifi; }
            // Moving the IsSelected flag from the old item to the new one keeps at most one list
            // item flagged. LoadWifis depends on this to restore the highlight after rebuilding
            // the list.
            set
            {
                if (_selectedWifi != null)
                {
                    _selectedWifi.IsSelected = false;
                }
                SetProperty(ref _selectedWifi, value);
                if (_selectedWifi != null)
                {
                    _selectedWifi.IsSelected = true;
                }
            }
        }

        public bool IsWifiSelected
        {
            get { return _isWifiSelected; }
            // Only real changes act here. Back and Confirm are re-evaluated because CanGoBack and
            // CanConfirm read this flag. Returning to the list restarts polling, because the timer
            // callback stops itself once the form opens.
            set
            {
                if (SetProperty(ref _isWifiSelected, value))
                {
                    GoBackCommand.ChangeCanExecute();
                    ConfirmCommand.ChangeCanExecute();

                    if (!_isWifiSelected)
                    {
                        StartLoadWifis();
                    }
                }
            }
        }

        public string SSID
        {
            get { return _ssid; }
            set
            {
                if (SetProperty(ref _ssid, value))
                {
                    // Each credential change re-evaluates CanConfirm so the Confirm button enables
                    // or disables as the user types.
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (SetProperty(ref _password, value))
                {
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        public string Host
        {
            get { return _host; }
            set
            {
                if (SetProperty(ref _host, value))
                {
                    ConfirmCommand.ChangeCanExecute();
                }
            }
        }

        public ButtonViewModel ButtonConnectManually
        {
            get => _buttonConnectManually;
            set => SetProperty(ref _buttonConnectManually, value);
        }

        #endregion
        
        #region Methods

        #region Overrides of PageViewModelBase

        /// <summary>
        /// The first refresh is awaited, so Load completes only after the list has been filled
        /// once.
        /// </summary>
        protected override async Task Load()
        {
            await base.Load();

            _betriebsnummerBefore = SettingsService.Betriebsnummer;
            StartLoadWifis();

            await _loadWifiTask;
        }


        /// <summary>
        /// Starts one scan right away, then a timer that rescans every UPDATE_INTERVAL seconds. The
        /// callback's return value keeps Device.StartTimer running only while the list is shown and
        /// the page is not destroyed. If it is called in form mode, no scan starts and the timer
        /// ends on its first tick.
        /// </summary>
        private void StartLoadWifis()
        {
            if (!IsWifiSelected)
            {
                if (_loadWifiTask == null || _loadWifiTask.IsCompleted)
                {
                    _loadWifiTask = LoadWifis();
                }
            }

            Device.StartTimer(TimeSpan.FromSeconds(UPDATE_INTERVAL), () =>
            {
                if (!IsWifiSelected && !IsDestroyed)
                {
                    if (_loadWifiTask == null || _loadWifiTask.IsCompleted)
                    {
                        _loadWifiTask = LoadWifis();
                    }
                }

                return !IsWifiSelected && !IsDestroyed;
            });
        }

        /// <summary>
        /// The "root" parameter marks this page as the stack root, which CanGoBack uses to block
        /// leaving the list.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.ContainsKey("root"))
            {
                _isRootPage = (bool)parameters["root"];
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Restores the default scan mode set aside in the constructor, so other pages do not
            // receive Wi-Fi scanning.
            Scanner.Service.ChangeSettings(new ScanSettings
            {
                Mode = ScanMode.DEFAULT
            });
        }

        /// <summary>
        /// Example: as root in list mode this is false, so Back is blocked. In form mode it is
        /// true, and GoBack only returns to the list.
        /// </summary>
        public override bool CanGoBack
        {
            get { return !(_isRootPage) || IsWifiSelected; }
        }

        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
            // In form mode Up and Down are swallowed so they never reach the base handler, and
            // Enter confirms only when CanConfirm allows it.
            if (IsWifiSelected)
            {
                switch (key)
                {
                    case PhysicalKey.Up:
                    case PhysicalKey.Down:
                        break;
                    case PhysicalKey.Enter:
                        if (ConfirmCommand.CanExecute(null))
                        {
                            ConfirmCommand.Execute(null);
                        }

                        break;
                    default:
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            }
            else
            {
                // In list mode Up and Down move the highlight through SelectNext. Enter opens the
                // form for the highlighted network, or the manual form when nothing is
                // highlighted.
                switch (key)
                {
                    case PhysicalKey.Up:
                        SelectedWifi = SelectNext(_wifiList, _buttonConnectManually, SelectedWifi, true);
                        break;
                    case PhysicalKey.Down:
                        SelectedWifi = SelectNext(_wifiList, _buttonConnectManually, SelectedWifi, false);
                        break;
                    case PhysicalKey.Enter:
                        if (SelectedWifi != null)
                        {
                            SelectWifi.Execute(SelectedWifi);
                        }
                        else
                        {
                            EnterWifiManually.Execute(null);
                        }

                        break;
                    default:
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            }
        }

        /// <summary>
        /// The raw scanned text goes straight to ChangeWifi; a FormatException raised while
        /// handling it is reported as an unreadable QR code.
        /// </summary>
        protected override async void OnQrCodeScanned(string data)
        {
            await ChangeWifi(data);
        }

        protected override async Task GoBack()
        {
            // Back in form mode closes the form and returns to the list, which restarts polling
            // through the IsWifiSelected setter, instead of leaving the page.
            if (!IsWifiSelected)
            {
                await base.GoBack();
            }
            else
            {
                IsWifiSelected = false;
            }
        }

        /// <summary>
        /// backToStart is not used here; ChangeWifi calls base.Confirm(true) itself once the switch
        /// has gone through.
        /// </summary>
        protected override async Task Confirm(bool backToStart)
        {
            await ChangeWifi();
        }

        #endregion

        /// <summary>
        /// Shared by Confirm (form values) and QR scanning (raw payload). It shows a loading
        /// overlay, lets the device service report progress and errors through delegates, and
        /// reboots the app on success. Listed exception types are shown as dialogs; any other type
        /// propagates after the finally block.
        /// </summary>
        private async Task ChangeWifi(string qr = null)
        {
            try
            {
                IsLoading = true;
                LoadingText = "WLAN wird verbunden";
                // Starts true and is changed only by errDelegate. If the service never reports an
                // error, the app is rebooted.
                bool? shouldRebootApp = true;

                // Called by the device service when the server cannot be reached. The user's
                // answer is returned so the service knows whether to continue, and it is also
                // stored so that "Abbrechen" skips the reboot.
                ConnectErrorShouldProceedDelegate errDelegate = async (ex, host) =>
                {
                    string text = "";
                    if (ex is RemoteException)
                    {
                        text = "Fehler: '";
                        text += (ex as RemoteException).Title;
                        text += "'\n";
                    }
                    else if (ex is NotConnectedToWifiException)
                    {
                        text = "Fehler: 'Mit keinem WLAN verbunden'\n";
                    }

                    text += "Soll trotzdem fortgefahren werden?";
                    var result = await DialogService.DisplayAlertAsync("Fehler beim Verbinden mit dem Server", text, "Fortfahren",
                        "Abbrechen");
                    _logger.LogInformation("Beim WLAN-Wechsel konnte die Verbindung zum Server nicht hergestellt werden und es wird {0} fortgefahren.", result ? "trotzdem" : "nicht");
                    shouldRebootApp = result;
                    return result;
                };

                // Progress texts from the service replace the overlay text while the switch runs.
                Action<string> statusDelegate = (statusText) =>
                {
                    LoadingText = statusText;
                };

                if (qr == null)
                {
                    await _deviceService.ChangeWifi(SSID,
                                               Password,
                                               Host, errDelegate, statusDelegate);
                }
                else
                {
                    await _deviceService.ChangeWifi(qr, errDelegate, statusDelegate);
                }

                // With a debugger attached, an explanatory dialog is shown and base.Confirm still
                // runs, but RebootApp is skipped, since an automatic restart does not work under
                // the debugger.
                if (shouldRebootApp.Value)
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        await DialogService.DisplayAlertAsync("Debugger",
                            "Wenn die Anwendung mit dem Debugger gestartet wurde, funktioniert der automatische Neustart nicht.\n\nBitte die App selbst neu starten oder ohne dem Debugger testen.",
                            "Weiter");
                    }
                    await base.Confirm(true);

                    if (!System.Diagnostics.Debugger.IsAttached)
                    {
                        _systemAPI.RebootApp();
                    }
                }

                // The finally block still runs after this return, so the overlay is cleared on
                // success too.
                return;
            }
            catch (WifiException e)
            {
                _logger.LogError(e, "Fehler beim Verbinden mit dem WLAN");
                await DialogService.DisplayAlertAsync("Fehler beim Verbinden mit dem WLAN", e.Message, "Weiter");
            }
            catch (FormatException e)
            {
                _logger.LogError(e, "Fehler beim Parsen des QR-Codes");
                await DialogService.DisplayAlertAsync("Fehler beim Verbinden mit dem WLAN", "Fehler beim Lesen des QR-Codes. Stellen Sie sicher, dass Sie den richtigen QR-Code gescannt haben.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", "Weiter");
            }
            catch (RemoteException e)
            {
                _logger.LogError(e, "Fehler beim Verbinden mit dem Server");
                await DialogService.DisplayAlertAsync("Fehler beim Verbinden mit dem Server", $"Die Verbindung mit dem Server konnte nicht erfolgreich hergestellt werden.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", "Weiter");
            }
            catch (ApplicationException e)
            {
                _logger.LogError(e, "Fehler beim Schreiben der Konfiguration");
                await DialogService.DisplayAlertAsync("Fehler beim Schreiben der Konfiguration", $"Die Verbindung mit dem Server konnte nicht erfolgreich hergestellt werden.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", "Weiter");
            }
            finally
            {
                // Always hides the overlay and restores this page's default loading text, whether
                // the switch succeeded, failed with a handled exception or threw something else.
                IsLoading = false;
                LoadingText = Messages.PageLoading[nameof(WifiPageViewModel)];
            }
        }

        /// <summary>
        /// Rebuilds the list in descending signal order. Existing view model instances are reused
        /// by SSID, so their IsSelected flag survives the refresh. Networks missing from the new
        /// scan drop out. If the highlighted one is among them, SelectedWifi becomes null and its
        /// flag is cleared by the setter.
        /// </summary>
        private async Task LoadWifis()
        {
            List<ConnectionStatus> result = await _wifiService.AvailableWifis();
            List<WifiViewModel> wifis = WifiList.ToList();
            WifiList.Clear();

            foreach (var status in result.OrderByDescending(r => r.SignalStrength))
            {
                WifiViewModel wifi = wifis.FirstOrDefault(w => w.SSID == status.SSID);
                if (wifi == null)
                {
                    wifi = new WifiViewModel {SSID = status.SSID};
                }

                wifi.SignalStrength = status.SignalStrength.GetSignalStrengthDiscrete();
                wifi.IsConnected = status.IsConnected;
                WifiList.Add(wifi);
            }

            // Re-applies the highlight, because clearing the collection does not reset the
            // IsSelected flags kept on reused items.
            SelectedWifi = WifiList.Where(w => w.IsSelected).FirstOrDefault();
        }

        #endregion

        #region Data

        /// <summary>
        /// Set only from the "root" navigation parameter and false otherwise.
        /// </summary>
        private bool _isRootPage;
        private WifiViewModel _selectedWifi;
        private bool _isWifiSelected;
        private string _ssid;
        private string _password;
        private string _host;
        private int? _betriebsnummerBefore;
        private ObservableCollection<WifiViewModel> _wifiList = new ObservableCollection<WifiViewModel>();
        /// <summary>
        /// Always visible; its command is attached in the constructor.
        /// </summary>
        private ButtonViewModel _buttonConnectManually = new ButtonViewModel() { IsVisible = true };

        #endregion
    }

    /// <summary>
    /// One list row. Only IsSelected raises change notifications. SSID, IsConnected and
    /// SignalStrength are plain properties set from within this assembly, so updates to them on a
    /// reused instance raise no PropertyChanged.
    /// </summary>
    public class WifiViewModel : Prism.Mvvm.BindableBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public string SSID { get; internal set; }
        /// <summary>
        /// Constant true; nothing in this class can hide a row.
        /// </summary>
        public bool IsVisible
        {
            get { return true; }
        }
        public bool IsConnected { get; internal set; }
        public double SignalStrength { get; internal set; }

    }
}
