/*
 * A shared base view model for pages in a Prism and Xamarin.Forms app. It coordinates the page
 * lifecycle: loading runs on first appearance, and several flags (loading, appearing,
 * disappearing, navigated away, processing a scan) mark a transition in progress, which disables
 * the back, confirm and Wifi commands. The base wires barcode scanner events and physical key
 * presses while the page is visible and removes them when it leaves. Scans and keys go to virtual
 * hooks that derived pages override. Navigation helpers add timed delays and a loading overlay,
 * and a timer refreshes the Wifi status until the page is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using AIT2.Poco.Light;
using DalsaVia.Dependencies;
using DalsaVia.Resources;
using DalsaVia.Resources.Enums;
using DalsaVia.Resources.Texts;
using DalsaVia.Services;
using DalsaVia.Views.Common;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Common;

/// <summary>
/// Derived pages override the virtual hooks (Load, AfterLoad, the On...Scanned methods,
/// OnPhysicalKeyPressed) and the CanGoBack, CanConfirm and CanShowWifiStatus properties rather than
/// handling events themselves.
/// </summary>
public class PageViewModelBase : BindableBase, INavigationAware, INavigatedAware, INavigatingAware, IDestructible
{
	/// <summary>
	/// Pairs the scanner service with this page's scan preference. Start and Stop report a
	/// BarcodeException to the user in a dialog, while the button methods only log it; all four
	/// return false on that exception and true otherwise.
	/// </summary>
	public class ScannerSettings
	{
		private IPageDialogService _dialogService;

		private ILogger _logger;

		/// <summary>
		/// OnAppearing reads this: Enabled starts the scanner, Disabled stops it and registers no
		/// scan handlers, Ignore registers handlers that reject every scan with a message, and
		/// LongPress registers handlers without starting or stopping the scanner.
		/// </summary>
		public ScannerPreference Preference { get; set; } = ScannerPreference.Disabled;

		public IBarcodeScanner Service { get; private set; }

		public ScannerSettings(IBarcodeScanner service, IPageDialogService dialogService, ILogger logger)
		{
			Service = service;
			_dialogService = dialogService;
			_logger = logger;
		}

		public async Task<bool> Start()
		{
			try
			{
				await Service.Start();
				return true;
			}
			catch (BarcodeException ex)
			{
				await _dialogService.DisplayAlertAsync("Fehler", ex.Message, "Weiter");
				return false;
			}
		}

		public async Task<bool> Stop()
		{
			try
			{
				Service.Stop();
				return true;
			}
			catch (BarcodeException ex)
			{
				await _dialogService.DisplayAlertAsync("Fehler", ex.Message, "Weiter");
				return false;
			}
		}

		public bool ScanButtonDown()
		{
			try
			{
				Service.ScanButtonDown();
				return true;
			}
			catch (BarcodeException ex)
			{
				_logger.LogError(ex, "Fehler beim Scanner aufgetreten.");
				return false;
			}
		}

		public bool ScanButtonUp()
		{
			try
			{
				Service.ScanButtonUp();
				return true;
			}
			catch (BarcodeException ex)
			{
				_logger.LogError(ex, "Fehler beim Scanner aufgetreten.");
				return false;
			}
		}
	}

	public enum ScannerPreference
	{
		Enabled,
		Disabled,
		Ignore,
		LongPress
	}

	public const string ParamShouldReloadLager = "ReloadLager";

	/// <summary>
	/// Static, so it is shared by every page view model for the life of the process; the extra 1000
	/// ms first-load delay is paid once per concrete view model type, not once per instance.
	/// </summary>
	private static HashSet<Type> _classesLoaded = new HashSet<Type>();

	/// <summary>
	/// Like _classesLoaded, but for the extra 50 ms added to back and confirm animations the first
	/// time a type plays them.
	/// </summary>
	private static HashSet<Type> _classesBack = new HashSet<Type>();

	protected readonly ILogger _logger;

	protected readonly IStatusService _statusService;

	protected readonly IWifiService _wifiService;

	protected readonly IRealmDiagnosticsService _realmDiagService;

	protected readonly IAppFeatureService _appFeatures;

	private const int DELAY_DEFAULT_MS = 500;

	private const int DELAY_DEFAULT_FIRST_MS = 1000;

	private const int WIFI_UPDATE_INTERVAL = 5;

	/// <summary>
	/// Static so that the flag set by a page going back or confirming is still set when the
	/// destination page's OnNavigatingTo and OnAppearing run; OnAppearing clears both.
	/// </summary>
	private static bool _isNavigatingBack;

	private static bool _isNavigatingConfirmed;

	private readonly IPhysicalKeyboard _physicalKeyboard;

	private readonly IBarcodeScanner _barcodeScanner;

	private readonly ISystemAPI _systemInfo;

	/// <summary>
	/// Matches one or more digits only, so an empty string fails as well.
	/// </summary>
	protected readonly Regex pznCheckRegex = new Regex("^[0-9]+$", RegexOptions.Compiled);

	/// <summary>
	/// Makes Cleanup run once even though both OnDisappearing and OnNavigatedFrom call it;
	/// OnAppearing resets it.
	/// </summary>
	private bool _cleanedUp;

	protected bool IsDestroyed { get; private set; }

	private string _title;

	private bool _firstAppearance = true;

	/// <summary>
	/// Starts true so the page shows its loading state until the first OnAppearing finishes.
	/// </summary>
	private bool _isLoading = true;

	private bool _isLoadingWithAnimation = true;

	/// <summary>
	/// Plain field without change notification; it blocks CanNavigate and key handling during the
	/// delays in Navigate before NavigatedAway takes over.
	/// </summary>
	private bool _isNavigatingAway;

	private bool _isAppearing;

	private bool _isDisappearing;

	private bool _navigatedAway;

	private bool _isProcessingScan;

	private string _loadingText = "Lade";

	private bool _isMainMenuOverlay;

	private bool _canCloseMainMenuOverlay;

	private bool _isMenuOpen;

	private bool _isLeftHanded;

	/// <summary>
	/// Nullable so AppMode reads as AIT2 until Load copies the mode from settings.
	/// </summary>
	private ApplicationMode? _appMode;

	private bool _isWifiInfoOpen;

	private int _wifiSignalStrength = 42;

	private string _wifiLabel;

	private string _wifiStatusText;

	private bool _isHelpCommandVisible;

	protected INavigationService NavigationService { get; private set; }

	protected IPageDialogService DialogService { get; private set; }

	protected ISettingsService SettingsService { get; private set; }

	protected IStatusService StatusService { get; private set; }

	protected IDependencyService DependencyService { get; private set; }

	public string Title
	{
		get
		{
			return _title;
		}
		set
		{
			SetProperty(ref _title, value, "Title");
		}
	}

	public bool IsLoading
	{
		get
		{
			return _isLoading;
		}
		set
		{
			// Only on an actual change, the gated commands are re-queried and IsTransitioning,
			// which depends on this flag, is announced. IsAppearing, IsDisappearing and
			// NavigatedAway use the same pattern.
			if (SetProperty(ref _isLoading, value, "IsLoading"))
			{
				GoBackCommand.ChangeCanExecute();
				ConfirmCommand.ChangeCanExecute();
				WifiCommand.ChangeCanExecute();
				RaisePropertyChanged("IsTransitioning");
			}
		}
	}

	public bool IsLoadingWithAnimation
	{
		get
		{
			return _isLoadingWithAnimation;
		}
		set
		{
			SetProperty(ref _isLoadingWithAnimation, value, "IsLoadingWithAnimation");
		}
	}

	public bool IsAppearing
	{
		get
		{
			return _isAppearing;
		}
		set
		{
			if (SetProperty(ref _isAppearing, value, "IsAppearing"))
			{
				GoBackCommand.ChangeCanExecute();
				ConfirmCommand.ChangeCanExecute();
				WifiCommand.ChangeCanExecute();
				RaisePropertyChanged("IsTransitioning");
			}
		}
	}

	public bool IsDisappearing
	{
		get
		{
			return _isDisappearing;
		}
		set
		{
			if (SetProperty(ref _isDisappearing, value, "IsDisappearing"))
			{
				GoBackCommand.ChangeCanExecute();
				ConfirmCommand.ChangeCanExecute();
				WifiCommand.ChangeCanExecute();
				RaisePropertyChanged("IsTransitioning");
			}
		}
	}

	/// <summary>
	/// True while any transition flag is set, e.g. loading=false, appearing=false,
	/// disappearing=true gives true.
	/// </summary>
	public bool IsTransitioning
	{
		get
		{
			if (!IsLoading && !IsAppearing && !IsDisappearing)
			{
				return NavigatedAway;
			}
			return true;
		}
	}

	public bool NavigatedAway
	{
		get
		{
			return _navigatedAway;
		}
		set
		{
			if (SetProperty(ref _navigatedAway, value, "NavigatedAway"))
			{
				GoBackCommand.ChangeCanExecute();
				ConfirmCommand.ChangeCanExecute();
				WifiCommand.ChangeCanExecute();
				RaisePropertyChanged("IsTransitioning");
			}
		}
	}

	public bool IsProcessingScan
	{
		get
		{
			return _isProcessingScan;
		}
		set
		{
			// Derived pages set this while handling a scan; new scans are rejected and the gated
			// commands disabled until it is cleared. It is not part of IsTransitioning, so that
			// property is not raised.
			if (SetProperty(ref _isProcessingScan, value, "IsProcessingScan"))
			{
				GoBackCommand.ChangeCanExecute();
				ConfirmCommand.ChangeCanExecute();
				WifiCommand.ChangeCanExecute();
			}
		}
	}

	/// <summary>
	/// The backing field is static, but the change notification reaches only this instance's
	/// bindings; OnNavigatingTo re-raises it for the destination page.
	/// </summary>
	public bool IsNavigatingBack
	{
		get
		{
			return _isNavigatingBack;
		}
		set
		{
			SetProperty(ref _isNavigatingBack, value, "IsNavigatingBack");
		}
	}

	public bool IsNavigatingConfirmed
	{
		get
		{
			return _isNavigatingConfirmed;
		}
		set
		{
			SetProperty(ref _isNavigatingConfirmed, value, "IsNavigatingConfirmed");
		}
	}

	public bool IsMainMenuOverlay
	{
		get
		{
			return _isMainMenuOverlay;
		}
		set
		{
			SetProperty(ref _isMainMenuOverlay, value, "IsMainMenuOverlay");
		}
	}

	public bool CanCloseMainMenuOverlay
	{
		get
		{
			return _canCloseMainMenuOverlay;
		}
		set
		{
			SetProperty(ref _canCloseMainMenuOverlay, value, "CanCloseMainMenuOverlay");
		}
	}

	public string LoadingText
	{
		get
		{
			return _loadingText;
		}
		set
		{
			SetProperty(ref _loadingText, value, "LoadingText");
		}
	}

	public bool IsMenuOpen
	{
		get
		{
			return _isMenuOpen;
		}
		set
		{
			SetProperty(ref _isMenuOpen, value, "IsMenuOpen");
		}
	}

	public bool IsLeftHanded
	{
		get
		{
			return _isLeftHanded;
		}
		set
		{
			// Raised unconditionally because IsRightHanded is the negation of the same field.
			SetProperty(ref _isLeftHanded, value, "IsLeftHanded");
			RaisePropertyChanged("IsRightHanded");
		}
	}

	public bool IsRightHanded
	{
		get
		{
			return !_isLeftHanded;
		}
		set
		{
			SetProperty(ref _isLeftHanded, !value, "IsRightHanded");
			RaisePropertyChanged("IsLeftHanded");
		}
	}

	public ApplicationMode AppMode
	{
		get
		{
			return _appMode ?? ApplicationMode.AIT2;
		}
		set
		{
			if (SetProperty(ref _appMode, value, "AppMode"))
			{
				RaisePropertyChanged("IsAIT");
				RaisePropertyChanged("IsAIT2");
			}
		}
	}

	public bool IsWifiInfoOpen
	{
		get
		{
			return _isWifiInfoOpen;
		}
		set
		{
			SetProperty(ref _isWifiInfoOpen, value, "IsWifiInfoOpen");
		}
	}

	public int WifiSignalStrength
	{
		get
		{
			return _wifiSignalStrength;
		}
		set
		{
			SetProperty(ref _wifiSignalStrength, value, "WifiSignalStrength");
		}
	}

	public string WifiLabel
	{
		get
		{
			return _wifiLabel;
		}
		set
		{
			SetProperty(ref _wifiLabel, value, "WifiLabel");
		}
	}

	public string WifiStatusText
	{
		get
		{
			return _wifiStatusText;
		}
		set
		{
			SetProperty(ref _wifiStatusText, value, "WifiStatusText");
		}
	}

	/// <summary>
	/// Virtual so a page can hide the Wifi panel even when the Wifi feature flag is on.
	/// </summary>
	public virtual bool CanShowWifiStatus => _appFeatures.IsEnabled(FeatureFlag.Wifi);

	public bool IsAIT => AppMode == ApplicationMode.AIT;

	public bool IsAIT2 => AppMode == ApplicationMode.AIT2;

	public ScannerSettings Scanner { get; set; }

	public Command LogoCommand { get; protected set; }

	public Command ConfirmCommand { get; set; }

	public Command GoBackCommand { get; set; }

	public bool IsHelpCommandVisible
	{
		get
		{
			return _isHelpCommandVisible;
		}
		set
		{
			SetProperty(ref _isHelpCommandVisible, value, "IsHelpCommandVisible");
		}
	}

	public Command HelpCommand { get; set; }

	public Command WifiCommand { get; set; }

	public Command CloseWifiCommand { get; set; }

	public Command OpenMenuCommand { get; set; }

	public Command CloseMenuCommand { get; set; }

	public Command ShowLagerkapazitaet { get; protected set; }

	public Command ChangeWifiCommand { get; protected set; }

	public Command LeftHandCommand { get; set; }

	public Command RightHandCommand { get; set; }

	public Command SettingsCommand { get; set; }

	public Command InfoCommand { get; set; }

	public ICommand ScanTouchDown { get; private set; }

	public ICommand ScanTapped { get; private set; }

	public ICommand CancelScan { get; private set; }

	public ICommand CloseMainMenuOverlay { get; set; }

	public virtual bool CanGoBack => true;

	public virtual bool CanConfirm => false;

	/// <summary>
	/// False while the page disappears, has navigated away, or is inside Navigate's pre-navigation
	/// delay.
	/// </summary>
	public bool CanNavigate
	{
		get
		{
			if (!IsDisappearing && !NavigatedAway)
			{
				return !_isNavigatingAway;
			}
			return false;
		}
	}

	public PageViewModelBase(ILogger logger, INavigationService navigationService, IPageDialogService dialogService, IDependencyService dependencyService, ISettingsService settingsService, IStatusService statusService, IWifiService wifiService, IRealmDiagnosticsService realmdiagService, IAppFeatureService appFeatureService)
	{
		_logger = logger;
		_statusService = statusService;
		_wifiService = wifiService;
		_realmDiagService = realmdiagService;
		_appFeatures = appFeatureService;
		NavigationService = navigationService;
		DialogService = dialogService;
		SettingsService = settingsService;
		StatusService = statusService;
		DependencyService = dependencyService;
		// Platform services are resolved once here and kept for the lifetime of the instance.
		_physicalKeyboard = dependencyService.Get<IPhysicalKeyboard>();
		_barcodeScanner = dependencyService.Get<IBarcodeScanner>();
		_systemInfo = DependencyService.Get<ISystemAPI>();
		// Each command's CanExecute is re-queried whenever one of the transition flags changes;
		// see the property setters above.
		ConfirmCommand = new Command(async delegate
		{
			await Confirm();
		}, Confirm_CanExecute);
		GoBackCommand = new Command(async delegate ()
		{
			await GoBack();
		}, GoBack_CanExecute);
		IsHelpCommandVisible = _appFeatures.IsEnabled(FeatureFlag.Help);
		HelpCommand = new Command(delegate ()
		{
			DialogService.DisplayAlertAsync("Hilfe", "Diese Funktion ist noch nicht verfügbar.", "Zurück");
		});
		// With the feature off it shows a not-available dialog; with it on, the panel opens only
		// if CanShowWifiStatus allows it, after refreshing the values so none are stale.
		WifiCommand = new Command(async delegate ()
		{
			if (!_appFeatures.IsEnabled(FeatureFlag.Wifi))
			{
				await DialogService.DisplayAlertAsync("WLAN wechseln", "Diese Funktion ist noch nicht verfügbar.", "Zurück");
			}
			else if (CanShowWifiStatus)
			{
				UpdateWifiStatus();
				IsWifiInfoOpen = true;
			}
		}, ShowWifi_CanExecute);
		// Closes the panel before navigating; TryNavigate does nothing if CanNavigate is false.
		ChangeWifiCommand = new Command(async delegate ()
		{
			IsWifiInfoOpen = false;
			await TryNavigate("WifiPage");
		});
		CloseWifiCommand = new Command(delegate ()
		{
			IsWifiInfoOpen = false;
		});
		OpenMenuCommand = new Command(delegate ()
		{
			IsMenuOpen = true;
		});
		CloseMenuCommand = new Command(delegate ()
		{
			IsMenuOpen = false;
		});
		// Persists the choice and updates the binding; OnAppearing and DoOnPhysicalKeyPressed read
		// the setting again.
		LeftHandCommand = new Command(delegate ()
		{
			settingsService.IsLeftHanded = true;
			IsLeftHanded = true;
		});
		RightHandCommand = new Command(delegate ()
		{
			settingsService.IsLeftHanded = false;
			IsLeftHanded = false;
		});
		SettingsCommand = new Command(async delegate ()
		{
			IsMenuOpen = false;
			if (_appFeatures.IsEnabled(FeatureFlag.Settings))
			{
				await TryNavigateNotAgain("EinstellungenPage");
			}
			else
			{
				await DialogService.DisplayAlertAsync("Einstellungen", "Diese Funktion ist noch nicht verfügbar.", "Zurück");
			}
		});
		InfoCommand = new Command(ShowInfo);
		// Scanner is assigned further down in this constructor, before any view can run this
		// command.
		ScanTouchDown = new Command(delegate ()
		{
			Scanner.ScanButtonDown();
		});
		// Both properties hold the same command instance; a tap and a cancel each release the scan
		// button.
		ScanTapped = (CancelScan = new Command(delegate ()
		{
			Scanner.ScanButtonUp();
		}));
		LogoCommand = new Command(delegate ()
		{
		});
		IsLeftHanded = settingsService.IsLeftHanded;
		// Created after the commands, with the default Disabled preference; derived constructors
		// can change Preference before the first OnAppearing.
		Scanner = new ScannerSettings(_barcodeScanner, DialogService, _logger);
		// The key is the concrete type name, so a derived class FooViewModel looks up
		// "FooViewModel"; if there is no entry, the default text remains.
		if (Messages.PageLoading.TryGetValue(GetType().Name, out var value))
		{
			LoadingText = value;
		}
	}

	/// <summary>
	/// Expected to run each time the page becomes visible. The return animation and flag reset run
	/// even after a scanner start error.
	/// </summary>
	public virtual async void OnAppearing()
	{
		bool wasLoading = IsLoading;
		_physicalKeyboard.KeyPressed += DoOnPhysicalKeyPressed;
		bool startScanner = Scanner.Preference == ScannerPreference.Enabled;
		bool stopScanner = Scanner.Preference == ScannerPreference.Disabled;
		// Unregistering first keeps handlers from being added twice when a page appears again;
		// removing a handler that is not attached has no effect on a C# event.
		UnregisterBarcodeScanners();
		if (Scanner.Preference != ScannerPreference.Disabled)
		{
			RegisterBarcodeScanners();
		}
		if (stopScanner)
		{
			_barcodeScanner.Stop();
		}
		try
		{
			// On the first appearance, loading, scanner start and a 500 ms minimum delay run
			// concurrently, so the overlay lasts at least 500 ms. The first instance of each type
			// waits another 1000 ms.
			if (_firstAppearance)
			{
				Task loadTask = Load();
				Task scannerStartTask = (startScanner ? _barcodeScanner.Start() : Task.CompletedTask);
				Task minimumDelayTask = Task.Delay(DELAY_DEFAULT_MS);
				await Task.WhenAll(loadTask, scannerStartTask, minimumDelayTask);
				if (!_classesLoaded.Contains(GetType()))
				{
					_classesLoaded.Add(GetType());
					await Task.Delay(DELAY_DEFAULT_FIRST_MS);
				}
			}
			else if (startScanner && !Scanner.Service.IsRunning)
			{
				// On later appearances the scanner is restarted only if it stopped; the overlay is
				// raised only when it was not already showing.
				if (!wasLoading)
				{
					if (Messages.PageLoading.TryGetValue(GetType().Name, out var value))
					{
						LoadingText = value;
					}
					else
					{
						LoadingText = "Initialisiere Scanner";
					}
					IsLoading = true;
				}
				await _barcodeScanner.Start();
			}
		}
		catch (BarcodeException)
		{
			// Only BarcodeException from either start path is turned into a dialog here.
			await DialogService.DisplayAlertAsync("Fehler", "Fehler beim Starten des Barcode-Scanners", "Weiter");
		}
		// Return animation after a back or confirm: 130 ms, plus 50 ms the first time this type
		// plays it.
		if (!_firstAppearance && (IsNavigatingBack || IsNavigatingConfirmed))
		{
			IsAppearing = true;
			if (!_classesBack.Contains(GetType()))
			{
				_classesBack.Add(GetType());
				await Task.Delay(50);
			}
			await Task.Delay(130);
		}
		IsNavigatingBack = false;
		IsNavigatingConfirmed = false;
		// The first appearance ends loading. Later appearances restore the state captured on
		// entry, which also removes an overlay raised only for a scanner restart.
		IsLoading = _firstAppearance ? false : wasLoading;
		IsAppearing = false;
		IsDisappearing = false;
		NavigatedAway = false;
		_firstAppearance = false;
		// Re-arms Cleanup for the next disappearance.
		_cleanedUp = false;
		IsLeftHanded = SettingsService.IsLeftHanded;
		// Runs after every flag is reset, so derived code sees a settled page.
		AfterLoad();
	}

	/// <summary>
	/// OnNavigatedFrom also calls Cleanup; the _cleanedUp flag makes the second call a no-op.
	/// </summary>
	public virtual void OnDisappearing()
	{
		Cleanup();
	}

	protected void ShowScanError(string message, MessageLocation location)
	{
		_barcodeScanner.ShowErrorMessage(message, location);
	}

	/// <summary>
	/// All three scan handlers share this gate: a scan arriving while a previous one is being
	/// processed, or on a page with preference Ignore, is rejected with an on-device message;
	/// otherwise it goes to the virtual hook.
	/// </summary>
	private void _barcodeScanner_StrichcodeScanned(AIT2StrichcodeLightPoco data)
	{
		if (IsProcessingScan)
		{
			_barcodeScanner.ShowErrorMessage("Der Scan wurde nicht verarbeitet. Die letzte Position wurde noch nicht abgeschlossen.", MessageLocation.CENTER);
		}
		else if (Scanner.Preference == ScannerPreference.Ignore)
		{
			_barcodeScanner.ShowErrorMessage("Der Scan wurde nicht verarbeitet. Auf dieser Seite werden keine Scans verarbeitet.", MessageLocation.CENTER);
		}
		else
		{
			OnStrichcodeScanned(data);
		}
	}

	private void _barcodeScanner_DataMatrixCodeScanned(AIT2DataMatrixCodeLightPoco data)
	{
		if (IsProcessingScan)
		{
			_barcodeScanner.ShowErrorMessage("Der Scan wurde nicht verarbeitet. Die letzte Position wurde noch nicht abgeschlossen.", MessageLocation.CENTER);
		}
		else if (Scanner.Preference == ScannerPreference.Ignore)
		{
			_barcodeScanner.ShowErrorMessage("Der Scan wurde nicht verarbeitet. Auf dieser Seite werden keine Scans verarbeitet.", MessageLocation.CENTER);
		}
		else
		{
			OnDataMatrixCodeScanned(data);
		}
	}

	private void _barcodeScanner_QrCodeScanned(string data)
	{
		if (IsProcessingScan)
		{
			_barcodeScanner.ShowErrorMessage("Der Scan wurde nicht verarbeitet. Die letzte Position wurde noch nicht abgeschlossen.", MessageLocation.CENTER);
		}
		else if (Scanner.Preference == ScannerPreference.Ignore)
		{
			_barcodeScanner.ShowErrorMessage("Der Scan wurde nicht verarbeitet. Auf dieser Seite werden keine Scans verarbeitet.", MessageLocation.CENTER);
		}
		else
		{
			OnQrCodeScanned(data);
		}
	}

	/// <summary>
	/// Accepts digits only, at most 7 characters, and left-pads to 8 with zeros, e.g. "1234567"
	/// gives "01234567" and "123" gives "00000123". Anything else shows a message, sets validFormat
	/// false and returns an empty string.
	/// </summary>
	protected virtual string _barcodeScanner_CheckQrPZNFormat(string data, out bool validFormat)
	{
		if (!pznCheckRegex.IsMatch(data) || data.Length > 7)
		{
			_barcodeScanner.ShowErrorMessage("Der Scan wurde nicht verarbeitet. Es wurde ein QR Code erwartet, der nur eine PZN enthält.", MessageLocation.CENTER);
			validFormat = false;
			return string.Empty;
		}
		validFormat = true;
		return data.PadLeft(8, '0');
	}

	/// <summary>
	/// Empty hooks; derived pages override the ones for the code types they handle.
	/// </summary>
	protected virtual void OnStrichcodeScanned(AIT2StrichcodeLightPoco data)
	{
	}

	protected virtual void OnDataMatrixCodeScanned(AIT2DataMatrixCodeLightPoco data)
	{
	}

	protected virtual void OnQrCodeScanned(string data)
	{
	}

	public virtual void OnNavigatedFrom(INavigationParameters parameters)
	{
		Cleanup();
	}

	public virtual void OnNavigatedTo(INavigationParameters parameters)
	{
	}

	/// <summary>
	/// Re-raises the static navigation flags so this instance's bindings, possibly a different page
	/// than the one that set them, see the current values.
	/// </summary>
	public virtual void OnNavigatingTo(INavigationParameters parameters)
	{
		if (IsNavigatingBack || IsNavigatingConfirmed)
		{
			RaisePropertyChanged("IsNavigatingBack");
			RaisePropertyChanged("IsNavigatingConfirmed");
			Device.BeginInvokeOnMainThread(delegate
			{
				Task.Delay(20);
			});
		}
	}

	/// <summary>
	/// IsDestroyed stops the Wifi timer at its next tick.
	/// </summary>
	public virtual void Destroy()
	{
		IsDestroyed = true;
	}

	protected bool CanExecuteBase()
	{
		return !IsLoading;
	}

	/// <summary>
	/// The same check as a delegate for typed Command&lt;T&gt; instances.
	/// </summary>
	protected Func<T, bool> CanExecuteBase<T>()
	{
		return (T t) => !IsLoading;
	}

	/// <summary>
	/// Enabled when the status can be shown, or when the feature is off so the not-available dialog
	/// can still appear, and only while no transition or scan is in progress.
	/// </summary>
	private bool ShowWifi_CanExecute()
	{
		if (CanShowWifiStatus || !_appFeatures.IsEnabled(FeatureFlag.Wifi))
		{
			if (!IsLoading && !IsAppearing && !IsDisappearing && !NavigatedAway)
			{
				return !IsProcessingScan;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Combines the page's CanGoBack with the base transition and scan checks.
	/// </summary>
	protected bool GoBack_CanExecute()
	{
		if (CanGoBack && CanNavigate && !IsProcessingScan && !IsAppearing)
		{
			return !IsLoading;
		}
		return false;
	}

	protected virtual async Task GoBack()
	{
		await GoBackCleanup();
		await NavigationService.GoBackAsync();
	}

	protected virtual async Task GoBackToRoot()
	{
		await GoBackCleanup();
		await NavigationService.GoBackToRootAsync();
	}

	/// <summary>
	/// Sets the shared back flag so the destination page plays its return animation, then lets the
	/// disappear animation run for 110 ms, plus 50 ms the first time this type goes back.
	/// </summary>
	protected virtual async Task GoBackCleanup()
	{
		IsNavigatingBack = true;
		IsDisappearing = true;
		await Task.Delay(110);
		if (!_classesBack.Contains(GetType()))
		{
			_classesBack.Add(GetType());
			await Task.Delay(50);
		}
	}

	protected bool Confirm_CanExecute()
	{
		if (CanConfirm && CanNavigate && !IsProcessingScan && !IsAppearing)
		{
			return !IsLoading;
		}
		return false;
	}

	/// <summary>
	/// If not loading, the disappear animation plays for 100 ms. If loading, the page is marked
	/// navigated away and the overlay dropped after 10 ms so the transition can start. Then it
	/// waits 750 ms before navigating.
	/// </summary>
	protected virtual async Task Confirm(bool backToStart = false)
	{
		IsNavigatingConfirmed = true;
		if (!IsLoading)
		{
			IsDisappearing = true;
			await Task.Delay(100);
		}
		else
		{
			NavigatedAway = true;
			await Task.Delay(10);
			IsLoading = false;
		}
		await Task.Delay(750);
		if (backToStart)
		{
			// The indexer throws KeyNotFoundException if the start page has no entry.
			LoadingText = Messages.PageLoading["StartPageViewModel"];
			IsLoading = true;
			await Task.Delay(500);
			// The absolute URI replaces the whole navigation stack; a failed result is rethrown
			// with its inner exception.
			INavigationResult result = await NavigationService.NavigateAsync("/NavigationPage/StartPage");
			if (!result.Success)
			{
				throw new Exception("Navigation fehlgeschlagen", result.Exception);
			}
		}
		else
		{
			await NavigationService.GoBackAsync();
		}
	}

	/// <summary>
	/// The same confirm animation without leaving the page: after 1000 ms a 50 ms appear phase
	/// runs, then every flag the animation set is cleared.
	/// </summary>
	protected async Task ShowConfirmAnimation()
	{
		IsNavigatingConfirmed = true;
		if (!IsLoading)
		{
			IsDisappearing = true;
			await Task.Delay(100);
		}
		else
		{
			NavigatedAway = true;
			await Task.Delay(10);
			IsLoading = false;
		}
		await Task.Delay(1000);
		IsAppearing = true;
		await Task.Delay(50);
		IsAppearing = false;
		IsDisappearing = false;
		NavigatedAway = false;
		IsNavigatingConfirmed = false;
	}

	/// <summary>
	/// Returns false without navigating while a transition is in progress.
	/// </summary>
	protected async Task<bool> TryNavigate(string uri, string loadingText = null, INavigationParameters parameters = null)
	{
		if (!CanNavigate)
		{
			return false;
		}
		await Navigate(uri, loadingText, parameters);
		return true;
	}

	protected async Task<bool> TryNavigateNotAgain(string uri, string loadingText = null, INavigationParameters parameters = null)
	{
		if (!CanNavigate)
		{
			return false;
		}
		// Skips navigation when the current path already ends with the target, e.g. path
		// "/NavigationPage/EinstellungenPage" with uri "EinstellungenPage"; a null path counts as
		// no match.
		if (NavigationService.GetNavigationUriPath()?.EndsWith("/" + uri) ?? false)
		{
			return false;
		}
		await Navigate(uri, loadingText, parameters);
		return true;
	}

	/// <summary>
	/// Shows the overlay for the target page, waits for it to render, marks the page navigated away
	/// and then navigates; a failure is thrown with the result's exception.
	/// </summary>
	protected async Task Navigate(string uri, string loadingText = null, INavigationParameters parameters = null)
	{
		_isNavigatingAway = true;
		// Writing the field directly blocks CanExecuteBase and CanNavigate at once without change
		// notifications while the loading text is updated.
		_isLoading = true;
		// Takes the last path segment, e.g. "/NavigationPage/StartPage" gives
		// "StartPageViewModel".
		string key = String.Concat(uri.Split('/').Last(), "ViewModel");
		// An explicit loadingText wins; if it is null and no entry exists, LoadingText becomes
		// null.
		if (loadingText == null && Messages.PageLoading.TryGetValue(key, out var value))
		{
			LoadingText = value;
		}
		else
		{
			LoadingText = loadingText;
		}
		await Task.Delay(10);
		// Resetting the field silently makes the following IsLoading = true a real change, so
		// notifications and command refreshes fire even if loading was already true.
		_isLoading = false;
		IsLoadingWithAnimation = false;
		IsLoading = true;
		await Task.Delay(200);
		// Keeps the commands disabled and IsTransitioning true while the next page is shown;
		// OnAppearing clears it on return.
		NavigatedAway = true;
		_isNavigatingAway = false;
		INavigationResult result = await NavigationService.NavigateAsync(uri, parameters);
		if (!result.Success)
		{
			throw new Exception("Navigation fehlgeschlagen", result.Exception);
		}
		// Reached only on success; the overlay clears and the animated style is restored.
		IsLoading = false;
		IsLoadingWithAnimation = true;
	}

	/// <summary>
	/// Keys are ignored during any transition. An open menu is closed and the key is still handled.
	/// Side keys are remapped by handedness: left-handed maps LeftUp to Up, LeftDown to Down and
	/// RightDown to Enter; right-handed mirrors this with RightUp, RightDown and LeftDown. Other
	/// keys pass through unchanged.
	/// </summary>
	private void DoOnPhysicalKeyPressed(PhysicalKey key)
	{
		if (IsLoading || IsAppearing || IsDisappearing || NavigatedAway || _isNavigatingAway)
		{
			return;
		}
		if (IsMenuOpen)
		{
			CloseMenuCommand.Execute(null);
		}
		if (SettingsService.IsLeftHanded)
		{
			switch (key)
			{
			case PhysicalKey.LeftUp:
				OnPhysicalKeyPressed(PhysicalKey.Up);
				break;
			case PhysicalKey.LeftDown:
				OnPhysicalKeyPressed(PhysicalKey.Down);
				break;
			case PhysicalKey.RightDown:
				OnPhysicalKeyPressed(PhysicalKey.Enter);
				break;
			default:
				OnPhysicalKeyPressed(key);
				break;
			}
		}
		else
		{
			switch (key)
			{
			case PhysicalKey.RightUp:
				OnPhysicalKeyPressed(PhysicalKey.Up);
				break;
			case PhysicalKey.RightDown:
				OnPhysicalKeyPressed(PhysicalKey.Down);
				break;
			case PhysicalKey.LeftDown:
				OnPhysicalKeyPressed(PhysicalKey.Enter);
				break;
			default:
				OnPhysicalKeyPressed(key);
				break;
			}
		}
	}

	/// <summary>
	/// Base behaviour: Back closes the Wifi panel if it is open, otherwise goes back when allowed;
	/// Backspace only closes the panel. Overrides keep this only by calling the base method.
	/// </summary>
	protected virtual async void OnPhysicalKeyPressed(PhysicalKey key)
	{
		switch (key)
		{
		case PhysicalKey.Back:
			if (IsWifiInfoOpen)
			{
				IsWifiInfoOpen = false;
			}
			else if (GoBack_CanExecute())
			{
				await GoBack();
			}
			break;
		case PhysicalKey.Backspace:
			if (IsWifiInfoOpen)
			{
				IsWifiInfoOpen = false;
			}
			break;
		}
	}

	/// <summary>
	/// Runs once per instance from OnAppearing, alongside the scanner start and the minimum delay;
	/// overrides should call it to keep AppMode and Wifi polling.
	/// </summary>
	protected virtual Task Load()
	{
		AppMode = SettingsService.Modus;
		// Commands are refreshed because CanShowWifiStatus and any overridden CanGoBack or
		// CanConfirm may depend on the mode just set.
		GoBackCommand.ChangeCanExecute();
		ConfirmCommand.ChangeCanExecute();
		WifiCommand.ChangeCanExecute();
		if (CanShowWifiStatus)
		{
			UpdateWifiStatus();
			// The timer repeats every 5 seconds until Destroy runs. OnAppearing calls Load
			// only on the first appearance of an instance.
			Device.StartTimer(TimeSpan.FromSeconds(WIFI_UPDATE_INTERVAL), delegate
			{
				if (IsDestroyed)
				{
					return false;
				}
				UpdateWifiStatus();
				return true;
			});
		}
		return Task.CompletedTask;
	}

	protected virtual void AfterLoad()
	{
	}

	protected T SelectNext<T>(IList<T> list, T selectedItem, bool up, bool cycle = true)
	{
		return SelectNext(list, null, selectedItem, up, cycle);
	}

	/// <summary>
	/// The optional button acts as an extra slot beyond both ends of the list. With 3 items,
	/// selected index 2 and moving down: without a button and with cycling, index 3 wraps to 0;
	/// without cycling it gives default; with a button, the button is selected and default is
	/// returned. The next down move deselects the button and picks index 0. A null list returns
	/// selectedItem unchanged.
	/// </summary>
	protected T SelectNext<T>(IList<T> list, ButtonViewModel button, T selectedItem, bool up, bool cycle = true)
	{
		if (list != null)
		{
			int index;
			if (button != null && button.IsSelected)
			{
				button.IsSelected = false;
				index = (up ? (list.Count - 1) : 0);
			}
			else
			{
				// An item not in the list gives IndexOf -1, so moving down selects index 0 and
				// moving up goes below zero and is handled like the start of the list.
				index = list.IndexOf(selectedItem) + (up ? (-1) : 1);
			}
			if (index < 0)
			{
				if (button != null)
				{
					button.IsSelected = true;
				}
				else
				{
					index = (cycle ? (list.Count - 1) : (-1));
				}
			}
			else if (index >= list.Count)
			{
				if (button != null)
				{
					button.IsSelected = true;
				}
				else
				{
					index = (cycle ? 0 : (-1));
				}
			}
			if (index >= 0 && index < list.Count)
			{
				selectedItem = list[index];
			}
			else
			{
				selectedItem = default(T);
			}
		}
		return selectedItem;
	}

	/// <summary>
	/// Shows version, device and server details. The accept button opens a second choice: copy the
	/// details to the clipboard, or back up the databases through the diagnostics service and
	/// report the count or the full exception text.
	/// </summary>
	private async void ShowInfo()
	{
		IsMenuOpen = false;
		// A null server version list is shown as "?".
		string text = "App-Version: " + _systemInfo.VersionNumber + "\n" + $"Buildnummer: {_systemInfo.BuildNumber}\n" + "Commit: " + _systemInfo.CommitIDShort + "\n" + $"Status-Version: {StatusService.StatusClientVersion} \n" + $"Service-Version: {StatusService.ContractClientVersion} \n" + "Gerät: " + _systemInfo.DeviceName + "\nSeriennr: " + _systemInfo.DeviceSerialNumber + "\n\nServer:\n" + $"Modus: {SettingsService.Modus}\n" + "Apotheke: " + SettingsService.ApothekenName + "\n" + $"Betriebsnummer: {SettingsService.Betriebsnummer}\n" + "URL: " + StatusService.URI + "\nStatus-Versionen: " + ((StatusService.StatusServerVersions != null) ? string.Join(", ", StatusService.StatusServerVersions) : "?") + " \nService-Versionen: " + ((StatusService.ContractServerVersions != null) ? string.Join(", ", StatusService.ContractServerVersions) : "?") + " \n";
		if (await DialogService.DisplayAlertAsync("DalsaVia", text + "\n" + "AIT Copyright © 1995-2023\nMusterpharma Handels-AG\nBeispielstraße 1\nA-1000 Musterstadt\nTel: +43 (1) 000 00-0000\nFax: +43 (1) 000 00-0001\n\nCopyright © 2019-2023\nBeispielsoft GmbH\nMustergasse 2\nA-2000 Beispielstadt\nTel: +43 (2000) 00 000\nFax: +43 (2000) 00 000-01", "Kopieren", "Schließen"))
		{
			if (await DialogService.DisplayAlertAsync("DalsaVia", "Was möchten Sie kopieren?", "Versionsinformationen", "interne Datenbank"))
			{
				await Clipboard.SetTextAsync(text);
				return;
			}
			try
			{
				int backupCount = _realmDiagService.BackupAll();
				await DialogService.DisplayAlertAsync("DalsaVia", "Es wurden " + backupCount + " Datenbanken kopiert!", "OK");
			}
			catch (Exception ex)
			{
				await DialogService.DisplayAlertAsync("DalsaVia", "Es trat ein Fehler beim Kopieren der Datenbanken auf.\n\n" + ex.ToString(), "OK");
			}
		}
	}

	/// <summary>
	/// A null or disconnected status gives strength 0. Otherwise the raw strength is mapped to a
	/// discrete level by the helper, and the label falls back to "???" when no name is set. With a
	/// null status the SSID line ends after the prefix.
	/// </summary>
	private void UpdateWifiStatus()
	{
		ConnectionStatus status = _wifiService.Status;
		if (status == null || !status.IsConnected)
		{
			WifiSignalStrength = 0;
			WifiLabel = "Verbindung getrennt";
		}
		else
		{
			WifiSignalStrength = Helper.Helper.GetSignalStrengthDiscrete(status.SignalStrength);
			WifiLabel = SettingsService.ApothekenName ?? "???";
		}
		WifiStatusText = "SSID: " + status?.SSID;
	}

	/// <summary>
	/// Detaches key and scan handlers once per appearance.
	/// </summary>
	private void Cleanup()
	{
		if (!_cleanedUp)
		{
			_cleanedUp = true;
			_physicalKeyboard.KeyPressed -= DoOnPhysicalKeyPressed;
			// With preference Disabled no handlers were registered, so none are removed;
			// OnAppearing unregisters unconditionally anyway.
			if (Scanner.Preference != ScannerPreference.Disabled)
			{
				UnregisterBarcodeScanners();
			}
		}
	}

	private void UnregisterBarcodeScanners()
	{
		LogCallstack("UnregisterBarcodeScanners");
		_barcodeScanner.StrichcodeScanned -= _barcodeScanner_StrichcodeScanned;
		_barcodeScanner.DataMatrixCodeScanned -= _barcodeScanner_DataMatrixCodeScanned;
		_barcodeScanner.QrCodeScanned -= _barcodeScanner_QrCodeScanned;
	}

	private void RegisterBarcodeScanners()
	{
		LogCallstack("RegisterBarcodeScanners");
		_barcodeScanner.StrichcodeScanned += _barcodeScanner_StrichcodeScanned;
		_barcodeScanner.DataMatrixCodeScanned += _barcodeScanner_DataMatrixCodeScanned;
		_barcodeScanner.QrCodeScanned += _barcodeScanner_QrCodeScanned;
	}

	/// <summary>
	/// Logs the action together with the call path, keeping only frames whose declaring assembly's
	/// full name starts with "AIT2", each as method and line number separated by " --- ".
	/// </summary>
	private void LogCallstack(string action)
	{
		StackFrame[] frames = new StackTrace().GetFrames();
		string text = "";
		foreach (StackFrame stackFrame in frames)
		{
			if (stackFrame.GetMethod().DeclaringType.Assembly.FullName.StartsWith("AIT2"))
			{
				text = text + stackFrame.GetMethod() + ":" + stackFrame.GetFileLineNumber() + " --- ";
			}
		}
		_logger.LogInformation(action + " " + text);
	}
}
