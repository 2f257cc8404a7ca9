/*
 * Lets the user pick a capture list for the permanent inventory and starts a counting session for
 * it. LoadErfassungslisten fetches all lists in one call and wraps each one into an
 * InventurViewModel. Each payload also carries the article and location lists from that call. With
 * exactly one list the session starts right away; with none, an error text and the refresh button
 * appear. Otherwise a list is started by tap or the Enter key, and StarteInventur asks before
 * restarting an already transmitted count, creates the session and navigates on.
 */
using DalsaVia.Dependencies;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.Common;
using VelviTix.Data;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using AIT2ArtikelLightPoco = VelviTix.Data.AIT2ArtikelLightPocoV3;
using PermInventurLightPoco = VelviTix.Data.PermInventurLightPocoV2;

namespace DalsaVia.ViewModels.PermanenteInventur
{
    public class PermanenteInventurStartPageViewModel : PageViewModelBase
    {
        private readonly IPermanenteInventurService _permanenteInventurService;
        /// <summary>
        /// Buttons shown below the list; AnyBottomButtonVisible and the key handling look only at
        /// these.
        /// </summary>
        private readonly ButtonViewModel[] BottomButtons;

        public PermanenteInventurStartPageViewModel(
            ILogger logger,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IDependencyService dependencyService,
            ISettingsService settingsService,
            IStatusService statusService,
            IWifiService wifiService,
            IPermanenteInventurService permanenteInventurService,
            IRealmDiagnosticsService realmDiagService,
            IAppFeatureService appFeatureService) : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmDiagService, appFeatureService)
        {
            Title = $"Erfassungsliste wählen";
            _permanenteInventurService = permanenteInventurService;

            ChooseInventur = new Command<InventurViewModel<InventurViewModelPayload>>(ChooseInventur_Execute);
            // Reloads the lists with the loading indicator on. LoadErfassungslisten hides the
            // button again unless the reload fails or finds nothing.
            Aktualisieren = new ButtonViewModel()
            {
                Command = new Command(async () =>
                {
                    IsLoading = true;
                    await LoadErfassungslisten();
                    IsLoading = false;
                })
            };

            BottomButtons = new ButtonViewModel[]
            {
                Aktualisieren
            };
            // Forwards IsVisible changes of each bottom button as a change of
            // AnyBottomButtonVisible, which is computed and raises no notification of its own.
            foreach (var button in BottomButtons)
                button.PropertyChanged += (sender, eventArgs) =>
                {
                    if (eventArgs.PropertyName == nameof(ButtonViewModel.IsVisible))
                        RaisePropertyChanged(nameof(AnyBottomButtonVisible));
                };
        }

        public ICommand ChooseInventur { get; protected set; }
        public ButtonViewModel Aktualisieren { get; private set; }
        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                // HasError is raised on every set, even when the value did not change.
                SetProperty(ref _errorMessage, value);
                RaisePropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => ErrorMessage != null;

        private List<InventurViewModel<InventurViewModelPayload>> _inventuren;

        public List<InventurViewModel<InventurViewModelPayload>> Inventuren
        {
            get => _inventuren;
            set => SetProperty(ref _inventuren, value);
        }

        private InventurViewModel<InventurViewModelPayload> _selectedInventur;

        public InventurViewModel<InventurViewModelPayload> SelectedInventur
        {
            get => _selectedInventur;
            set
            {
                // Clears IsSelected on the old item before switching and sets it on the new one,
                // so the highlight follows the selection; assigning null only clears it.
                if (_selectedInventur != null) _selectedInventur.IsSelected = false;
                SetProperty(ref _selectedInventur, value);
                if (_selectedInventur != null) _selectedInventur.IsSelected = true;
            }
        }

        public bool AnyBottomButtonVisible => BottomButtons.Any(b => b.IsVisible);

        protected override async Task Load()
        {
            await base.Load();

            await LoadErfassungslisten();
        }

