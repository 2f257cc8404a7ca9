/*
 * Drives the app's start menu. It builds a fixed list of six menu buttons from feature flags. When
 * the page loads, it checks file-system and WLAN permissions and the server connection, and it
 * routes hardware key presses to move a selection or start the chosen function. Load runs
 * EnsureConnected, which connects to the server and may reset device data if the server's
 * Betriebsnummer or Modus differs from the stored one; Load then either sends the user to the
 * WifiPage or rebuilds the buttons. The key handler, Start_Execute and SelectButton all share the
 * current choice through _selectedButton, and each button picks its target page by the IsAIT flag
 * and by whether a session is open.
 */
using DalsaVia.Dependencies;
using DalsaVia.Resources.Enums;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using Prism.Unity;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Unity;

namespace DalsaVia.ViewModels
{
    public class StartPageViewModel : PageViewModelBase
    {
        #region Services

        private readonly IWareneingangService _wareneingangService;
        private readonly IStichtagsinventurService _stichtagsinventurService;
        private readonly IDeviceService _deviceService;
        private readonly ISichtkontrolleService _sichtkontrolleService;
        private readonly IUmlagerungService _umlagerungService;
        private readonly INachraeumlisteService nachraeumListeService;
        private readonly IPermanenteInventurService _permanenteInventurService;
        private readonly IUnityContainer _container;

        #endregion

        #region Private Fields

        /// <summary>
        /// Starts as an empty collection rather than null, so the LoadButtons call in the
        /// constructor can Clear and fill it right away.
        /// </summary>
        private ObservableCollection<MainPageButtonViewModel> _mainMenuButtons = new ObservableCollection<MainPageButtonViewModel>();
        /// <summary>
        /// Must be non-null before SelectButton or SelectNextMenuItem runs, because both read it.
        /// LoadButtons sets it to the Wareneingang button each time it rebuilds the list.
        /// </summary>
        private MainPageButtonViewModel _selectedButton;
        /// <summary>
        /// Feeds the Up, Down and Enter key handling. It is false only after EnsureConnected caught
        /// a RemoteException while the WifiState was not Connected.
        /// </summary>
        private bool _isConnected;

        #endregion

        #region Properties

        public ICommand Start { get; set; }
        public ICommand Reconnect { get; set; }

        public ObservableCollection<MainPageButtonViewModel> MainMenuButtons
        { 
            get => _mainMenuButtons;
            set => SetProperty(ref _mainMenuButtons, value);
        }

        public bool IsConnected
        { 
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }


        #endregion

        #region Constructor

        public StartPageViewModel(ILogger<StartPageViewModel> logger,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IDependencyService dependencyService,
            ISettingsService settingsService,
            IStatusService statusService,
            IWifiService wifiService,
            IUnityContainer container,
            IWareneingangService wareneingangService,
            IStichtagsinventurService stichtagsinventurService,
            IPermanenteInventurService permanenteInventurService,
            IDeviceService deviceService,
            IRealmDiagnosticsService realmDiagservice,
            IAppFeatureService appFeatureService,
            ISichtkontrolleService sichtkontrolleService,
            IUmlagerungService umlagerungService,
            INachraeumlisteService nachraeumListeService
            )
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmDiagservice, appFeatureService)
        {
            Title = "Start";
            _container = container;
            _wareneingangService = wareneingangService;
            _stichtagsinventurService = stichtagsinventurService;
            _permanenteInventurService = permanenteInventurService;
            _deviceService = deviceService;
            _sichtkontrolleService = sichtkontrolleService;
            _umlagerungService = umlagerungService;
            this.nachraeumListeService = nachraeumListeService;

            // If the Wifi feature flag is off, the command shows a "not available" alert and
            // stops. Otherwise it pushes WifiPage without parameters, unlike Load, which resets
            // the stack to it.
            Reconnect = new Command(async () =>
            {
                if (!_appFeatures.IsEnabled(FeatureFlag.Wifi))
                {
#region Log
                    await DialogService.DisplayAlertAsync("WLAN verbinden", "Diese Funktion ist noch nicht verfügbar.", "Zurück");
#endregion
                    return;
                }

                await TryNavigate("WifiPage", null, null);
            });

            Start = new Command<MainPageButtonViewModel>(Start_Execute);
            // Fills the menu once during construction so the page has buttons before Load runs.
            // Load rebuilds them later unless it redirects to the WifiPage.
            LoadButtons();
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Runs when the user comes back to this page. It makes each button raise a change for
        /// IsActive so the bindings re-evaluate session state, which may have started or ended on
        /// the page just left.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            foreach (var b in MainMenuButtons)
                b.Update();
        }

