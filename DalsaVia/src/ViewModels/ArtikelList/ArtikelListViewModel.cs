/*
 * Abstract view-model base for capturing a list of article positions. Articles are added by
 * barcode, QR or DataMatrix scans, and a quantity (Menge) and expiry month/year (Verfalldatum) are
 * entered per position with an on-screen or hardware keypad. Edits pass through ExecuteAction,
 * which runs IUndoableAction objects and pushes the successful ones onto a history stack; the
 * stack is emptied whenever CurrentPosition changes. The CurrentPosition setter resets flags,
 * moves PropertyChanged subscriptions to the new position and its article, and raises the derived
 * properties. Expiry checks queue warning and error callbacks that ShowWarningsAndErrors plays
 * once a scan has finished or a popup has closed. Subclasses supply quantities, lookup, deletion
 * and the cancel choices.
 */
using AIT2;
using AIT2.Poco.Light;
using AIT2Contract;
using VelviTix.Data;
using DalsaVia.Dependencies;
using DalsaVia.Helper;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.ArtikelList.Actions;
using DalsaVia.ViewModels.Common;
using DalsaVia.ViewModels.Common.Actions;
using Microsoft.Extensions.Logging;
using Plugin.Notifications;
using Prism.Navigation;
using Prism.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.ArtikelList
{
    public abstract class ArtikelListViewModel : PageViewModelBase, IPositionsInfoPopupViewModel, IPositionListViewModel, IMengeViewModel, IPositionMenuViewModel
    {
        #region Felder und Konstanten

        /// <summary>
        /// How many years after the current one the year picker offers. The constructor builds an
        /// inclusive range, so the list has 16 entries.
        /// </summary>
        public const int VERFALLDATUM_MAX_YEARS = 15;
        /// <summary>
        /// Number of keypad modes. ChangeKeyboardMode uses it as the modulus when it rotates
        /// between the two modes below.
        /// </summary>
        public const int KEYBOARD_MODES = 2;
        public const int KEYBOARD_MODE_MENGE = 0;
        public const int KEYBOARD_MODE_VERFALLDATUM = 1;
        /// <summary>
        /// Used both as the minimum duration of the Inventurvormerkung request and as the pause
        /// before the second sound in PlayError.
        /// </summary>
        public const int SOUND_DELAY_MS = 1000;
        /// <summary>
        /// Length of each vibration. PlayError waits this plus VIBRATE_PAUSE_MS between its two
        /// vibrations.
        /// </summary>
        public const int VIBRATE_TIME_MS = 400;
        public const int VIBRATE_PAUSE_MS = 300;

        readonly ISortimentService _sortimentService;
        readonly IPermanenteInventurService _permanenteInventurService;
        readonly INotificationPlayer _notificationPlayer;

        /// <summary>
        /// Read by CheckVerfallfristen for the warning and rejection periods that are subtracted
        /// from an expiry date.
        /// </summary>
        internal readonly ISettingsService _settingsService;

        /// <summary>
        /// True while the CurrentPosition setter resets state. The SelectedMonth/SelectedYear
        /// setters and IsShowingScanInfo check it so that the reset does not trigger expiry checks
        /// or clear article flags.
        /// </summary>
        bool _isChangingPosition = false;
        /// <summary>
        /// True while SelectedYear/SelectedMonth are being synced from the position.
        /// CheckVerfallfristen reads it before its first await, so during syncing it updates the
        /// flags but shows no dialog and queues nothing.
        /// </summary>
        bool _isBindingDate = false;
        /// <summary>
        /// The article whose PropertyChanged is currently subscribed. It is kept so the handler can
        /// be detached when the position or the position's article changes.
        /// </summary>
        ArtikelEntity _artikel = null;

        string _loeschenButtonLabel;

        ObservableCollection<ArtikelPositionViewModel> _positionen;
        ArtikelPositionViewModel _lastPosition;
        ArtikelPositionViewModel _currentPosition;
        
        /// <summary>
        /// Undo stack of executed actions with the newest on top. ExecuteAction pushes,
        /// Undo_Execute pops, and the CurrentPosition setter clears it, so undo never crosses a
        /// position change.
        /// </summary>
        Stack<IUndoableAction> _history = new Stack<IUndoableAction>();


        /// <summary>
        /// Holds KEYBOARD_MODE_MENGE or KEYBOARD_MODE_VERFALLDATUM.
        /// </summary>
        int _keyboardMode;
        /// <summary>
        /// 0 means no month is selected.
        /// </summary>
        int _selectedMonth;
        /// <summary>
        /// 0 means no year is selected, or the position's year is not in Years.
        /// </summary>
        int _selectedYear;
        List<int> _years;
        bool _isKeyboardCollapsed = true;
        bool _isEnteringMenge;
        bool _isMengeMissing;
        bool _isMengeBlinking;
        int? _mengeBlinking = null;
        bool _isEnteringVerfalldatum;
        bool _isVerfalldatumMissing;
        bool _isVerfalldatumError;
        bool _isVerfalldatumWarning;
        bool _isVerfalldatumBlinking;
        string _verfalldatumBlinkingLabel;
        bool _isVerfallkontrolleBlinking;
        bool _isAusserVerkehrBlinking;
        bool _isAutomatBlinking;
        bool _isKuehlKaltBlinking;
        bool _isSuchtgiftBlinking;
        bool _isArtikelError;
        bool _isArtikelWarning;
        bool _isArtikelBlinking;
        bool _isArtikelMehrfacherfassung;
        bool _isAusserVerkehr;
        bool _isOffline;
        bool _isPositionMenuOpen;
        bool _isPositionInfoOpen;
        bool _isPositionInfoOpening = false;
        bool _isPositionInfoBesorgerBlinking;
        ButtonViewModel _verwerfenButton;
        ButtonViewModel _unterbrechenButton;
        bool _shouldCancel;
        bool _isNotUploaded;
        bool _isShowingScanInfo;
        bool _fadeScanInfo;
        string _verfalldatumDataMatrixCode;

        /// <summary>
        /// Deferred UI reactions from CheckVerfallfristen. ShowWarningsAndErrors runs them and then
        /// empties both sets, and the CurrentPosition setter discards them on a position change.
        /// </summary>
        protected HashSet<Action> _warnings = new HashSet<Action>();
        protected HashSet<Action> _errors = new HashSet<Action>();

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Builds every command. ChangeWifiCommand from the base class is wrapped here, which
        /// relies on the base constructor having set it before this body runs.
        /// </summary>
        public ArtikelListViewModel(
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
            IAppFeatureService appFeatureService
            ) : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmDiagService, appFeatureService)
        {
            LoeschenButtonLabel = "Löschen";
            _settingsService = settingsService;
            _sortimentService = sortimentService;
            _permanenteInventurService = permanenteInventurService;
            _notificationPlayer = dependencyService.Get<INotificationPlayer>();

            // Any pending Menge entry is committed first. The menu opens only if that commit
            // succeeds, so a rejected quantity keeps the user in entry mode.
            OpenPositionMenu = new Command(async () =>
            {
                var ok = true;
                if (IsEnteringMenge)
                {
                    ok = await ExecuteAction(new CommitMengeAction(this, true));
                }
                if (ok) IsPositionMenuOpen = true;
            });
            ClosePositionMenu = new Command(() =>
            {
                IsPositionMenuOpen = false;
            });
            ClosePositionInfo = new Command(() =>
            {
                IsPositionInfoOpen = false;
            });
            // The command is enabled only while a current position is loaded, via
            // CanExecutePosition.
            ShowPositionInfo = new Command(
                execute: () =>
                {
                    IsPositionMenuOpen = false;
                    IsPositionInfoOpen = true;

                },
                canExecute: CanExecutePosition);

            // Handled by the virtual ArtikelPositionTapped_Execute, which may require committing
            // the current position before switching.
            PositionTapped = new Command<ArtikelPositionViewModel>(ArtikelPositionTapped_Execute);

            // Goes through the virtual OnDigitTapped, so the on-screen keypad and physical number
            // keys take the same path.
            DigitTapped = new Command<int>(
                execute: async (int d) => await OnDigitTapped(d),
                canExecute: CanExecuteBase<int>());

            MonthTapped = new Command<int>(
                execute: async (int d) =>
                {
                    await ExecuteAction(new SelectVerfalldatumMonatAction(this, d));
                },
                canExecute: CanExecuteBase<int>());
            YearTapped = new Command<int>(
                execute: async (int d) =>
                {
                    await ExecuteAction(new SelectVerfalldatumJahrAction(this, d));
                },
                canExecute: CanExecuteBase<int>());

            // For a current year Y this produces Y, Y+1, …, Y+15. A position year outside that
            // range maps to SelectedYear 0.
            var year = DateTime.Now.Year;
            _years = new List<int>();
            for (int y = year; y <= year + VERFALLDATUM_MAX_YEARS; y++)
            {
                _years.Add(y);
            }

            // Verwerfen and Unterbrechen act as a two-way choice: pressing one selects it and
            // deselects the other. Unterbrechen starts selected, and the physical Up/Down keys
            // toggle both.
            VerwerfenButton = new ButtonViewModel
            {
                Command = new Command(async () =>
                {
                    VerwerfenButton.IsSelected = true;
                    UnterbrechenButton.IsSelected = false;
                    await Verwerfen();
                })
            };
            UnterbrechenButton = new ButtonViewModel
            {
                Command = new Command(async () =>
                {
                    UnterbrechenButton.IsSelected = true;
                    VerwerfenButton.IsSelected = false;
                    await Unterbrechen();
                }),
                IsSelected = true
            };

            // Expanding the keyboard is stored in StatusService through the IsKeyboardCollapsed
            // setter.
            ShowKeyboard = new Command(
                execute: () => IsKeyboardCollapsed = false,
                canExecute: CanExecuteBase);
            Clear = new Command(
                execute: async () => await ExecuteAction(new ClearMengeAction(this)),
                canExecute: CanExecuteBase);
            Undo = new Command(
                execute: Undo_Execute,
                canExecute: Undo_CanExecute);

            // Closes only one overlay per call, the position menu first and otherwise the info
            // popup.
            CloseMainMenuOverlay = new Command(() =>
            {
                if (IsPositionMenuOpen)
                {
                    ClosePositionMenu.Execute(null);
                }
                else if(IsPositionInfoOpen)
                {
                    IsPositionInfoOpen = false;
                }
            });

            SwitchAnsichtListe = new Command(() =>
            {
                //nothing to do here because we are on the list view page
            });
            SwitchAnsichtKamera = new Command(() =>
            {
                DialogService.DisplayAlertAsync("Kamera-Sicht", "Diese Funktion ist noch nicht verfügbar.", "Zurück");
            });
            // Placeholder in the base class that logs and shows a dialog. A subclass that offers
            // this action assigns its own command, since the setter is protected.
            ChangeLagerort = new Command(() =>
            {
                logger.LogError("ChangeLagerort der Basisklasse wurde aufgerufen. Wenn es aktiv ist sollte es auch umgesetzt werden.");
                DialogService.DisplayAlertAsync("Lagerort", "Diese Funktion ist hier nicht verfügbar.", "Zurück");
            });

            // The article is passed as a mapped poco under the key "artikelPoco". Without an
            // article the menu is closed only after the dialog is dismissed.
            ShowLagerkorrektur = new Command(async () =>
            {
                if (CurrentPosition?.Artikel != null)
                {
                    IsPositionMenuOpen = false;
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("artikelPoco", ArtikelMapper.ToPoco(CurrentPosition.Artikel));

                    await Navigate("LagerkorrekturPage", parameters: navigationParams);
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Lagerkorrektur", "Bitte wählen Sie eine Position mit Artikel aus.", "Zurück");
                    IsPositionMenuOpen = false;
                }
            });

            // Unlike Lagerkorrektur, the menu closes before the check. The current quantity is
            // passed along with the article.
            ShowLagerkapazitaet = new Command(async () =>
            {
                IsPositionMenuOpen = false;

                if (CurrentPosition?.Artikel == null)
                {
                    await DialogService.DisplayAlertAsync("Lagerkapazität", "Bitte wählen Sie eine Position mit Artikel aus.", "Zurück");
                }
                else
                {
                    var parameters = new NavigationParameters();
                    parameters.Add("artikelPoco", ArtikelMapper.ToPoco(CurrentPosition.Artikel));
                    parameters.Add("menge", CurrentPosition.Menge);
                    await Navigate("EditKapazitaetPage", parameters: parameters);
                }

            });

            // Task.WhenAll with Task.Delay keeps the loading indicator up for at least
            // SOUND_DELAY_MS even if the server answers faster. The confirm animation plays only
            // after both finish.
            CreateInventurvormerkung = new Command(async () =>
            {
                if (CurrentPosition?.Artikel != null)
                {
                    IsPositionMenuOpen = false;
                    LoadingText = "Inventurvormerkung";
                    IsLoading = true;
                    try
                    {
                        await Task.WhenAll(_permanenteInventurService.CreateInventurvormerkung(CurrentPosition.Artikel.ArtikelTypNr.Value), Task.Delay(SOUND_DELAY_MS));
                        await ShowConfirmAnimation();
                    }
                    catch (RemoteException ex)
                    {
                        _logger.LogError(ex, "Fehler beim Erstellen einer Inventurvormerkung");
                        await DialogService.DisplayAlertAsync("Fehler", "Fehler beim Erstellen der Inventurvormerkung.\n\nMöglicherweise kann gerade keine Verbindung zum Server hergestellt werden. Versuchen Sie es später erneut.", "Zurück");
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Inventurvormerkung", "Bitte wählen Sie eine Position mit Artikel aus.", "Zurück");
                    IsPositionMenuOpen = false;
                }
            });

            PrintPreisetikett = new Command(() =>
            {
                DialogService.DisplayAlertAsync("Preisetikett vermerken", "Diese Funktion ist noch nicht verfügbar.", "Zurück");
            });

            // PositionLoeschen and PositionUebernehmen are enabled only while a current position
            // exists. The CurrentPosition setter calls ChangeCanExecute to refresh them.
            PositionLoeschen = new Command(
                execute: LoeschenButtonExecute,
                canExecute: CanExecutePosition);

            PositionUebernehmen = new Command(
                execute: async () => await ExecutePositionUebernehmen(),
                canExecute: CanExecutePosition);

            // The base command is captured before being replaced, so the wrapper can delegate to
            // it. With a current position it commits first, without enforcing constraints, and
            // switches Wi-Fi only if the commit succeeds; otherwise it closes the Wi-Fi info.
            var changeWifiInternal = ChangeWifiCommand;
            ChangeWifiCommand = new Command(async () =>
            {
                if (CurrentPosition != null)
                {
                    if (await CommitCurrentPosition(false))
                    {
                        changeWifiInternal.Execute(null);
                    }
                    else
                    {
                        IsWifiInfoOpen = false;
                    }
                }
                else
                {
                    changeWifiInternal.Execute(null);
                }
            });
            // Subscribes to its own notifications so that ArtikelListViewModel_PropertyChanged can
            // cascade them to dependent properties.
            PropertyChanged += ArtikelListViewModel_PropertyChanged;
        }

        #endregion

        /// <summary>
        /// Virtual hook for a digit in Menge mode. By default it runs an EnterMengeAction through
        /// the undo history.
        /// </summary>
        protected virtual async Task OnDigitTapped(int d)
        {
            await ExecuteAction(new EnterMengeAction(this, d));
        }

        /// <summary>
        /// Restores the stored keyboard-collapse state and loads the server settings before the
        /// base load.
        /// </summary>
        protected override async Task Load()
        {
            IsKeyboardCollapsed = StatusService.IsKeyboardCollapsed;
            await SettingsService.LoadServerSettings(true);
            await base.Load();
        }

        #region Action-Stuff

        public ICommand PositionTapped { get; private set; }
        public ICommand OpenPositionMenu { get; private set; }
        public ICommand ClosePositionMenu { get; private set; }
        public ICommand DigitTapped { get; private set; }
        public ICommand MonthTapped { get; private set; }
        public ICommand YearTapped { get; private set; }
        public ICommand ShowKeyboard { get; private set; }
        public Command Enter { get; private set; }
        public Command Clear { get; private set; }
        public Command Undo { get; private set; }

        /// <summary>
        /// Visibility of the list/camera view switch depends on a feature flag only.
        /// </summary>
        public bool IsSichtGroupVisible { get => _appFeatures.IsEnabled(FeatureFlag.PositionMenu_ListeKamera); }
        public Command SwitchAnsichtListe { get; private set; }
        public Command SwitchAnsichtKamera { get; private set; }

        public Command ChangeLagerort { get; protected set; }
        public Command ClearPositions { get; protected set; }

        public Command PositionUebernehmen { get; protected set; }
        public Command ShowPositionInfo { get; private set; }

        /// <summary>
        /// The position menu entries for Lagerkorrektur, Inventurvormerkung and Preisetikett
        /// require both IsAIT2 and their feature flag. They are re-raised when IsAIT2 changes.
        /// </summary>
        public bool IsLagerkorrekturAvailable { get => IsAIT2 && _appFeatures.IsEnabled(FeatureFlag.PositionMenu_Lagerkorrektur); }
        public Command ShowLagerkorrektur { get; private set; }

        public bool IsInventurvormerkungAvailable { get => IsAIT2 && _appFeatures.IsEnabled(FeatureFlag.PositionMenu_Inventurvormerkung); }
        public Command CreateInventurvormerkung { get; private set; }

        public bool IsPreisetikettAvailable { get => IsAIT2 && _appFeatures.IsEnabled(FeatureFlag.PositionMenu_Preisetikett); }
        public Command PrintPreisetikett { get; private set; }

        public Command ClosePositionInfo { get; private set; }

        public Command PositionLoeschen { get; protected set; }

        public string LoeschenButtonLabel
        {
            get => _loeschenButtonLabel;
            protected set
            {
                if (_loeschenButtonLabel != value)
                {
                    _loeschenButtonLabel = value;
                    RaisePropertyChanged(nameof(LoeschenButtonLabel));
                }
            }
        }

        /// <summary>
        /// The setter moves the CollectionChanged subscription from the old collection to the new
        /// one, so a replaced collection stops updating the totals.
        /// </summary>
        public ObservableCollection<ArtikelPositionViewModel> Positionen
        {
            get
            {
                return _positionen;
            }
            protected set
            {
                if (_positionen != null)
                {
                    _positionen.CollectionChanged -= Positionen_CollectionChanged;
                }
                SetProperty(ref _positionen, value);
                RaisePropertyChanged(nameof(MengeGesamt));
                if (_positionen != null)
                {
                    _positionen.CollectionChanged += Positionen_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Any add, remove or replace in Positionen can change the per-article and overall totals,
        /// so all four are re-raised.
        /// </summary>
        protected virtual void Positionen_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ArtikelMengeErfasst));
            RaisePropertyChanged(nameof(ArtikelMengeGesamt));
            RaisePropertyChanged(nameof(MengeGesamt));
            RaisePropertyChanged(nameof(MengeArtikelGesamt));
        }

        /// <summary>
        /// Sum of all positions' Menge, or 0 when there is no list. For example, positions with 2,
        /// 0 and 5 give 7.
        /// </summary>
        public int MengeGesamt => Positionen?.Sum(p => p.Menge) ?? 0;
        /// <summary>
        /// Number of positions that IDEqualityComparer considers distinct. Three positions, two of
        /// them the same article, give 2.
        /// </summary>
        public int MengeArtikelGesamt => Positionen?.Distinct(new ArtikelPositionViewModel.IDEqualityComparer()).Count() ?? 0;

        public ArtikelPositionViewModel LastPosition
        {
            get => _lastPosition;
            set => SetProperty(ref _lastPosition, value);
        }

        /// <summary>
        /// Switching the position resets all blink, error, warning and entry flags, drops queued
        /// warnings and the undo history, and marks the old position as LastPosition. It then syncs
        /// the month/year pickers, refreshes the command states and rebinds the article listener.
        /// </summary>
        public ArtikelPositionViewModel CurrentPosition
        {
            get => _currentPosition;
            set
            {
                var oldPosition = _currentPosition;
                // Detached before the comparison and re-attached after it, so the handler ends up
                // on the new value whether or not SetProperty reports a change.
                if (_currentPosition != null)
                {
                    _currentPosition.PropertyChanged -= CurrentPosition_PropertyChanged;
                }

                if (SetProperty(ref _currentPosition, value))
                {
                    // Suppresses the expiry checks that the SelectedMonth/SelectedYear assignments
                    // below would otherwise start.
                    _isChangingPosition = true;

                    IsVerfalldatumBlinking = false;
                    IsVerfallkontrolleBlinking = false;
                    IsArtikelBlinking = false;
                    IsMengeBlinking = false;
                    IsAusserVerkehrBlinking = false;
                    IsAutomatBlinking = false;
                    IsKuehlKaltBlinking = false;
                    IsSuchtgiftBlinking = false;
                    IsPositionInfoBesorgerBlinking = false;

                    IsVerfalldatumError = false;
                    IsVerfalldatumWarning = false;
                    IsArtikelError = false;
                    IsArtikelWarning = false;
                    IsEnteringMenge = false;
                    IsShowingScanInfo = false;
                    IsMehrfacherfassung = false;
                    _warnings.Clear();
                    _errors.Clear();

                    SelectedMonth = _currentPosition?.VerfalldatumMonat ?? 0;
                    // SingleOrDefault yields 0 when the position has no year or its year is not in
                    // Years.
                    SelectedYear = Years.SingleOrDefault(y => y == _currentPosition?.VerfalldatumJahr);

                    _history.Clear();
                    if (oldPosition != null)
                    {
                        // The previous position stays reachable through LastPosition, which
                        // ChangePosition uses when no position is current.
                        oldPosition.IsCurrent = false;
                        LastPosition = oldPosition;
                    }

                    if (_currentPosition != null)
                    {
                        _currentPosition.IsCurrent = true;
                    }
                    IsPositionMenuOpen = false;

                    // The info popup stays open only if it was already open and the new position
                    // is a Besorger position. Otherwise it is closed.
                    IsPositionInfoOpen = _currentPosition?.IsBesorger ?? false
                        ? IsPositionInfoOpen
                        : false;
                    _isChangingPosition = false;

                    // Commands cache their CanExecute state, so each is told to re-query after the
                    // switch.
                    Undo.ChangeCanExecute();
                    PositionUebernehmen.ChangeCanExecute();
                    PositionLoeschen.ChangeCanExecute();

                    ShowPositionInfo.ChangeCanExecute();

                    // Moves the article subscription so Lagerstand changes of the new article
                    // update the quantity displays.
                    if (_artikel != null)
                    {
                        _artikel.PropertyChanged -= Artikel_PropertyChanged;
                    }
                    _artikel = _currentPosition?.Artikel;
                    if (_artikel != null)
                    {
                        _artikel.PropertyChanged += Artikel_PropertyChanged;
                    }

                    RaisePropertyChanged(nameof(IsCurrentPositionLoaded));
                    RaisePropertyChanged(nameof(IsPositionMenuEnabled));

                    RaisePropertyChanged(nameof(CanEnterMenge));
                    RaisePropertyChanged(nameof(CanClearMenge));
                    RaisePropertyChanged(nameof(CanSwitchKeyboardMode));

                    RaisePropertyChanged(nameof(ArtikelMengeExtern));
                    RaisePropertyChanged(nameof(ArtikelMengeErfasst));
                    RaisePropertyChanged(nameof(ArtikelMengeGesamt));
                    RaisePropertyChanged(nameof(ArtikelMengeSoll));

                    RaisePropertyChanged(nameof(CanUndo));
                    RaisePropertyChanged(nameof(CanEnterVerfalldatum));
                    RaisePropertyChanged(nameof(IsLagerartikel));
                    // With the keyboard collapsed, the mode follows what can be entered:
                    // Verfalldatum if the quantity is blocked, otherwise Menge.
                    if (CanSwitchKeyboardMode && IsKeyboardCollapsed)
                    {
                        if (!CanEnterMenge)
                        {
                            KeyboardMode = KEYBOARD_MODE_VERFALLDATUM;
                        }
                        else
                        {
                            KeyboardMode = KEYBOARD_MODE_MENGE;
                        }
                    }
                    // Without a position the keypad falls back to Menge mode.
                    if (_currentPosition == null)
                    {
                        KeyboardMode = KEYBOARD_MODE_MENGE;
                    }
                }
                if (_currentPosition != null)
                {
                    _currentPosition.PropertyChanged += CurrentPosition_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Forwards changes of the current position to the list-level properties that depend on it.
        /// </summary>
        protected virtual void CurrentPosition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ArtikelPositionViewModel.Menge):
                    RaisePropertyChanged(nameof(ArtikelMengeErfasst));
                    RaisePropertyChanged(nameof(ArtikelMengeGesamt));
                    RaisePropertyChanged(nameof(MengeGesamt));
                    RaisePropertyChanged(nameof(MengeArtikelGesamt));
                    RaisePropertyChanged(nameof(CanEnterMenge));
                    RaisePropertyChanged(nameof(CanClearMenge));
                    RaisePropertyChanged(nameof(CanEnterVerfalldatum));
                    RaisePropertyChanged(nameof(CanSwitchKeyboardMode));
                    break;
                case nameof(ArtikelPositionViewModel.VerfalldatumJahr):
                    // The flag stops CheckVerfallfristen from queuing warnings or showing the
                    // expired dialog while the picker mirrors the position's own date.
                    _isBindingDate = true;
                    SelectedYear = Years.SingleOrDefault(y => y == _currentPosition?.VerfalldatumJahr);
                    _isBindingDate = false;
                    break;
                case nameof(ArtikelPositionViewModel.VerfalldatumMonat):
                    _isBindingDate = true;
                    SelectedMonth = _currentPosition?.VerfalldatumMonat ?? 0;
                    _isBindingDate = false;
                    break;
                // The position's article can be replaced while it stays current, so the article
                // subscription is moved and every article quantity is re-raised.
                case nameof(ArtikelPositionViewModel.Artikel):
                    if (_artikel != null)
                    {
                        _artikel.PropertyChanged -= Artikel_PropertyChanged;
                    }
                    _artikel = CurrentPosition.Artikel;
                    if (_artikel != null)
                    {
                        _artikel.PropertyChanged += Artikel_PropertyChanged;
                    }

                    RaisePropertyChanged(nameof(ArtikelMengeExtern));
                    RaisePropertyChanged(nameof(ArtikelMengeExternLabel));
                    RaisePropertyChanged(nameof(ArtikelMengeErfasst));
                    RaisePropertyChanged(nameof(ArtikelMengeErfasstLabel));
                    RaisePropertyChanged(nameof(ArtikelMengeGesamt));
                    RaisePropertyChanged(nameof(ArtikelMengeGesamtLabel));
                    RaisePropertyChanged(nameof(ArtikelMengeSoll));
                    RaisePropertyChanged(nameof(IsArtikelMengeKorrekt));

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A new Lagerstand changes the external quantity, so all dependent quantity properties and
        /// labels are re-raised.
        /// </summary>
        private void Artikel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ArtikelEntity.Lagerstand):
                    RaisePropertyChanged(nameof(ArtikelMengeExtern));
                    RaisePropertyChanged(nameof(ArtikelMengeExternLabel));
                    RaisePropertyChanged(nameof(ArtikelMengeErfasst));
                    RaisePropertyChanged(nameof(ArtikelMengeErfasstLabel));
                    RaisePropertyChanged(nameof(ArtikelMengeGesamt));
                    RaisePropertyChanged(nameof(ArtikelMengeGesamtLabel));
                    RaisePropertyChanged(nameof(ArtikelMengeSoll));
                    RaisePropertyChanged(nameof(IsArtikelMengeKorrekt));
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Cascades derived notifications. ArtikelMengeErfasst and ArtikelMengeExtern re-raise
        /// ArtikelMengeGesamt, which re-enters this handler and re-raises its label.
        /// </summary>
        private void ArtikelListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ArtikelMengeErfasst):
                    RaisePropertyChanged(nameof(ArtikelMengeErfasstLabel));
                    RaisePropertyChanged(nameof(ArtikelMengeGesamt));
                    break;
                case nameof(ArtikelMengeExtern):
                    RaisePropertyChanged(nameof(ArtikelMengeExternLabel));
                    RaisePropertyChanged(nameof(ArtikelMengeGesamt));
                    break;
                case nameof(ArtikelMengeGesamt):
                    RaisePropertyChanged(nameof(ArtikelMengeGesamtLabel));
                    break;
                // The end of a scan is when deferred warnings and errors are shown, unless the
                // info popup is open. In that case closing the popup shows them.
                case nameof(IsProcessingScan):
                    RaisePropertyChanged(nameof(IsPositionMenuEnabled));
                    RaisePropertyChanged(nameof(CanUndo));
                    Undo.ChangeCanExecute();

                    if (!IsProcessingScan && !IsPositionInfoOpen)
                    {
                        ShowWarningsAndErrors();
                    }
                    break;
                case nameof(ArtikelMengeIst):
                    RaisePropertyChanged(nameof(IsArtikelMengeKorrekt));
                    break;
                case nameof(ArtikelMengeSoll):
                    RaisePropertyChanged(nameof(IsArtikelMengeKorrekt));
                    break;
                case nameof(IsAIT2):
                    RaisePropertyChanged(nameof(IsLagerkorrekturAvailable));
                    RaisePropertyChanged(nameof(IsPreisetikettAvailable));
                    RaisePropertyChanged(nameof(IsInventurvormerkungAvailable));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs every queued warning and then every error callback, and gives one acoustic signal:
        /// the error pattern if any error was queued, otherwise the warning pattern. Both sets are
        /// then emptied. With nothing queued it does nothing.
        /// </summary>
        private void ShowWarningsAndErrors()
        {
            if (_warnings.Any() || _errors.Any())
            {
                foreach (var warning in _warnings)
                {
                    warning();
                }
                foreach (var error in _errors)
                {
                    error();
                }

                if (_errors.Any())
                {
                    PlayError();
                }
                else
                {
                    PlayWarning();
                }

                _warnings.Clear();
                _errors.Clear();
            }
        }

        /// <summary>
        /// False without an article. Otherwise it compares the subclass's Ist and Soll quantities.
        /// </summary>
        public bool IsArtikelMengeKorrekt => CurrentPosition?.Artikel != null && ArtikelMengeIst == ArtikelMengeSoll;
        public bool IsLagerartikel => CurrentPosition?.Artikel?.IsLagerartikel == true;

        /// <summary>
        /// Sum of Menge over all positions that share the current position's ID, the current one
        /// included. Positions for one article with 2 and 3 give 5. Null when there is no current
        /// position.
        /// </summary>
        public virtual int? ArtikelMengeErfasst
        {
            get
            {
                return CurrentPosition is null ? null : Positionen?.Where(p => p.HasSameID(CurrentPosition)).Sum(p => p.Menge);
            }
        }
        /// <summary>
        /// Like ArtikelMengeErfasst, but only over positions that have neither a Verfalldatum year
        /// nor a month.
        /// </summary>
        public int? ArtikelMengeErfasstOhneDatum
        {
            get
            {
                return CurrentPosition is null ? null : Positionen?.Where(p => p.HasSameID(CurrentPosition)).Where(p => !p.VerfalldatumJahr.HasValue && !p.VerfalldatumMonat.HasValue).Sum(p => p.Menge);
            }
        }
        /// <summary>
        /// Extern plus Erfasst, or null if either is unknown. For example, 10 and 5 give 15, while
        /// null and 5 give null.
        /// </summary>
        public int? ArtikelMengeGesamt
        {
            get
            {
                var mengeExtern = ArtikelMengeExtern;
                var erfasst = ArtikelMengeErfasst;
                if (!mengeExtern.HasValue|| !erfasst.HasValue) return default(int?);
                return mengeExtern + erfasst;
            }
        }

        public abstract int? ArtikelMengeExtern { get; }
        public abstract int? ArtikelMengeIst { get; }
        public abstract int? ArtikelMengeSoll { get; }
        public abstract string MengeLabel { get; }

        /// <summary>
        /// "N0" formats with thousands grouping and no decimals; "?" is shown when the value is
        /// unknown.
        /// </summary>
        public string ArtikelMengeExternLabel => ArtikelMengeExtern?.ToString("N0") ?? "?";
        public string ArtikelMengeGesamtLabel => ArtikelMengeGesamt?.ToString("N0") ?? "?";
        public string ArtikelMengeErfasstLabel => ArtikelMengeErfasst?.ToString("N0") ?? "?";

        public bool IsCurrentPositionLoaded => _currentPosition != null;
        /// <summary>
        /// The position menu is disabled while a scan is being processed.
        /// </summary>
        public bool IsPositionMenuEnabled => IsCurrentPositionLoaded && !IsProcessingScan;

        /// <summary>
        /// Each real change is written through to StatusService, which Load reads back on the next
        /// load.
        /// </summary>
        public bool IsKeyboardCollapsed
        {
            get
            {
                return _isKeyboardCollapsed;
            }
            set
            {
                if (SetProperty(ref _isKeyboardCollapsed, value))
                {
                    if (StatusService.IsKeyboardCollapsed != _isKeyboardCollapsed)
                    {
                        StatusService.IsKeyboardCollapsed = _isKeyboardCollapsed;
                    }
                }
            }
        }

        /// <summary>
        /// While a quantity is being entered, a switch to Verfalldatum does not happen here. The
        /// quantity is committed first, and CommitMengeAndChangeMode repeats the assignment only if
        /// the commit succeeds. Re-raising KeyboardMode with the unchanged value tells a bound
        /// control that may already have moved which mode is actually active.
        /// </summary>
        public int KeyboardMode
        {
            get => _keyboardMode;
            set
            {
                if (IsEnteringMenge && _keyboardMode != value)
                {
                    if (value == KEYBOARD_MODE_VERFALLDATUM)
                    {
                        CommitMengeAndChangeMode(value);
                        RaisePropertyChanged(nameof(KeyboardMode));
                    }
                    else
                    {
                        if (SetProperty(ref _keyboardMode, value))
                        {
                            IsPositionMenuOpen = false;
                            IsPositionInfoOpen = false;
                            if (CurrentPosition != null)
                            {
                                CurrentPosition.VerfalldatumEingabe = "";
                            }

                            RaisePropertyChanged(nameof(CanSwitchKeyboardMode));
                        }
                    }
                }
                else
                {
                    // Every effective mode change closes the menu and info popup and discards any
                    // partially typed Verfalldatum.
                    if (SetProperty(ref _keyboardMode, value))
                    {
                        IsPositionMenuOpen = false;
                        IsPositionInfoOpen = false;
                        if (CurrentPosition != null)
                        {
                            CurrentPosition.VerfalldatumEingabe = "";
                        }

                        RaisePropertyChanged(nameof(CanSwitchKeyboardMode));
                    }
                }
            }
        }

        /// <summary>
        /// async void, so callers such as the KeyboardMode setter and the Enter key continue before
        /// the commit finishes.
        /// </summary>
        internal virtual async void CommitMengeAndChangeMode(int keyboardMode)
        {
            if (await ExecuteAction(new CommitMengeAction(this, false)))
            {
                KeyboardMode = keyboardMode;
            }
        }

        /// <summary>
        /// A month other than 0 stops the expiry blinking. The expiry check is skipped while a
        /// Verfalldatum is being typed or the position is being switched.
        /// </summary>
        public int SelectedMonth
        {
            get => _selectedMonth;
            set
            {
                if (SetProperty(ref _selectedMonth, value))
                {
                    if (_selectedMonth != 0)
                    {
                        IsVerfalldatumBlinking = false;
                        IsVerfallkontrolleBlinking = false;
                    }

                    if (!IsEnteringVerfalldatum && !_isChangingPosition)
                    {
                        CheckVerfallfristenAndShowErrors();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SelectedMonth, a year change runs the expiry check even while a Verfalldatum is
        /// being typed; only a position switch suppresses it.
        /// </summary>
        public int SelectedYear
        {
            get => _selectedYear;
            set
            {
                if (SetProperty(ref _selectedYear, value))
                {
                    if (_selectedYear != 0)
                    {
                        IsVerfalldatumBlinking = false;
                        IsVerfallkontrolleBlinking = false;
                    }

                    if (!_isChangingPosition)
                    {
                        CheckVerfallfristenAndShowErrors();
                    }
                }
            }
        }

        public List<int> Years
        {
            get => _years;
            set => SetProperty(ref _years, value);
        }

        /// <summary>
        /// Outside Menge entry any current position accepts input. During entry more digits are
        /// allowed only while Menge is below 1000: 999 accepts another digit, 1000 does not.
        /// </summary>
        public bool CanEnterMenge => CurrentPosition != null && (!IsEnteringMenge || CurrentPosition.Menge < Math.Pow(10, 3));

        public bool CanClearMenge => CurrentPosition != null;

        /// <summary>
        /// True if the current position has at least one scanned code without a Verfalldatum. An
        /// empty ScannedCodes list gives false.
        /// </summary>
        public bool CanEnterVerfalldatum
        {
            get
            {
                if (CurrentPosition != null)
                {
                    return CurrentPosition.ScannedCodes.Any(s => s.Verfalldatum == null);
                }
                return false;
            }
        }

        public bool IsEnteringMenge
        {
            get
            {
                return _isEnteringMenge;
            }
            set
            {
                // CanEnterMenge depends on IsEnteringMenge, so it is re-raised with it.
                if (SetProperty(ref _isEnteringMenge, value))
                {
                    RaisePropertyChanged(nameof(CanEnterMenge));
                }
            }
        }

        public bool IsMengeMissing
        {
            get => _isMengeMissing;
            set => SetProperty(ref _isMengeMissing, value);
        }

        public bool IsMengeBlinking
        {
            get => _isMengeBlinking;
            set => SetProperty(ref _isMengeBlinking, value);
        }

        public int? MengeBlinking
        {
            get => _mengeBlinking;
            set => SetProperty(ref _mengeBlinking, value);
        }

        public virtual bool CanSwitchKeyboardMode => CurrentPosition != null;

        /// <summary>
        /// Undo is blocked while a scan is processed. The IsProcessingScan case in
        /// ArtikelListViewModel_PropertyChanged refreshes the Undo command when that changes.
        /// </summary>
        public bool CanUndo => _history.Any() && !IsProcessingScan;

        #endregion

        #region VIEW Properties

        public bool IsEnteringVerfalldatum
        {
            get
            {
                return _isEnteringVerfalldatum;
            }
            // Blinking is cleared every time entry is set to true, even if the value was already
            // true.
            set
            {
                SetProperty(ref _isEnteringVerfalldatum, value);
                if (_isEnteringVerfalldatum)
                {
                    IsVerfalldatumBlinking = false;
                    IsVerfallkontrolleBlinking = false;
                }
            }
        }

        public bool IsVerfalldatumMissing
        {
            get => _isVerfalldatumMissing;
            set => SetProperty(ref _isVerfalldatumMissing, value);
        }

        public bool IsVerfalldatumError
        {
            get => _isVerfalldatumError;
            set => SetProperty(ref _isVerfalldatumError, value);
        }

        public bool IsVerfalldatumWarning
        {
            get => _isVerfalldatumWarning;
            set => SetProperty(ref _isVerfalldatumWarning, value);
        }

        public bool IsVerfalldatumBlinking
        {
            get => _isVerfalldatumBlinking;
            set => SetProperty(ref _isVerfalldatumBlinking, value);
        }

        public string VerfalldatumBlinkingLabel
        {
            get => _verfalldatumBlinkingLabel;
            set => SetProperty(ref _verfalldatumBlinkingLabel, value);
        }

        public bool IsVerfallkontrolleBlinking
        {
            get => _isVerfallkontrolleBlinking;
            set => SetProperty(ref _isVerfallkontrolleBlinking, value);
        }

        public bool IsAusserVerkehrBlinking
        {
            get => _isAusserVerkehrBlinking;
            set => SetProperty(ref _isAusserVerkehrBlinking, value);
        }

        public bool IsAutomatBlinking
        {
            get => _isAutomatBlinking;
            set => SetProperty(ref _isAutomatBlinking, value);
        }

        public bool IsKuehlKaltBlinking
        {
            get => _isKuehlKaltBlinking;
            set => SetProperty(ref _isKuehlKaltBlinking, value);
        }

        public bool IsSuchtgiftBlinking
        {
            get => _isSuchtgiftBlinking;
            set => SetProperty(ref _isSuchtgiftBlinking, value);
        }

        public bool IsArtikelError
        {
            get => _isArtikelError;
            set => SetProperty(ref _isArtikelError, value);
        }

        public bool IsArtikelWarning
        {
            get => _isArtikelWarning;
            set => SetProperty(ref _isArtikelWarning, value);
        }

        public bool IsArtikelBlinking
        {
            get => _isArtikelBlinking;
            set => SetProperty(ref _isArtikelBlinking, value);
        }

        public bool IsMehrfacherfassung
        {
            get => _isArtikelMehrfacherfassung;
            set => SetProperty(ref _isArtikelMehrfacherfassung, value);
        }

        public bool IsAusserVerkehr
        {
            get => _isAusserVerkehr;
            set => SetProperty(ref _isAusserVerkehr, value);
        }

        public bool IsOffline
        {
            get => _isOffline;
            set => SetProperty(ref _isOffline, value);
        }

        /// <summary>
        /// The shared main-menu overlay follows the menu, so tapping the overlay can close it
        /// through CloseMainMenuOverlay.
        /// </summary>
        public bool IsPositionMenuOpen
        {
            get => _isPositionMenuOpen;
            set
            {
                if (SetProperty(ref _isPositionMenuOpen, value))
                {
                    IsMainMenuOverlay = _isPositionMenuOpen;
                    CanCloseMainMenuOverlay = _isPositionMenuOpen;
                }
            }
        }

        /// <summary>
        /// Closing the info popup plays any warnings or errors that were held back while it was
        /// open.
        /// </summary>
        public bool IsPositionInfoOpen
        {
            get => _isPositionInfoOpen;
            set
            {
                if (SetProperty(ref _isPositionInfoOpen, value))
                {
                    IsMainMenuOverlay = _isPositionInfoOpen;
                    CanCloseMainMenuOverlay = _isPositionInfoOpen;

                    if (!_isPositionInfoOpen)
                    {
                        ShowWarningsAndErrors();
                    }
                }
            }
        }

        /// <summary>
        /// While true, ExecuteAction refuses actions and the hardware close keys do not close the
        /// popup.
        /// </summary>
        public bool IsPositionInfoOpening
        {
            get => _isPositionInfoOpening;
            protected set
            {
                SetProperty(ref _isPositionInfoOpening, value);
            }
        }

        public bool IsPositionInfoBesorgerBlinking
        {
            get => _isPositionInfoBesorgerBlinking;
            set => SetProperty(ref _isPositionInfoBesorgerBlinking, value);
        }

        public ButtonViewModel VerwerfenButton
        {
            get => _verwerfenButton;
            set => SetProperty(ref _verwerfenButton, value);
        }
        public ButtonViewModel UnterbrechenButton
        {
            get => _unterbrechenButton;
            set => SetProperty(ref _unterbrechenButton, value);
        }
        public bool ShouldCancel
        {
            get => _shouldCancel;
            set => SetProperty(ref _shouldCancel, value);
        }

        public bool IsNotUploaded
        {
            get => _isNotUploaded;
            set => SetProperty(ref _isNotUploaded, value);
        }

        /// <summary>
        /// When the scan info hides on a page without Verfalldatum entry, an article flag caused by
        /// an expiry error or warning is cleared. The Verfalldatum flags themselves remain.
        /// Position switches are excluded.
        /// </summary>
        public bool IsShowingScanInfo
        {
            get => _isShowingScanInfo;
            set
            {
                if (SetProperty(ref _isShowingScanInfo, value))
                {
                    if (!_isShowingScanInfo && !IsVerfalldatumEingabeSupported() && (IsVerfalldatumError || IsVerfalldatumWarning) && !_isChangingPosition)
                    {
                        IsArtikelError = false;
                        IsArtikelWarning = false;
                    }
                }
            }
        }
        public bool FadeScanInfo
        {
            get => _fadeScanInfo;
            set => SetProperty(ref _fadeScanInfo, value);
        }

        public string VerfalldatumDataMatrixCode
        {
            get => _verfalldatumDataMatrixCode;
            set => SetProperty(ref _verfalldatumDataMatrixCode, value);
        }

        #endregion

        #region Methoden

        public abstract Task<ArtikelResult> FindArtikel(AIT2StrichcodeLightPoco strichcode);

        protected abstract Task Unterbrechen();

        protected abstract Task Verwerfen();

        /// <summary>
        /// The base version ignores enforceConstraints and only commits a pending Menge entry. It
        /// returns false if that commit fails and, during a scan, shows a scan error above or below
        /// the keyboard depending on its state. With nothing pending it returns true.
        /// </summary>
        public virtual async Task<bool> CommitCurrentPosition(bool enforceConstraints = true)
        {
            if (IsEnteringMenge && !await ExecuteAction(new CommitMengeAction(this, true)))
            {
                if (IsProcessingScan)
                {
                    ShowScanError("Der Scan wurde nicht verarbeitet. Die letzte Position wurde noch nicht abgeschlossen.", IsKeyboardCollapsed ? MessageLocation.TOP : MessageLocation.BOTTOM);
                }
                return false;
            }
            return true;
        }

        public abstract void DeletePosition(ArtikelPositionViewModel position);

        /// <summary>
        /// Default for subclasses; this base does not read it.
        /// </summary>
        public virtual bool IsEmptyMengeValid => false;

        /// <summary>
        /// Default after deleting: no position is selected. Subclasses can pick a neighbour
        /// instead.
        /// </summary>
        public virtual void SelectCurrentPositionAfterDelete()
        {
            CurrentPosition = null;
        }

        public virtual Task OnArtikelScannedFirstTime(ArtikelResult artikelResult)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnArtikelScannedAgain(ArtikelResult artikel)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checks an expiry date against the warning and rejection periods from settings and sets
        /// the Verfalldatum and Artikel error and warning flags. If no date is passed, the current
        /// position's month and year are used when both are set. It returns true when there is no
        /// date or neither period applies.
        /// </summary>
        public async Task<bool> CheckVerfallfristen(DateTime? verfalldatum = null, bool hasTag = false)
        {
            var inWarnfrist = false;
            var inAblehnungsfrist = false;
            var hasVerfalldatum = verfalldatum != null;

            IsVerfalldatumBlinking = false;
            IsArtikelBlinking = false;
            IsVerfalldatumError = false;
            IsVerfalldatumWarning = false;
            IsArtikelError = false;
            IsArtikelWarning = false;
            if (CurrentPosition != null)
            {
                if (verfalldatum == null && CurrentPosition.VerfalldatumJahr != null && CurrentPosition.VerfalldatumMonat != null)
                {
                    // Month and year become the last day of that month. For year Y and month 3: 1
                    // March, plus one month is 1 April, minus one day is 31 March.
                    verfalldatum = new DateTime(CurrentPosition.VerfalldatumJahr.Value, CurrentPosition.VerfalldatumMonat.Value, 1).AddMonths(1).AddDays(-1);
                }
                if (verfalldatum != null)
                {
                    // Rejection applies when the date minus the rejection period is already in the
                    // past. Warning applies only when rejection does not, so at most one of the
                    // two is true.
                    inAblehnungsfrist = (verfalldatum - _settingsService.VerfallAblehnungsfrist) < DateTime.Now;
                    inWarnfrist = !inAblehnungsfrist && (verfalldatum - _settingsService.VerfallWarnfrist) < DateTime.Now;
                    IsVerfalldatumError = inAblehnungsfrist;
                    IsArtikelError = IsVerfalldatumError;
                    IsVerfalldatumWarning = inWarnfrist;
                    IsArtikelWarning = IsVerfalldatumWarning;
                    IsVerfalldatumMissing = false;
                }
            }

            // No date means nothing to check. The flags were already reset above.
            if (verfalldatum == null)
            {
                return true;
            }

            // A date passed with hasTag shows the day; a date derived from month and year shows
            // only "MM.yyyy".
            var verfalldatumLabel = hasTag
                ? verfalldatum.Value.ToString("dd.MM.yyyy")
                : verfalldatum.Value.ToString("MM.yyyy");

            VerfalldatumBlinkingLabel = (inWarnfrist || inAblehnungsfrist)
                ? verfalldatumLabel ?? ""
                : "";

            if (!_isBindingDate)
            {
                // An explicitly passed date at or before 23:59:59 today counts as expired. The
                // user must confirm a dialog, and this branch queues no warning or error even if a
                // period applies.
                if (hasVerfalldatum && verfalldatum <= DateTime.Today.AddDays(1).AddSeconds(-1))
                {
                    var name = CurrentPosition?.Artikel != null ? $"{CurrentPosition.Artikel.Artikel} " : "";
                    PlayWarning();
                    await Task.WhenAll(
                        DialogService.DisplayAlertAsync("Packung verfallen!", $"Die gescannte Packung {name}ist mit {verfalldatumLabel} verfallen.\n\nBitte bestätigen Sie diese Meldung.", "OK")
                    );
                }
                else if (inWarnfrist)
                {
                    // Warnings and errors are only queued here. ShowWarningsAndErrors shows them
                    // later, so they can wait until a scan or popup has finished.
                    _warnings.Add(() =>
                   {
                       IsVerfalldatumBlinking = true;
                   });
                }
                else if (inAblehnungsfrist)
                {
                    _errors.Add(() =>
                    {
                        IsVerfalldatumBlinking = true;
                        IsArtikelBlinking = true;
                    });
                }
            }

            return !inAblehnungsfrist && !inWarnfrist;
        }

        /// <summary>
        /// Closes the menu first. The deletion and the selection that follows are left to the
        /// overridable DeletePosition and SelectCurrentPositionAfterDelete.
        /// </summary>
        public virtual void LoeschenButtonExecute()
        {
            ClosePositionMenu.Execute(null);
            if (CurrentPosition != null)
            {
                DeletePosition(CurrentPosition);
                SelectCurrentPositionAfterDelete();
            }
        }

        /// <summary>
        /// Sound and vibration, a second vibration 700 ms after the first, then the second sound
        /// 1000 ms later. It is async void, so callers do not wait for the pattern.
        /// </summary>
        public async void PlayError()
        {
            _notificationPlayer.Play();
            CrossNotifications.Current.Vibrate(VIBRATE_TIME_MS);
            await Task.Delay(VIBRATE_TIME_MS + VIBRATE_PAUSE_MS);
            CrossNotifications.Current.Vibrate(VIBRATE_TIME_MS);
            await Task.Delay(SOUND_DELAY_MS);
            _notificationPlayer.Play();
        }

        public void PlayWarning()
        {
            _notificationPlayer.Play();
            CrossNotifications.Current.Vibrate(VIBRATE_TIME_MS);
        }

        public abstract bool IsVerfalldatumEingabeSupported();

        /// <summary>
        /// Stack enumeration goes from newest to oldest, so this finds the latest
        /// CommitMengeAction. It refuses when a CodeScanAction is newer than that commit:
        /// top-to-bottom [EnterMenge, CodeScan, CommitMenge] returns false. The history itself is
        /// not popped.
        /// </summary>
        public bool UndoCommitMenge()
        {
            var lastMengeAction = _history.FirstOrDefault(a => a is CommitMengeAction) as CommitMengeAction;
            if (lastMengeAction == null) return false;
            foreach (var action in _history.ToList())
            {
                if (action == lastMengeAction) break;
                if (action is CodeScanAction) return false;
            }
            lastMengeAction.UndoCommit();
            return true;
        }

        /// <summary>
        /// Unlike UndoCommitMenge, no newer scan blocks the redo.
        /// </summary>
        public bool RedoCommitMenge()
        {
            var lastMengeAction = _history.FirstOrDefault(a => a is CommitMengeAction) as CommitMengeAction;
            if (lastMengeAction == null) return false;
            lastMengeAction.RedoCommit();
            return true;
        }

        /// <summary>
        /// Lookup order: the local sortiment unless forceUpdate is set, then the server. With
        /// forceUpdate and an unreachable server, the sortiment is tried as a fallback. A hit is
        /// stored in the Realm. Otherwise the result holds only the code and whether the server was
        /// unreachable. The outer finally hides the loading indicator on every return path.
        /// </summary>
        protected async Task<ArtikelResult> LoadArtikelServer(AIT2StrichcodeLightPoco data, Realm realm, ArtikelResult_Source source, IReadOnlyList<AIT2ArtikelLightPocoV3> sortiment = null, WareneingangEntity currentSession = null, bool forceUpdate = false)
        {
            try
            {
                if (!forceUpdate && sortiment != null)
                {
                    var found = sortiment.FindArtikelByStrichcode(data);
                    if (found != null)
                    {
                        return new ArtikelResult(artikel: AddToRealm(found, realm), wareneingang: currentSession, source: source);
                    }
                }
                _logger.LogDebug("Artikel vom Server auf Basis des Strichcodes nachladen.");
                bool offline = false;
                try
                {
                    LoadingText = "Artikel nachschlagen";
                    IsLoading = true;
                    var found = (await _sortimentService.FindByStrichcode(data)).FirstOrDefault();
                    if (found != null) return new ArtikelResult(artikel: AddToRealm(found, realm), wareneingang: currentSession, source: source);
                }
                catch (RemoteException ex)
                {
                    offline = true;
                    _logger.LogError(ex, $"Fehler beim Abfragen des unbekannten Codes: {data.Code} (Typ: {data.Typ})");
                }
                _logger.LogDebug("Artikel trotzdem im Sortiment auf Basis des Strichcodes nachschlagen.");
                // Without forceUpdate the sortiment was already searched above without a match, so
                // it is only searched again in the forceUpdate case.
                if (forceUpdate && offline && sortiment != null)
                {

                    var found = sortiment.FindArtikelByStrichcode(data);
                    if (found != null)
                    {
                        return new ArtikelResult(artikel: AddToRealm(found, realm), wareneingang: currentSession, source: source);
                    }
                }
                _logger.LogDebug("Artikel ist unbekannt.");
                return new ArtikelResult { Strichcode = data, IsOffline = offline };
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Looks the article up by its ArtikelTypNr primary key. A new article is added and the
        /// managed copy is returned. An existing one is overwritten by an upsert of a freshly
        /// mapped entity, and the already managed object is returned, which reflects the updated
        /// values.
        /// </summary>
        private ArtikelEntity AddToRealm(AIT2ArtikelLightPocoV3 artikel, Realm realm)
        {
            var entity = realm.Find<ArtikelEntity>(artikel.ArtikelTypNr);
            if (entity == null)
            {
                entity = ArtikelMapper.ToEntity(artikel);
                realm.Write(() => entity = realm.Add(entity, true));
            }
            else
            {
                realm.Write(() =>
                    realm.Add(ArtikelMapper.ToEntity(artikel), true)
                );
            }
            return entity;
        }

        /// <summary>
        /// Hardware key handling in priority order: Enter while an upload confirmation is pending,
        /// then the cancel choice, then the open info popup, and finally normal list editing.
        /// </summary>
        protected override async void OnPhysicalKeyPressed(PhysicalKey key)
        {
            if (key == PhysicalKey.Enter && IsNotUploaded)
            {
                ConfirmCommand.Execute(null);
            }
            else if (ShouldCancel)
            {
                switch (key)
                {
                    case PhysicalKey.Up:
                        // Up and Down both flip the selection, since there are only two choices.
                        VerwerfenButton.IsSelected = !VerwerfenButton.IsSelected;
                        UnterbrechenButton.IsSelected = !UnterbrechenButton.IsSelected;
                        break;
                    case PhysicalKey.Down:
                        VerwerfenButton.IsSelected = !VerwerfenButton.IsSelected;
                        UnterbrechenButton.IsSelected = !UnterbrechenButton.IsSelected;
                        break;
                    case PhysicalKey.Enter:
                        if (VerwerfenButton.IsSelected)
                        {
                            VerwerfenButton.Command.Execute(null);
                        }
                        else
                        {
                            UnterbrechenButton.Command.Execute(null);
                        }
                        break;
                    case PhysicalKey.Scan:
                        // With long-press scanning, pressing scan leaves the cancel choice before
                        // the key is forwarded to the base.
                        if (Scanner.Preference == ScannerPreference.LongPress)
                        {
                            ShouldCancel = false;
                            ConfirmCommand.ChangeCanExecute();
                        }
                        base.OnPhysicalKeyPressed(key);
                        break;
                    default:
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            }
            else if (IsPositionInfoOpen)
            {
                switch (key)
                {
                    case PhysicalKey.Enter:
                    case PhysicalKey.Left:
                    case PhysicalKey.Escape:
                    case PhysicalKey.Backspace:
                        // The popup cannot be closed by key while the Besorger hint blinks or the
                        // popup is still opening.
                        if (!IsPositionInfoBesorgerBlinking && !IsPositionInfoOpening)
                        {
                            IsPositionInfoOpen = false;

                        }
                        break;
                    default:
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            }
            else
            {
                switch (key)
                {
                    case PhysicalKey.Backspace:
                        if (CanUndo)
                        {
                            Undo_Execute();
                        }
                        break;
                    case PhysicalKey.Scan:
                        IsPositionMenuOpen = false;
                        break;
                    case PhysicalKey.Enter:
                        // With the keyboard expanded, Enter rotates the mode whenever switching is
                        // allowed. With it collapsed, both Menge and Verfalldatum must be
                        // enterable. Otherwise Enter commits the quantity and returns to Menge
                        // mode.
                        if (CanSwitchKeyboardMode && (!IsKeyboardCollapsed || CanEnterMenge) && (!IsKeyboardCollapsed || CanEnterVerfalldatum))
                        {
                            ChangeKeyboardMode(rotate: true);
                        }
                        else
                        {
                            CommitMengeAndChangeMode(KEYBOARD_MODE_MENGE);
                        }
                        break;
                    case PhysicalKey.Left:
                        // Left and Right step without wrapping and only while the keyboard is
                        // visible.
                        if (CanSwitchKeyboardMode && !IsKeyboardCollapsed)
                        {
                            ChangeKeyboardMode(forward: false, rotate: false);
                        }
                        break;
                    case PhysicalKey.Right:
                        if (CanSwitchKeyboardMode && !IsKeyboardCollapsed)
                        {
                            ChangeKeyboardMode(forward: true, rotate: false);
                        }
                        break;
                    case PhysicalKey.Num1:
                    case PhysicalKey.Num2:
                    case PhysicalKey.Num3:
                    case PhysicalKey.Num4:
                    case PhysicalKey.Num5:
                    case PhysicalKey.Num6:
                    case PhysicalKey.Num7:
                    case PhysicalKey.Num8:
                    case PhysicalKey.Num9:
                    case PhysicalKey.Num0:
                        // The digit goes to the quantity or the expiry input, depending on the
                        // active keypad mode.
                        int digit = key.ToDigit();
                        if (KeyboardMode == KEYBOARD_MODE_MENGE)
                        {
                            if (CanEnterMenge)
                            {
                                await OnDigitTapped(digit);
                            }
                        }
                        else if (KeyboardMode == KEYBOARD_MODE_VERFALLDATUM)
                        {
                            if (CanEnterVerfalldatum)
                            {
                                await ExecuteAction(new EnterVerfalldatumAction(this, digit));
                            }
                        }
                        break;
                    case PhysicalKey.Period:
                        if (KeyboardMode == KEYBOARD_MODE_VERFALLDATUM)
                        {
                            if (CanEnterVerfalldatum)
                            {
                                // The period key sends a null digit to the Verfalldatum action.
                                await ExecuteAction(new EnterVerfalldatumAction(this, null));
                            }
                        }
                        break;
                    // Up/Down move through the list, which requires the current position to commit
                    // first.
                    case PhysicalKey.Up:
                        await ChangePosition(up: true);
                        break;
                    case PhysicalKey.Down:
                        await ChangePosition(up: false);
                        break;
                    // Escape clears the field of the active mode.
                    case PhysicalKey.Escape:
                        if (KeyboardMode == KEYBOARD_MODE_VERFALLDATUM)
                        {
                            if (CanEnterVerfalldatum)
                            {
                                await ExecuteAction(new ClearVerfalldatumAction(this));
                            }
                        }
                        else if (KeyboardMode == KEYBOARD_MODE_MENGE)
                        {
                            if (CanClearMenge)
                            {
                                await ExecuteAction(new ClearMengeAction(this));
                            }
                        }
                        break;
                    default:
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            } 
        }

        /// <summary>
        /// IsProcessingScan brackets the whole scan so undo and the menu are blocked. A pending
        /// quantity commit is attempted first, but its result does not stop the scan action.
        /// Resetting the flag triggers the deferred warnings through the property-changed handler.
        /// </summary>
        protected override async void OnStrichcodeScanned(AIT2StrichcodeLightPoco data)
        {
            IsProcessingScan = true;
            if (IsEnteringMenge)
            {
                await ExecuteAction(new CommitMengeAction(this, true));
            }
            await ExecuteAction(new StrichcodeScanAction(this, data, supportVerfalldaten: IsVerfalldatumEingabeSupported(), changedAction: CodeScanAction.ArtikelChangedAction.CommitAndAdd));
            IsProcessingScan = false;
        }

        /// <summary>
        /// A QR code is used only when the base check reports it as a PZN code. It is then handled
        /// exactly like a PZN barcode, and other QR codes are ignored.
        /// </summary>
        protected override void OnQrCodeScanned(string data)
        {
            data = _barcodeScanner_CheckQrPZNFormat(data, out var changedUsePackungscode);
            if (changedUsePackungscode)
            {
                OnStrichcodeScanned(new AIT2.Poco.Light.AIT2StrichcodeLightPoco { Code = data, Typ = AIT2StrichcodeEnum.PZN });
            }
        }

        /// <summary>
        /// Same sequence as OnStrichcodeScanned, without the supportVerfalldaten argument.
        /// </summary>
        protected override async void OnDataMatrixCodeScanned(AIT2DataMatrixCodeLightPoco data)
        {
            IsProcessingScan = true;
            if (IsEnteringMenge)
            {
                await ExecuteAction(new CommitMengeAction(this, true));
            }
            await ExecuteAction(new DataMatrixCodeScanAction(this, data, changedAction: CodeScanAction.ArtikelChangedAction.CommitAndAdd));
            IsProcessingScan = false;
        }

        /// <summary>
        /// Central path for undoable actions. They are refused while the info popup shows a
        /// blinking Besorger hint or is opening. An action equal to the top of the history is
        /// treated as done without running it again. Only successful actions are pushed.
        /// </summary>
        protected async Task<bool> ExecuteAction(IUndoableAction action)
        {
            if ((IsPositionInfoOpen && IsPositionInfoBesorgerBlinking) || IsPositionInfoOpening)
            {
                if (IsProcessingScan)
                {
                    ShowScanError("Der Scan wurde nicht verarbeitet. Die letzte Position wurde noch nicht abgeschlossen.", MessageLocation.CENTER);
                }
                return false;
            }
            // Closing the info popup here also plays any held-back warnings and errors.
            IsPositionMenuOpen = false;
            IsPositionInfoOpen = false;

            var currentAction = _history.Any() ? _history.Peek() : null;
            if (currentAction != null && action.SameAction(currentAction))
            {
                return true;
            }
            var result = await action.Execute();
            if(result) _history.Push(action);
            RaisePropertyChanged(nameof(CanUndo));
            return result;
        }

        /// <summary>
        /// Commits with constraints enforced. The position is deselected only if the commit
        /// succeeds.
        /// </summary>
        protected virtual async Task ExecutePositionUebernehmen()
        {
            ClosePositionMenu.Execute(null);
            if (CurrentPosition != null)
            {
                if (await CommitCurrentPosition(true))
                {
                    CurrentPosition = null;
                }
            }
        }

        /// <summary>
        /// Tapping the current position, or tapping when none is selected, switches directly;
        /// otherwise the current position must commit first. Tapping the same position changes
        /// nothing but the delete label.
        /// </summary>
        protected virtual async void ArtikelPositionTapped_Execute(ArtikelPositionViewModel position)
        {
            if (position == CurrentPosition || CurrentPosition == null || await CommitCurrentPosition(true))
            {
                CurrentPosition = position;
                LoeschenButtonLabel = "Löschen";
            }
        }

        /// <summary>
        /// Each call reverts exactly one action, the newest on the stack.
        /// </summary>
        private void Undo_Execute()
        {
            if (Undo_CanExecute())
            {
                IsPositionMenuOpen = false;
                IsPositionInfoOpen = false;
                IsShowingScanInfo = false;
                var lastAction = _history.Pop();
                lastAction.Undo();
                RaisePropertyChanged(nameof(CanUndo));
            }
        }

        private bool Undo_CanExecute()
        {
            return CanExecuteBase() && CanUndo;
        }

        /// <summary>
        /// Starts from the current position, or from LastPosition if none is selected, and steps
        /// with wrap-around. With 5 positions and the last one current, Down gives index 5, which
        /// wraps to 0. An empty list leaves the selection unchanged.
        /// </summary>
        private async Task ChangePosition(bool up)
        {
            var position = CurrentPosition ?? LastPosition;
            if (CurrentPosition == null || await CommitCurrentPosition(true))
            {
                if (Positionen.Any())
                {
                    int index;
                    if (position != null)
                    {
                        if (Positionen.Contains(position))
                        {
                            index = Positionen.IndexOf(position) + (up ? -1 : +1);
                        }
                        else
                        {
                            // A starting position no longer in the list is located by InsertIndex.
                            // Down uses that index itself and Up the one before it.
                            index = Positionen.InsertIndex(position) + (up ? -1 : 0);
                        }

                        if (index >= Positionen.Count)
                        {
                            index = 0;
                        }
                        else if (index < 0)
                        {
                            index = Positionen.Count - 1;
                        }
                    }
                    else
                    {
                        // Without any reference position, Up selects the last entry and Down the
                        // first.
                        index = up ? Positionen.Count - 1 : 0;
                    }
                    CurrentPosition = Positionen[index];
                }
            }
        }

        private void ChangeKeyboardMode(bool forward = true, bool rotate = true)
        {
            // Without rotation the mode stops at either end instead of wrapping.
            if (!rotate)
            {
                if (forward && KeyboardMode + 1 == KEYBOARD_MODES)
                {
                    return;
                }
                else if (!forward && KeyboardMode == KEYBOARD_MODE_MENGE)
                {
                    return;
                }
            }
            // Adding KEYBOARD_MODES keeps the value non-negative before the modulo. From mode 0
            // backwards: (0 − 1 + 2) % 2 = 1.
            KeyboardMode = (KeyboardMode + (forward ? 1 : -1) + KEYBOARD_MODES) % KEYBOARD_MODES;
            if (CurrentPosition != null)
            {
                CurrentPosition.VerfalldatumEingabe = "";
            }
        }

        /// <summary>
        /// async void, started from property setters that cannot await. The queued warnings are
        /// shown only after the check completes, including after any expired dialog.
        /// </summary>
        private async void CheckVerfallfristenAndShowErrors()
        {
            await CheckVerfallfristen();
            ShowWarningsAndErrors();
        }
        protected bool CanExecutePosition() => IsCurrentPositionLoaded;

        #endregion

        #region öäü Helfer-Klasse öäü
        /// <summary>
        /// Outcome of an article lookup. It is either a found article with its Wareneingang and
        /// source, or an unknown code with its Strichcode and whether the server was unreachable.
        /// </summary>
        public class ArtikelResult
        {
            public ArtikelResult()
            {
            }

            public ArtikelResult(ArtikelEntity artikel, WareneingangEntity wareneingang, ArtikelResult_Source source)
            {
                this.Source = source;
                this.Artikel = artikel;
                this.Wareneingang = wareneingang;
            }
            public ArtikelResult_Source Source { get; set; }
            public ArtikelEntity Artikel { get; set; }
            public WareneingangEntity Wareneingang { get; set; }
            public AIT2StrichcodeLightPoco Strichcode { get; internal set; }
            public bool IsOffline { get; set; }
        }
        #endregion
    }
}