        private async Task LoadErfassungslisten()
        {
            try
            {
                Aktualisieren.IsVisible = false;

                ErrorMessage = null;
                var erfassungslisten = await _permanenteInventurService.FindErfassungslisten();
                Inventuren = erfassungslisten.Inventuren.Select(inv =>
                    new InventurViewModel<InventurViewModelPayload>(inv.End,
                        new InventurViewModelPayload(inv, erfassungslisten.Artikel, erfassungslisten.Lagerorte))).ToList();
                // Preselects the first list so Enter works without moving first; it is null when
                // there are no lists.
                SelectedInventur = Inventuren.FirstOrDefault();

                // A single list needs no choice, so it is started directly and the method returns
                // before the empty check.
                if (Inventuren.Count == 1)
                {
                    {
                        await StarteInventur(Inventuren.First());
                        return;
                    }
                }

                // This equals Inventuren.Count, since each list is mapped one to one.
                if (erfassungslisten.Inventuren.Count == 0)
                {
                    ErrorMessage =
                        $"Bitte legen Sie zuerst eine permanente Inventur bzw. eine Erfassungsliste für die permanente Inventur in {AppMode} an.";
                    Aktualisieren.IsVisible = true;
                }
            }
            catch (RemoteException e)
            {
                // Only RemoteException is handled here. It leaves the error text and the refresh
                // button visible and shows the exception message in a dialog.
                ErrorMessage = "Fehler beim Abfragen der Erfassungslisten.";
                Aktualisieren.IsVisible = true;

                _logger.LogError(e, "Fehler beim Abfragen der Erfassungslisten");
                await DialogService.DisplayAlertAsync("Fehler beim Abfragen der Erfassungslisten", e.Message, "Weiter");
            }
        }

        private async void ChooseInventur_Execute(InventurViewModel<InventurViewModelPayload> inventur)
        {
            // Starts the list only when the base class reports CanNavigate.
            if (CanNavigate)
            {
                await StarteInventur(inventur);
            }
        }

        private async Task StarteInventur(InventurViewModel<InventurViewModelPayload> inventur)
        {
            // A position already marked as counted means an earlier count was transmitted. The
            // user must confirm that a new count starts empty and overwrites it; choosing
            // Abbrechen leaves everything unchanged.
            if (inventur.RawData.PermInventur.Erfassungsliste.Any(p => p.Erfasst))
            {
                var warning = "\n\nEine Neuerfassung startet mit einer leeren Zählliste und überschreibt die letzte Zählung.";
                var startOver = "Die Zählliste wurde bereits übertragen, aber noch nicht verbucht.";
                if (!await DialogService.DisplayAlertAsync("Zählliste erneut erfassen?", startOver + warning, "Erneut erfassen", "Abbrechen"))
                    return;
            }
            SelectedInventur = inventur;
            // The session is created before navigating so the next page finds the chosen list,
            // articles and locations in the service.
            _permanenteInventurService.CreateSession(inventur.RawData.PermInventur, inventur.RawData.Artikel, inventur.RawData.Lagerorte);
            // The relative path replaces this start page in the navigation stack.
            await Navigate("../PermanenteInventurPage");
        }

        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
            // Only the first visible bottom button takes part in key handling.
            var activeBottomButton = BottomButtons.FirstOrDefault(b => b.IsVisible);
            switch (key)
            {
                case PhysicalKey.Up:
                    SelectedInventur = SelectNext(_inventuren, activeBottomButton, SelectedInventur, true);
                    break;
                case PhysicalKey.Down:
                    SelectedInventur = SelectNext(_inventuren, activeBottomButton, SelectedInventur, up: false);
                    break;
                case PhysicalKey.Enter:
                    // A selected list takes precedence. The button runs only when no list is
                    // selected, and only if it is visible, selected and its command can execute.
                    if (SelectedInventur != null) ChooseInventur.Execute(SelectedInventur);
                    else if (activeBottomButton != null && activeBottomButton.IsVisible && activeBottomButton.IsSelected && activeBottomButton.Command.CanExecute(null)) activeBottomButton.Command.Execute(null);
                    break;
                default:
                    base.OnPhysicalKeyPressed(key);
                    break;
            }
        }
    }

    /// <summary>
    /// Bundles one capture list with the article and location lists from the same query, so the
    /// payloads of one load share these list instances. The constructor throws
    /// ArgumentNullException for any null argument.
    /// </summary>
    public class InventurViewModelPayload
    {
        public PermInventurLightPoco PermInventur { get; set; }
        public List<AIT2ArtikelLightPoco> Artikel { get; set; }
        public List<LagerorteLightPocoV2> Lagerorte { get; set; }

        public InventurViewModelPayload(PermInventurLightPoco permInventur, List<AIT2ArtikelLightPoco> artikel, List<LagerorteLightPocoV2> lagerorte)
        {
            PermInventur = permInventur ?? throw new ArgumentNullException(nameof(permInventur));
            Artikel = artikel ?? throw new ArgumentNullException(nameof(artikel));
            Lagerorte = lagerorte ?? throw new ArgumentNullException(nameof(lagerorte));
        }
    }
}
