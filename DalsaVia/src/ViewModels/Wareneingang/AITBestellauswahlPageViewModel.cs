/*
 * Drives a page for choosing Bestellungen for a Wareneingang, first by Lieferant and then by that
 * Lieferant's Rufzeiten. Load fetches Bestellungen and Artikel, groups them into _alleLieferanten,
 * and UpdateLieferanten turns a Lieferant list into the single-group list the page binds to.
 * IsLieferantSelected switches between the two levels: false shows the Lieferant list, and true
 * shows the chosen Lieferant's Rufzeiten and sets the scanner to ignore scans. A scanned
 * Strichcode narrows the list to the Lieferanten whose Bestellungen contain that Artikel, and may
 * jump straight to NavigateWareneingang. Hardware keys move the highlight and run the same
 * commands as taps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AIT2.Poco.Light;
using VelviTix.Contract.Requests;
using VelviTix.Data;
using DalsaVia.Dependencies;
using DalsaVia.Extensions;
using DalsaVia.Helper;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Wareneingang
{
    public class AITBestellauswahlPageViewModel : BestellauswahlPageViewModel
    {
        /// <summary>
        /// Kept for Load's FindBestellungen call; the same instance is also handed to the base
        /// class.
        /// </summary>
        private readonly IWareneingangService _wareneingangService;

        public AITBestellauswahlPageViewModel(ILogger<AITBestellauswahlPageViewModel> logger, INavigationService navigationService, IPageDialogService dialogService, IDependencyService dependencyService,
                ISettingsService settingsService, IStatusService statusService, IWifiService wifiService, IWareneingangService wareneingangService, ISortimentService sortimentService, IRealmDiagnosticsService realmDiagService, IAppFeatureService appFeatureService)
                : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, sortimentService, wareneingangService, realmDiagService, appFeatureService)
        {
            _wareneingangService = wareneingangService;

            ChooseBestellung = new Command<LieferantViewModel>(ChooseLieferant_Execute);
            CheckRufzeit = new Command<RufzeitViewModel>(CheckRufzeit_Execute);
            // Passes the Poco of every checked entry in the current Rufzeiten list, in list order,
            // so any mix of checked Rufzeiten becomes one Wareneingang.
            StarteWareneingang = new Command(() => { NavigateWareneingang(Rufzeiten.Where(r => r.IsChecked).Select(r => r.Poco).ToList()); });

            AlleBestellungenAnzeigenText = "Alle Lieferanten anzeigen";
        }

        /// <summary>
        /// Full result of Load, sorted by Bezeichnung, with each Lieferant's Rufzeiten sorted by
        /// Datum; scans filter from it and resets return to it.
        /// </summary>
        private List<LieferantViewModel> _alleLieferanten;
        private bool _isLieferantSelected;
        private bool _isRufzeitChecked;
        private List<BestellungGroupViewModel> _groupedBestellungen;
        private List<RufzeitViewModel> _rufzeiten;
        private LieferantViewModel _selectedLieferant;
        private RufzeitViewModel _selectedRufzeit;
        private bool _isWeiterSelected;

        public bool IsLieferantSelected
        {
            get => _isLieferantSelected;
            set
            {
                // Reacts only to real changes, so setting the same value twice does not touch the
                // scanner or the flags.
                if (SetProperty(ref _isLieferantSelected, value))
                {
                    if (_isLieferantSelected)
                    {
                        Scanner.Preference = ScannerPreference.Ignore;
                        // A scan sets _scannedCode before choosing the Lieferant, so the
                        // unknown-Artikel and filter state it produced survives entering the
                        // Rufzeit level.
                        if (_scannedCode == null)
                        {
                            IsArtikelUnknown = false;

                            if (LieferungOhneBestellung.IsVisible)
                            {
                                LieferungOhneBestellung.IsVisible = false;
                                IsFiltered = false;
                            }
                        }
                    }
                    else
                    {
                        Scanner.Preference = ScannerPreference.Enabled;
                    }
                }
            }
        }

        public bool IsRufzeitChecked
        {
            get => _isRufzeitChecked;
            set => SetProperty(ref _isRufzeitChecked, value);
        }

        public List<BestellungGroupViewModel> GroupedBestellungen
        {
            get => _groupedBestellungen;
            set => SetProperty(ref _groupedBestellungen, value);
        }

        public List<RufzeitViewModel> Rufzeiten
        {
            get => _rufzeiten;
            set => SetProperty(ref _rufzeiten, value);
        }

        public LieferantViewModel SelectedBestellung
        {
            get => _selectedLieferant;
            set
            {
                // Keeps the IsSelected flag on exactly one item: the old one is cleared before the
                // new one is marked.
                if (_selectedLieferant != null)
                    _selectedLieferant.IsSelected = false;

                SetProperty(ref _selectedLieferant, value);

                if (_selectedLieferant != null)
                    _selectedLieferant.IsSelected = true;
            }
        }

        public RufzeitViewModel SelectedRufzeit
        {
            get => _selectedRufzeit;
            set
            {
                if (_selectedRufzeit != null)
                    _selectedRufzeit.IsSelected = false;

                SetProperty(ref _selectedRufzeit, value);

                if (_selectedRufzeit != null)
                    _selectedRufzeit.IsSelected = true;

                // The Weiter focus is set only when nothing is highlighted and at least one
                // Rufzeit is checked, so Enter then has something to start.
                IsWeiterSelected = _selectedRufzeit == null && IsRufzeitChecked;
            }
        }

        public bool IsWeiterSelected
        {
            get => _isWeiterSelected;
            set => SetProperty(ref _isWeiterSelected, value);
        }

        public ICommand CheckRufzeit { get; private set; }
        public ICommand StarteWareneingang { get; private set; }

        protected override async Task Load()
        {
            // Cleared first so that ReloadBestellungen can tell whether this run set a load error.
            ErrorMessage = null;
            try
            {
                var rsltEval = await _wareneingangService.FindBestellungen();
                var bestellungen = rsltEval.Item1;
                _artikel = rsltEval.Item2;
                // Bestellungen are grouped by the Lieferant string. For example, three
                // Bestellungen from two Lieferanten give two LieferantViewModels, one of which
                // holds two Rufzeiten in Datum order.
                _alleLieferanten = bestellungen.GroupBy(b => b.Lieferant).Select(g => new LieferantViewModel
                {
                    Bezeichnung = g.Key,
                    Rufzeiten = g.Select(BestellungToRufzeit).OrderBy(b => b.Datum).ToList(),
                }).OrderBy(b => b.Bezeichnung).ToList();
            }
            catch (RemoteException ex)
            {
                // On a RemoteException both lists are set to empty, so ReloadBestellungen shows
                // the refresh button while the error text stays in place.
                _logger.LogError(ex, "Fehler beim Abfragen der Bestellungen");
                await DialogService.DisplayAlertAsync("Fehler beim Abfragen der Bestellungen", ex.Message, "Weiter");
                _artikel = new List<AIT2ArtikelLightPocoV3>();
                _alleLieferanten = new List<LieferantViewModel>();
                ErrorMessage = "Fehler beim Abfragen der Bestellungen.";
            }

            ReloadBestellungen();
            await base.Load();
        }

        private static RufzeitViewModel BestellungToRufzeit(AIT2BestellungLightPocoV2 bestellung)
        {
            return new RufzeitViewModel
            {
                Datum = bestellung.Datum ?? default(DateTime),
                Poco = bestellung,
            };
        }

        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
            // The first visible button in this order, refresh, then Lieferung ohne Bestellung,
            // then Alle anzeigen, is passed to the selection helpers; null if none is shown.
            var firstButton = BestellungenAktualisieren.IsVisible ? BestellungenAktualisieren :
                              LieferungOhneBestellung.IsVisible ? LieferungOhneBestellung :
                              AlleBestellungenAnzeigen.IsVisible ? AlleBestellungenAnzeigen :
                              null;

            switch (key)
            {
                case PhysicalKey.Up:
                    if (!IsLieferantSelected)
                        SelectNextLieferant(firstButton, true);
                    else
                        SelectNextRufzeit(firstButton, true);
                    break;
                case PhysicalKey.Down:
                    if (!IsLieferantSelected)
                        SelectNextLieferant(firstButton, false);
                    else
                        SelectNextRufzeit(firstButton, false);
                    break;
                case PhysicalKey.Enter:
                    // At the Lieferant level, Enter opens the highlighted Lieferant, or runs the
                    // first visible and selected button. With nothing selected it falls through to
                    // break and the base handler is not called.
                    if (!IsLieferantSelected)
                    {
                        if (SelectedBestellung != null)
                        {
                            ChooseBestellung.Execute(SelectedBestellung);
                            return;
                        }

                        if (BestellungenAktualisieren.IsVisible && BestellungenAktualisieren.IsSelected)
                        {
                            BestellungenAktualisieren.Command.Execute(null);
                            return;
                        }

                        if (LieferungOhneBestellung.IsVisible && LieferungOhneBestellung.IsSelected)
                        {
                            LieferungOhneBestellung.Command.Execute(null);
                            return;
                        }

                        if (AlleBestellungenAnzeigen.IsVisible && AlleBestellungenAnzeigen.IsSelected)
                        {
                            AlleBestellungenAnzeigen.Command.Execute(null);
                            return;
                        }
                    }
                    else
                    {
                        // Enter checks the highlighted Rufzeit instead of toggling it, so it is
                        // always included, together with any Rufzeiten already checked, when the
                        // Wareneingang starts.
                        if (SelectedRufzeit != null)
                            SelectedRufzeit.IsChecked = true;

                        StarteWareneingang.Execute(null);
                        return;
                    }

                    break;
                case PhysicalKey.Space:
                    // Space toggles a Rufzeit only at the Rufzeit level and only when one is
                    // highlighted; otherwise the key is swallowed.
                    if (IsLieferantSelected && SelectedRufzeit != null)
                    {
                        CheckRufzeit.Execute(SelectedRufzeit);
                        return;
                    }
                    break;
                default:
                    base.OnPhysicalKeyPressed(key);
                    break;
            }
        }

        protected override async Task GoBack()
        {
            // At the Rufzeit level, back returns to the Lieferant list instead of leaving the
            // page.
            if (!IsLieferantSelected)
                await base.GoBack();
            else
                IsLieferantSelected = false;
        }

        protected override void ReloadBestellungen()
        {
            // Passing the full list removes any scan filter; UpdateLieferanten regroups only if
            // this is a different list instance.
            UpdateLieferanten(_alleLieferanten);

            // True when the list is empty. An empty list shows and preselects
            // the refresh button, and sets the "nothing found" message unless a load error already
            // set one.
            var empty = !GroupedBestellungen.Any();
            BestellungenAktualisieren.IsSelected = empty;
            BestellungenAktualisieren.IsVisible = empty;

            if (empty && ErrorMessage == null)
                ErrorMessage = "Keine Bestellungen gefunden";
        }

        /// <summary>
        /// The list instance that was last grouped. List.Equals compares references, so only a new
        /// list instance triggers a regroup.
        /// </summary>
        private List<LieferantViewModel> _baseLieferanten;
        /// <summary>
        /// Flat list of Lieferanten in display order, used for Up/Down movement.
        /// </summary>
        private List<LieferantViewModel> _lieferanten;

        private void SelectNextLieferant(ButtonViewModel button, bool up)
        {
            SelectedBestellung = this.SelectNext(_lieferanten, button, SelectedBestellung, up, true);
        }

        private void SelectNextRufzeit(ButtonViewModel button, bool up)
        {
            // Without a highlighted Rufzeit, Up starts at the last entry and Down at the first.
            // With three Rufzeiten, Up highlights the third.
            if (SelectedRufzeit == null)
            {
                if (up)
                    SelectedRufzeit = Rufzeiten.LastOrDefault();
                else
                    SelectedRufzeit = Rufzeiten.FirstOrDefault();
            }
            else
            {
                SelectedRufzeit = this.SelectNext(Rufzeiten, button, SelectedRufzeit, up, !IsRufzeitChecked);
            }
        }

        private void ChooseLieferant_Execute(LieferantViewModel lieferant)
        {
            SelectedBestellung = lieferant;
            // Emptying the list first makes the final assignment of the Lieferant's list count as
            // a change, even when the same Lieferant is chosen again.
            Rufzeiten = new List<RufzeitViewModel>();

            if (_scannedCode != null)
            {
                // A position matches when the Artikel with its ArtikelTypNr has a Strichcode equal
                // to the scanned code. Two Artikel with the same ArtikelTypNr make SingleOrDefault
                // throw.
                var func = new Func<AIT2BestellPositionLightPoco, bool>(p =>
                               {
                                   var artikelPoco = _artikel.SingleOrDefault(a => a.ArtikelTypNr == p.ArtikelTypNr);
                                   if (artikelPoco == null) return false;
                                   return artikelPoco.Strichcodes.Any(s => s.Code == _scannedCode.Code);
                               });
                // After a scan, exactly the Rufzeiten holding a matching position are checked,
                // nothing is highlighted, and focus goes to Weiter.
                lieferant.Rufzeiten.ForEach(r =>
                                            {
                                                r.IsSelected = false;
                                                r.IsChecked = r.Poco.Positionen.Any(func);
                                            });

                IsRufzeitChecked = true;
                SelectedRufzeit = null;
                IsWeiterSelected = true;
            }
            else
            {
                // With a single Rufzeit it is pre-checked and Weiter gets the focus. With several,
                // none are checked and the first is highlighted.
                var onlyOne = lieferant.Rufzeiten.Count == 1;
                lieferant.Rufzeiten.ForEach(r =>
                                            {
                                                r.IsSelected = false;
                                                r.IsChecked = onlyOne;
                                            });

                // SelectedRufzeit is set before IsRufzeitChecked, so the setter computes
                // IsWeiterSelected from the old flag; the next lines overwrite both.
                SelectedRufzeit = onlyOne ? null : lieferant.Rufzeiten.FirstOrDefault();
                IsRufzeitChecked = onlyOne;
                IsWeiterSelected = onlyOne;
            }

            // Set before Rufzeiten is assigned; in the scan path _scannedCode is still non-null
            // here, so the setter leaves the filter state alone.
            IsLieferantSelected = true;
            Rufzeiten = lieferant.Rufzeiten;
        }

        private void CheckRufzeit_Execute(RufzeitViewModel rufzeit)
        {
            // Highlighting first makes SelectedRufzeit non-null, which clears the Weiter focus;
            // IsRufzeitChecked is then recomputed over all Rufzeiten.
            SelectedRufzeit = rufzeit;
            rufzeit.IsChecked = !rufzeit.IsChecked;
            IsRufzeitChecked = Rufzeiten.Any(r => r.IsChecked);
        }

        protected override async void CodeScanned(AIT2StrichcodeLightPoco data)
        {
            // Scans that arrive during a load are dropped, since _artikel and _alleLieferanten may
            // not be filled yet.
            if (IsLoading) return;

            _scannedCode = null;
            IsArtikelUnknown = false;
            AlleBestellungenAnzeigen.IsVisible = false;
            LieferungOhneBestellung.IsVisible = false;
            BestellungenAktualisieren.IsVisible = false;
            IsFiltered = false;

            var artikel = Helper.Helper.FindArtikelByStrichcode(_artikel, data);
            // An unknown Strichcode leaves artikel null, so no Lieferant matches and the
            // zero-match branch runs.
            var lieferanten = _alleLieferanten
                .Where(l => l.Rufzeiten.Any(b => b.Poco.Positionen.Any(p => artikel != null && p.ArtikelTypNr == artikel.ArtikelTypNr)))
                .ToList();

            if (lieferanten.Count == 1)
            {
                var l = lieferanten.Single();
                // One Lieferant with one Rufzeit skips both selection levels and navigates at
                // once.
                if (l.Rufzeiten.Count == 1)
                {
                    NavigateWareneingang(l.Rufzeiten.Select(r => r.Poco).ToList());
                }
                else
                {
                    // _scannedCode is set only for this call, so ChooseLieferant_Execute
                    // pre-checks the matching Rufzeiten, and is cleared again afterwards.
                    _scannedCode = data;
                    ChooseLieferant_Execute(l);
                    _scannedCode = null;
                }
            }
            else if (lieferanten.Count == 0)
            {
                // No match shows the full list; the button for a Lieferung ohne Bestellung is
                // shown and preselected only when its feature flag is on.
                IsArtikelUnknown = true;
                UpdateLieferanten(_alleLieferanten);
                LieferungOhneBestellung.IsVisible = _appFeatures.IsEnabled(FeatureFlag.Wareneingang_OhneBestellung);
                LieferungOhneBestellung.IsSelected = _appFeatures.IsEnabled(FeatureFlag.Wareneingang_OhneBestellung);
                // Clears the first Lieferant that UpdateLieferanten just highlighted, so Enter
                // reaches the preselected button.
                SelectedBestellung = null;
                IsFiltered = true;

                // The overlay flag is set one second later; this async void handler returns to its
                // caller at the await.
                await Task.Delay(1000);
                _showOverlay = true;
            }
            else
            {
                // Several matches keep the code for ChooseLieferant_Execute and show the filtered
                // Lieferanten under the Artikel name as header. artikel is non-null here because a
                // match needs it.
                _scannedCode = data;
                AlleBestellungenAnzeigen.IsVisible = true;
                AlleBestellungenAnzeigen.IsSelected = false;
                IsFiltered = true;

                UpdateLieferanten(lieferanten, artikel.Artikel);
            }
        }

        private void UpdateLieferanten(List<LieferantViewModel> lieferanten, string groupHeader = null)
        {
            // The same list instance is not regrouped, even when a different header is passed.
            if (!lieferanten.Equals(_baseLieferanten))
            {
                _baseLieferanten = lieferanten;
                groupHeader = groupHeader ?? "Lieferanten";

                // The key is a constant, so all Lieferanten land in one group named by the header.
                // An empty list yields no group, which makes _lieferanten empty and the selection
                // null.
                _groupedBestellungen = lieferanten.GroupBy(b => groupHeader)
                    .Select(g => new BestellungGroupViewModel(g.OrderBy(b => b.Bezeichnung), g.Key)).ToList();
                _lieferanten = _groupedBestellungen.SelectMany(e => e).ToList();

                // The backing field is written directly, so the change is raised by hand.
                RaisePropertyChanged(nameof(GroupedBestellungen));
            }

            // Runs on every call, so the first Lieferant is highlighted again even when nothing
            // was regrouped.
            SelectedBestellung = _lieferanten.FirstOrDefault();
        }

        protected override string DisplayTextFor(AIT2BestellungLightPocoV2 bestellung)
        {
            // Builds a temporary RufzeitViewModel so that the display text comes from the same
            // Bezeichnung that is shown for Rufzeiten.
            return BestellungToRufzeit(bestellung).Bezeichnung;
        }

        /// <summary>
        /// One header group for the grouped list; Name is its header text.
        /// </summary>
        public class BestellungGroupViewModel : ObservableCollection<LieferantViewModel>
        {
            public BestellungGroupViewModel(IEnumerable<LieferantViewModel> collection, string name) : base(collection)
            {
                Name = name;
            }

            public string Name { get; set; }
        }
    }
}