        protected override async Task Load()
        {
            var betriebsnr = SettingsService.Betriebsnummer;
            var mode = SettingsService.Modus;

            #region Log
            {
                ISystemAPI sapi = DependencyService.Get<ISystemAPI>();

                _logger.LogInformation("=== Systeminformationen ===");
                _logger.LogInformation("App-Version: " + sapi.VersionNumber);
                _logger.LogInformation("Build-ID: " + sapi.BuildNumber);
                _logger.LogInformation("Commit-Hash: " + sapi.CommitID);
                _logger.LogInformation("Gerätename: " + sapi.DeviceName);
                _logger.LogInformation("Seriennummer: " + sapi.DeviceSerialNumber);
                _logger.LogInformation("Modus: " + SettingsService.Modus);
                _logger.LogInformation("Betriebsnummer: " + betriebsnr);
                _logger.LogInformation("Apotheke: " + SettingsService.ApothekenName);
            }
            #endregion

            // A missing file-system permission only logs a warning and shows an alert; loading
            // carries on.
            if (!DependencyService.Get<IFileSystem>().HasPermission)
            {
                _logger.LogWarning("Die App hat nicht ausreichend Rechte für den Zugriff auf das Dateisystem.");
                #region Log
                await DialogService.DisplayAlertAsync(
                    "Warnung",
                    "Die App verhält sich möglicherweise nicht wie erwartet.\n\n" +
                    "Der Zugriff auf externe Verzeichnisse für diese App ist deaktiviert.\n\n" +
                    "Bitte wenden Sie sich an Ihren Bridalin-Kundenbetreuer.",
                    "Weiter");
                #endregion
            }

            // A missing WLAN permission is logged as an error and shown in an alert, but like the
            // check above it does not stop loading.
            if (!DependencyService.Get<IWifiAPI>().HasPermission)
            {
                _logger.LogError("Diese App hat nicht ausreichend Zugriffsrechte auf das WLAN.");
                #region Log
                await DialogService.DisplayAlertAsync(
                    "Fehler",
                    "Die App verhält sich möglicherweise nicht wie erwartet.\n\n" +
                    "Diese App hat nicht ausreichend Zugriffsrechte auf das WLAN.\n\n" +
                    "Bitte wenden Sie sich an Ihren Bridalin-Kundenbetreuer.",
                    "Weiter");
                #endregion
            }

            // The connection check runs before base.Load, and its result is kept until after
            // base.Load returns.
            bool openWifiPage = await EnsureConnected();

            await base.Load();

            // Redirects only when EnsureConnected asked for it and the Wifi feature is enabled.
            // The absolute path together with the "root" parameter replaces the navigation stack
            // with the WifiPage. In every other case the buttons are rebuilt, so their visibility
            // and availability follow the feature flags as they stand now.
            if (openWifiPage == true && _appFeatures.IsEnabled(FeatureFlag.Wifi))
            {
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("root", true);
                await TryNavigate("/NavigationPage/WifiPage", null, parameters);
            }
            else
            {
                LoadButtons();
            }
        }

