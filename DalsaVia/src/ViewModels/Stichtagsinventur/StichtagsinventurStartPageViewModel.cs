/*
 * Runs the start screen of a stock-take: it picks a start time, loads the product range when
 * needed, then opens the counting page. Load compares the last session and latest sortiment dates
 * with today and sets the flags the start command reads later. If a session started yesterday, the
 * page first shows a choice between a new inventory and resuming, and IsInventurVortag marks that
 * view. Otherwise the date, time and start buttons are shown. The button commands, the physical
 * keys and GoBack all share _selectedButtonZeitpunkt and InventurStart.
 */
using DalsaVia.Dependencies;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Stichtagsinventur
{
    public class StichtagsinventurStartPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// DEFAULT_TITLE is shown while the time is being chosen; RESUME_TITLE is shown while the
        /// new-or-resume choice is on screen.
        /// </summary>
        private const string DEFAULT_TITLE = "Inventurbeginn wählen";
        private const string RESUME_TITLE = "Inventur fortsetzen";
        private readonly IStichtagsinventurService _stichtagsinventurService;
        /// <summary>
        /// Set in Load only when there is no session from yesterday and the sortiment is missing or
        /// older than today.
        /// </summary>
        private bool _needSortimentUpdate;
        /// <summary>
        /// Set once in Load and never cleared, so GoBack can always return from the time view to
        /// the choice view.
        /// </summary>
        private bool _hasInventurVortag;
        /// <summary>
        /// Records which option was taken on the choice view; resuming skips the sortiment reload
        /// that a new inventory would trigger.
        /// </summary>
        private bool _inventurFortsetzen;
        /// <summary>
        /// The highlighted button among the three time buttons; Enter runs its command.
        /// </summary>
        private ButtonViewModel _selectedButtonZeitpunkt;
        /// <summary>
        /// Filled in the order date, time, start, which is the order Up and Down move through.
        /// </summary>
        private List<ButtonViewModel> _buttonsZeitpunkt = new List<ButtonViewModel>();
        public StichtagsinventurStartPageViewModel(ILogger logger, INavigationService navigationService, IPageDialogService dialogService,
            IDependencyService dependencyService, ISettingsService settingsService, IStatusService statusService, IWifiService wifiService,
            IStichtagsinventurService stichtagsinventurService, IRealmDiagnosticsService realmDiagService,
            IAppFeatureService appFeatureService)
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmDiagService, appFeatureService)
        {
            Title = DEFAULT_TITLE;
            _stichtagsinventurService = stichtagsinventurService;
            // Resolved once and captured by the date and time commands.
            var picker = dependencyService.Get<IPicker>();
            NeueInventurStarten = new ButtonViewModel
            {
                Command = new Command(() =>
                {
                    // Uses the suggestion for a new inventory and leaves the choice view so the
                    // time buttons appear.
                    InventurStart = _stichtagsinventurService.GetInventurStartVorschlag(false);
                    NeueInventurStarten.IsSelected = true;
                    InventurFortsetzen.IsSelected = false;
                    IsInventurVortag = false;
                    Title = DEFAULT_TITLE;
                    _inventurFortsetzen = false;
                })
            };
            // Selected by default, so Enter on the choice view resumes the inventory.
            InventurFortsetzen = new ButtonViewModel
            {
                Command = new Command(() =>
                {
                    InventurStart = _stichtagsinventurService.GetInventurStartVorschlag(true);
                    InventurFortsetzen.IsSelected = true;
                    NeueInventurStarten.IsSelected = false;
                    // Moves the highlight back to the start button when resuming.
                    SelectButtonZeitpunkt(ZaehlungStarten);
                    IsInventurVortag = false;
                    Title = DEFAULT_TITLE;
                    _inventurFortsetzen = true;
                }),
                IsSelected = true
            };
            _buttonsZeitpunkt.Add(DatumAendern = new ButtonViewModel { Command = new Command(async () =>
                {
                    SelectButtonZeitpunkt(DatumAendern);
                    // Only the date part seeds the picker; a cancelled picker (null) leaves
                    // InventurStart unchanged.
                    DateTime? result = await picker.ShowDatePicker(new DateTime(InventurStart.Year, InventurStart.Month, InventurStart.Day));
                    if (result != null)
                    {
                        // Keeps the old hour and minute and drops seconds; an existing time of
                        // 07:30 becomes 07:30:00 on the picked day.
                        InventurStart = new DateTime(result.Value.Year, result.Value.Month, result.Value.Day, InventurStart.Hour, InventurStart.Minute, 0);
                    }
                })
            });
            _buttonsZeitpunkt.Add(ZeitAendern = new ButtonViewModel
            {
                Command = new Command(async () =>
               {
                   SelectButtonZeitpunkt(ZeitAendern);
                   // Seeds the picker with the current hour and minute; null means cancelled.
                   TimeSpan? result = await picker.ShowTimePicker(new TimeSpan(InventurStart.Hour, InventurStart.Minute, 0));
                   if (result != null)
                   {
                       // Keeps the date and replaces only hours and minutes, with seconds set to
                       // zero.
                       InventurStart = new DateTime(InventurStart.Year, InventurStart.Month, InventurStart.Day, result.Value.Hours, result.Value.Minutes, 0);
                   }
               })
            });
            _buttonsZeitpunkt.Add(_selectedButtonZeitpunkt = ZaehlungStarten = new ButtonViewModel
            {
                Command = new Command(async () =>
                {
                    // Does nothing unless the base class reports that navigation is allowed.
                    if (CanNavigate)
                    {
                        SelectButtonZeitpunkt(ZaehlungStarten);
                        if (InventurStart > DateTime.Now)
                        {
                            // A future start needs confirmation; choosing "Zurück" returns before
                            // any sortiment load or session creation.
                            if (!await DialogService.DisplayAlertAsync(
                                "Start in der Zukunft",
                                "Der ausgewählte Zeitpunkt für den Inventurstart liegt in der Zukunft.\n\n" +
                                "Sind Sie sich sicher, dass der ausgewählte Zeitpunkt korrekt ist?",
                                "Ja, fortfahren", "Zurück"))
                            {
                                return;
                            }
                        }

                        bool sortimentLoaded = false;
                        // Reloads when the sortiment is stale, or when yesterday's session exists
                        // and the user chose a new inventory instead of resuming.
                        if (_needSortimentUpdate || (_hasInventurVortag && !_inventurFortsetzen))
                        {
                            LoadingText = "Sortiment laden";
                            IsLoading = true;
                            try
                            {
                                // A fresh inventory shall only have sortiment for the date of the inventory
                                await _stichtagsinventurService.UpdateSortiment();
                                sortimentLoaded = true;
                            }
                            catch (RemoteException e)
                            {
                                // On a remote failure the spinner is cleared and the error is
                                // logged and shown; sortimentLoaded stays false, so no session is
                                // created and the page stays open.
                                IsLoading = false;

                                _logger.LogError(e, "Fehler beim Laden des Sortiments");
                                await DialogService.DisplayAlertAsync("Fehler beim Laden des Sortiments", e.Message, "Weiter");
                            }
                        }
                        else
                        {
                            sortimentLoaded = true;
                        }

                        if (sortimentLoaded)
                        {
                            // The session is created before navigating, so the sibling counting
                            // page finds it.
                            _stichtagsinventurService.CreateSession(InventurStart);
                            await Navigate("../StichtagsinventurPage");
                        }
                    }
                })
                ,
                IsSelected = true // By default select the ZaehlungStarten button
            });
        }

        protected override Task Load()
        {
            // Compares only the calendar date, so a session started at any time yesterday counts.
            // When this branch matches, the sortiment date is not checked.
            if (_stichtagsinventurService.LastSessionStart != null &&
                _stichtagsinventurService.LastSessionStart.Value.Date == DateTime.Today.AddDays(-1))
            {
                Title = RESUME_TITLE;
                IsInventurVortag = true;
                _hasInventurVortag = true;
            }
            else if (_stichtagsinventurService.LatestSortiment == null ||
               _stichtagsinventurService.LatestSortiment.Value.Date < DateTime.Today)
            {
                _needSortimentUpdate = true;
            }

            // Passes the resume flag, which matches InventurFortsetzen being preselected.
            InventurStart = _stichtagsinventurService.GetInventurStartVorschlag(_hasInventurVortag);
            return base.Load();
        }

        /// <summary>
        /// The first two buttons belong to the choice view and the other three to the time view.
        /// </summary>
        public ButtonViewModel NeueInventurStarten { get; private set; }
        public ButtonViewModel InventurFortsetzen { get; private set; }
        public ButtonViewModel DatumAendern { get; private set; }
        public ButtonViewModel ZeitAendern { get; private set; }
        public ButtonViewModel ZaehlungStarten { get; private set; }

        #region Databinding 
        private bool _isInventurVortag;
        /// <summary>
        /// True while the choice view is shown; it switches how keys and GoBack behave.
        /// </summary>
        public bool IsInventurVortag
        {
            get => _isInventurVortag;
            set => SetProperty(ref _isInventurVortag, value);
        }

        private DateTime _inventurStart;
        public DateTime InventurStart
        {
            get => _inventurStart;
            set => SetProperty(ref _inventurStart, value);
        }
        #endregion
        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
            // Ist es die Seite mit den zwei Optionen zum Inventurstart
            if (IsInventurVortag)
            {
                // Choice view: Enter runs whichever of the two options is highlighted.
                switch (key)
                {
                    case PhysicalKey.Enter:
                        if (NeueInventurStarten.IsSelected)
                        {
                            NeueInventurStarten.Command.Execute(null);
                        }
                        else
                        {
                            InventurFortsetzen.Command.Execute(null);
                        }
                        break;
                    case PhysicalKey.Up:
                    case PhysicalKey.Down:
                        // Flipping both swaps the highlight between the two options, which works
                        // as long as exactly one of them is selected.
                        NeueInventurStarten.IsSelected = !NeueInventurStarten.IsSelected;
                        InventurFortsetzen.IsSelected = !InventurFortsetzen.IsSelected;
                        break;
                    default:
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            }
            // Sonst die, wo man Datum, Zeit etc wählt
            else
            {
                switch (key)
                {
                    case PhysicalKey.Enter:
                        // Runs the highlighted time button, if any.
                        _selectedButtonZeitpunkt?.Command?.Execute(null);
                        break;
                    case PhysicalKey.Up:
                    case PhysicalKey.Down:
                        if (_selectedButtonZeitpunkt != null)
                        {
                            _selectedButtonZeitpunkt.IsSelected = false;
                        }
                        // SelectNext from the base class picks the next entry from the ordered
                        // list, given whether Up was pressed; the old highlight is cleared first
                        // and the new one is set afterwards.
                        _selectedButtonZeitpunkt = SelectNext(_buttonsZeitpunkt, _selectedButtonZeitpunkt, key == PhysicalKey.Up, true);
                        if (_selectedButtonZeitpunkt != null)
                        {
                            _selectedButtonZeitpunkt.IsSelected = true;
                        }
                        break;
                    default:
                        // Keys other than Enter, Up and Down go to the base handler in both views.
                        base.OnPhysicalKeyPressed(key);
                        break;
                }
            }
        }

        /// <summary>
        /// From the time view after a session from yesterday, back returns to the choice view
        /// instead of leaving the page.
        /// </summary>
        protected override async Task GoBack()
        {
            // Falls es noch nicht die Page mit den zwei Optionen zum Starten ist,
            if (_hasInventurVortag && !IsInventurVortag)
            {
                // Fahren mit dieser Page fort
                Title = RESUME_TITLE;
                IsInventurVortag = true;
            }
            else
            {
                // Otherwise back is handled by the base class as usual.
                await base.GoBack();
            }
        }

        /// <summary>
        /// Keeps exactly one time button highlighted by clearing the previous one; passing null
        /// clears the highlight entirely.
        /// </summary>
        private void SelectButtonZeitpunkt(ButtonViewModel button)
        {
            if (_selectedButtonZeitpunkt != null)
            {
                _selectedButtonZeitpunkt.IsSelected = false;
            }
            _selectedButtonZeitpunkt = button;
            if (_selectedButtonZeitpunkt != null)
            {
                _selectedButtonZeitpunkt.IsSelected = true;
            }
        }
    }
}