        /// <summary>
        /// Returns true when the user should be sent to the WLAN configuration. As a side effect it
        /// sets IsConnected, and it may reset device data or reload server settings. The
        /// Betriebsnummer and Modus are captured here, before any server call, so they can be
        /// compared with the values fetched later.
        /// </summary>
        private async Task<bool> EnsureConnected()
        {
            var betriebsnr = SettingsService.Betriebsnummer;
            var mode = SettingsService.Modus;

            // updateInfo stays true only on the already-connected path, telling the block below to
            // fetch the mode and server settings itself. The not-yet-connected path does that
            // inline and clears the flag.
            bool updateInfo = true;
            bool isConnected = false;
            bool openWifiPage = false;
            bool showNotConnected = false;

            // Unconfigured case: the mode is Unknown and no connection attempt is in progress. No
            // server call is made, isConnected stays false and showNotConnected stays false, so
            // IsConnected still ends up true.
            if (SettingsService.Modus == ApplicationMode.Unknown &&
                SettingsService.WifiState != WifiState.Connecting)
            {
                #region Log
                _logger.LogWarning("Die App ist noch nicht eingerichtet, der Benutzer wird zur WLAN-Konfiguration umgeleitet.");
                #endregion
                openWifiPage = true;
            }
            else
            {
                try
                {
                    if (SettingsService.WifiState == WifiState.Connected)
                    {
                        await StatusService.ConnectToServer(false);
                        isConnected = true;
                    }
                    else
                    {
                        // Not yet connected: it connects with true, not false, then compares fresh
                        // server values with the ones captured above before loading settings.
                        await _statusService.ConnectToServer(true);

                        int newBetriebsnummer = await SettingsService.GetBetriebsnummer();
                        // A change counts only if a Betriebsnummer was stored before, so the first
                        // assignment does not reset data.
                        bool betriebsnummerChanged = (betriebsnr != newBetriebsnummer) && betriebsnr != null;

                        var newMode = await SettingsService.GetModus();
                        // For example, a stored mode of Unknown and a server mode of anything else
                        // gives modeChanged false, so first-time setup keeps the device data. A
                        // change from one known mode to another triggers ResetData.
                        bool modeChanged = (mode != newMode) && mode != ApplicationMode.Unknown;

                        if (betriebsnummerChanged || modeChanged)
                        {
                            await _deviceService.ResetData();
                        }

                        await SettingsService.LoadServerSettings(false);

                        isConnected = true;
                        // Clearing updateInfo stops the block below from fetching the mode and
                        // settings a second time or resetting again; this path has already done
                        // both.
                        updateInfo = false;
                        SettingsService.WifiState = WifiState.Connected;
                    }
                }
                catch (NotConnectedToWifiException ncex)
                {
                    openWifiPage = true;
                    _logger.LogWarning(ncex, "Das Gerät ist mit keinem WLAN verbunden. Der Benutzer wird zur WLAN-Konfiguration weitergeleitet.");
                }
                catch (RemoteException rex)
                {
                    // Server errors do not redirect to the WifiPage. The not-connected state is
                    // shown only if the WLAN was not already marked Connected.
                    showNotConnected = SettingsService.WifiState != WifiState.Connected;
#region Log
                    await DialogService.DisplayAlertAsync(rex.Title, rex.Message, "Weiter");
#endregion
                }
            }

            // Post-connection checks. On the already-connected path they fetch the server mode,
            // reset data if it differs from the stored mode, and reload server settings. Failures
            // in these calls are only logged, so a partial result still counts as connected.
            if (isConnected)
            {
                // When updateInfo is false this stays the stored Modus, so the comparison below
                // can only log a change and never triggers a second reset.
                var modusNeu = SettingsService.Modus;
                try
                {
                    if (updateInfo) modusNeu = await SettingsService.GetModus();
                }
                catch (RemoteException rex)
                {
#region Log
                    _logger.LogError(rex, "Fehler beim Abfragen des Modus");
#endregion
                }
                if (mode != modusNeu)
                {
#region Log
                    _logger.LogInformation("==== Modus geändert ====");
                    _logger.LogInformation("Modus: " + modusNeu);
#endregion
                    if (updateInfo)
                    {
#region Log
                        _logger.LogInformation("=> setze Daten zurück");
#endregion
                        await _deviceService.ResetData();
                    }
                }

                try
                {
                    if (updateInfo) await SettingsService.LoadServerSettings(false);
                }
                catch (RemoteException rex)
                {
#region Log
                    _logger.LogError(rex, "Fehler beim Abfragen der Apothekeninfo");
#endregion
                }

                // Compares the number captured on entry with the current setting after any reload,
                // and only logs the change.
                if (betriebsnr != SettingsService.Betriebsnummer)
                {
#region Log
                    _logger.LogInformation("==== Betriebsnummer geändert ====");
                    _logger.LogInformation("Betriebsnummer: " + SettingsService.Betriebsnummer);
                    _logger.LogInformation("Apotheke: " + SettingsService.ApothekenName);
#endregion
                }
            }

            // Only a RemoteException while not Connected makes this false; every other path,
            // including the redirect and unconfigured cases, leaves the page marked connected.
            IsConnected = !showNotConnected;

            return openWifiPage;
        }

        /// <summary>
        /// Hardware keys: Up and Down move the selection only while connected. Enter starts the
        /// selected function when connected and runs Reconnect otherwise. All other keys go to the
        /// base handler.
        /// </summary>
        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
            switch (key)
            {
                case PhysicalKey.Down:
                    if (IsConnected) SelectNextMenuItem(false);
                    break;

                case PhysicalKey.Up:
                    if (IsConnected) SelectNextMenuItem(true);
                    break;

                case PhysicalKey.Enter:
                    if (IsConnected)
                    {
                        Start.Execute(_selectedButton);
                    }
                    else
                    {
                        Reconnect.Execute(null);
                    }
                    break;

                default:
                    base.OnPhysicalKeyPressed(key);
                    break;
            }
        }

        /// <summary>
        /// The start page reports that neither confirm nor going back is possible.
        /// </summary>
        public override bool CanConfirm => false;
        public override bool CanGoBack => false;

        #endregion

        #region Button Handling

        /// <summary>
        /// Rebuilds all six buttons from scratch, so earlier button objects and their selection
        /// state are discarded. Visibility and availability come from the feature flags when the
        /// method runs, while IsActiveFunc closures check sessions live at each read.
        /// </summary>
        private void LoadButtons()
        {
            MainMenuButtons.Clear();

            MainMenuButtons.Add(new MainPageButtonViewModel
            {                
                Text = "Stichtagsinventur",
                Image = ImageSource.FromFile("stichtagsinventur.png"),
                
                IsVisible = true,

                IsAvailable = _appFeatures.IsEnabled(FeatureFlag.Stichtagsinventur),
                MustCheckServerVersionFor = FeatureFlag.Stichtagsinventur,
                PageAIT = "StichtagsinventurStartPage",
                PageAIT2 = "StichtagsinventurStartPage",

                ActivePageAIT = "StichtagsinventurPage",
                ActivePageAIT2 = "StichtagsinventurPage",
                IsActiveFunc = () => _stichtagsinventurService.CurrentSession != null
            });

            // Visible only when IsAIT2 is set and the AMVS flag is on. It has no IsActiveFunc, so
            // IsActive is always false for it.
            MainMenuButtons.Add(new MainPageButtonViewModel
            {
                Text = "AMVS",
                Image = ImageSource.FromFile("amvs.png"),
                IsVisible = IsAIT2 && _appFeatures.IsEnabled(FeatureFlag.AMVS),
                IsAvailable = _appFeatures.IsEnabled(FeatureFlag.AMVS)
            });

            MainMenuButtons.Add(new MainPageButtonViewModel
            {
                Text = "Permanente Inventur",
                Image = ImageSource.FromFile("permanente_inventur.png"),
                IsVisible = true,

                IsAvailable = _appFeatures.IsEnabled(FeatureFlag.PermanenteInventur),
                MustCheckServerVersionFor = FeatureFlag.PermanenteInventur,
                PageAIT = "PermanenteInventurStartPage",
                PageAIT2 = "PermanenteInventurStartPage",

                ActivePageAIT = "PermanenteInventurPage",
                ActivePageAIT2 = "PermanenteInventurPage",
                IsActiveFunc = () => _permanenteInventurService.CurrentSession != null
            });

            // Like AMVS, shown only when IsAIT2 is set and its flag is on, and it opens the same
            // page whether or not a session is open.
            MainMenuButtons.Add(new MainPageButtonViewModel
            {
                Text = "Umlagerung",
                PageAIT = "UmlagerungPage",
                PageAIT2 = "UmlagerungPage",

                ActivePageAIT = "UmlagerungPage",
                ActivePageAIT2 = "UmlagerungPage",
                IsActiveFunc = () => _umlagerungService.CurrentSession != null,

                Image = ImageSource.FromFile("umlagerung.png"),
                IsVisible = IsAIT2 && _appFeatures.IsEnabled(FeatureFlag.Umlagerung),
                IsAvailable = _appFeatures.IsEnabled(FeatureFlag.Umlagerung)
            });

            MainMenuButtons.Add(new MainPageButtonViewModel
            {
                Text = "Sichtkontrolle & NRL",
                Image = ImageSource.FromFile("sichtkontrolle.png"),
                IsVisible = true,
                IsAvailable = _appFeatures.IsEnabled(FeatureFlag.Sichtkontrolle),             
                
                PageAIT = "SichtkontrollePage",
                PageAIT2 = "SichtkontrollePage",

                ActivePageAIT = "SichtkontrollePage",
                ActivePageAIT2 = "SichtkontrollePage",
                IsActiveFunc = () =>
                {
                    return _sichtkontrolleService.CurrentSession != null ||
                           nachraeumListeService.CurrentSession != null;
                }             
            });

            // The assignment inside Add makes Wareneingang the selected button after each rebuild.
            // Its IsSelected = true keeps the view in step with _selectedButton.
            MainMenuButtons.Add(_selectedButton = new MainPageButtonViewModel
            {
                Text = "Wareneingang",
                Image = ImageSource.FromFile("wareneingang.png"),

                PageAIT = "AITBestellauswahlPage",
                PageAIT2 = "AIT2BestellauswahlPage",

                ActivePageAIT = "WareneingangPage",
                ActivePageAIT2 = "WareneingangPage",
                IsActiveFunc = () => _wareneingangService.CurrentSession != null,
                IsVisible = true,
                IsAvailable = true,
                IsSelected = true
            });
        }

        /// <summary>
        /// async void because the Command calls it directly; exceptions from the awaited calls are
        /// not returned to a caller. Nothing happens while CanNavigate is false.
        /// </summary>
        private async void Start_Execute(MainPageButtonViewModel button)
        {
            if (CanNavigate)
            {
                // The button becomes selected even if it then turns out to be unavailable or
                // blocked by the version check.
                SelectButton(button);

                if (button.IsAvailable)
                {
                    // Only buttons with MustCheckServerVersionFor set, Stichtagsinventur and
                    // Permanente Inventur, run the server ERP version check. If it fails, an alert
                    // whose text depends on IsAIT, IsAIT2 or neither is shown and nothing is
                    // opened.
                    if (button.MustCheckServerVersionFor != null && 
                        await _appFeatures.CheckServerERPVersionSatisfied(button.MustCheckServerVersionFor.Value) == false)
                    {
                        _logger.LogInformation("Um das Subprogramm {0} zu starten ist eine neuere Serverversion nötig.", button.Text);
#region Log
                        if (IsAIT)
                        {
                            await DialogService.DisplayAlertAsync(button.Text, "Diese Funktion benötigt eine neuere Version von AIT. Bitte spielen Sie das aktuelle AIT-Update ein.\n\nSollte keine neuere Version bereitstehen, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", "Zurück");
                        } 
                        else if (IsAIT2)
                        {
                            await DialogService.DisplayAlertAsync(button.Text, "Diese Funktion benötigt eine neuere Version von AIT2. Bitte wenden Sie sich an Ihren Bridalin-Kundenbetreuer.", "Zurück");
                        }
                        else
                        {
                            await DialogService.DisplayAlertAsync(button.Text, "Diese Funktion benötigt eine neuere Version des Server-ERPs.", "Zurück");
                        }
#endregion
                        return;
                    }

                    // Picks the target page by session state and platform. For example,
                    // Wareneingang with no open session opens "AITBestellauswahlPage" when IsAIT
                    // is set and "AIT2BestellauswahlPage" otherwise. With a session open it opens
                    // "WareneingangPage" either way. Anything not IsAIT uses the AIT2 page.
                    if (!button.IsActive)
                    {
                        if (IsAIT)
                            await Navigate(button.PageAIT, null, null);
                        else
                            await Navigate(button.PageAIT2, null, null);
                    }
                    else
                    {
                        if (IsAIT)
                            await Navigate(button.ActivePageAIT, null, null);
                        else
                            await Navigate(button.ActivePageAIT2, null, null);
                    }
                }
                else
                {
#region Log
                    await DialogService.DisplayAlertAsync(button.Text, "Diese Funktion ist noch nicht verfügbar.", "Zurück");
#endregion
                }
            }
        }

        /// <summary>
        /// Moves the selection one step and wraps at both ends, skipping hidden buttons. With six
        /// buttons and Wareneingang at index 5, Down goes 5 to 6, wraps to 0 and selects
        /// Stichtagsinventur. When IsAIT2 is off, Down from 0 skips hidden AMVS at 1 and lands on
        /// 2. The loop ends only because some buttons are always visible.
        /// </summary>
        private void SelectNextMenuItem(bool up)
        {
            int index = MainMenuButtons.IndexOf(_selectedButton);
            do
            {
                if (up) index--; else index++;
                // Wraps upward moves from the first button to the last.
                if (index == -1) index = MainMenuButtons.Count - 1;
                if (index == MainMenuButtons.Count) index = 0;
            } while (MainMenuButtons[index].IsVisible == false);
            SelectButton(MainMenuButtons[index]);
        }

        /// <summary>
        /// Clears the old flag before setting the new one. This way selecting the same button again
        /// leaves it selected, and exactly one button carries IsSelected.
        /// </summary>
        private void SelectButton(MainPageButtonViewModel button)
        {
            _selectedButton.IsSelected = false;
            button.IsSelected = true;
            _selectedButton = button;
        }
        #endregion 

        /// <summary>
        /// Menu entry data: the label, the icon, the pages to open for each platform flag, and
        /// whether a session is open.
        /// </summary>
        public class MainPageButtonViewModel : ButtonViewModel
        {
            public string Text { get; set; }
            public ImageSource Image { get; set; }
            /// <summary>
            /// Computed on each read from IsActiveFunc, so it reflects the session state at that
            /// moment; it is false when no function was given.
            /// </summary>
            public bool IsActive => IsActiveFunc != null && IsActiveFunc();
            public bool IsAvailable { get; set; }
            public FeatureFlag? MustCheckServerVersionFor { get; set; }
            public string PageAIT { get; set; }
            public string PageAIT2 { get; set; }
            public string ActivePageAIT { get; set; }
            public string ActivePageAIT2 { get; set; }
            /// <summary>
            /// The getter is private, so outside code can supply the session check but only
            /// IsActive can evaluate it.
            /// </summary>
            public Func<bool> IsActiveFunc { private get; set; }

            /// <summary>
            /// Declared with new, so it hides the base Update. Only calls made through a
            /// MainPageButtonViewModel reference, as in OnNavigatedTo, reach this version, which
            /// tells the bindings to re-read IsActive.
            /// </summary>
            public new void Update()
            {
                RaisePropertyChanged(nameof(IsActive));
            }
        }
    }
}
