/*
 * Loads the orders available for goods receipt and shows them grouped for selection, with hardware
 * keys to move through them and barcode scans to filter them. Load fetches the orders and
 * articles, turns each order into a view model and passes the full list to ReloadBestellungen.
 * ReloadBestellungen and CodeScanned both feed UpdateBestellungen, which rebuilds the groups and a
 * flat list in display order. Key presses move SelectedBestellung through that flat list.
 * ChooseBestellung_Execute, reached by Enter, the command or a scan matching a single order,
 * navigates on with the chosen order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AIT2;
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Dependencies;
using DalsaVia.Services;
using DalsaVia.Services.CallParameter;
using DalsaVia.Services.Exceptions;
using DalsaVia.ViewModels.Common;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Wareneingang
{

    public class AIT2BestellauswahlPageViewModel : BestellauswahlPageViewModel
    {
        /// <summary>
        /// Kept separately because Load needs the full service interface for FindBestellungen.
        /// </summary>
        private readonly IWareneingangService _wareneingangService;
        /// <summary>
        /// Every order from the last Load, sorted by Bezeichnung; scan filters are always drawn
        /// from this list, not from the current view.
        /// </summary>
        private List<BestellungViewModel> _alleBestellungen;
        /// <summary>
        /// The last list given to UpdateBestellungen, compared by reference so the same list
        /// instance is not regrouped twice.
        /// </summary>
        private List<BestellungViewModel> _baseBestellungen;
        /// <summary>
        /// The grouped orders flattened in display order; Up/Down navigation walks this list.
        /// </summary>
        private List<BestellungViewModel> _bestellungen;
        private List<BestellungGroupViewModel> _groupedBestellungen;
        private BestellungViewModel _selectedBestellung;

        public AIT2BestellauswahlPageViewModel(ILogger<AIT2BestellauswahlPageViewModel> logger, INavigationService navigationService,
            IPageDialogService dialogService, IDependencyService dependencyService, ISettingsService settingsService,
            IStatusService statusService, IWifiService wifiService, IWareneingangService wareneingangService,
            ISortimentService sortimentService, IRealmDiagnosticsService realmDiagService, IAppFeatureService appFeatureService)
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService,
                wifiService, sortimentService, wareneingangService, realmDiagService, appFeatureService)
        {
            _wareneingangService = wareneingangService;
            // Command bound in the view; the same handler is called directly when a scan matches
            // exactly one order.
            ChooseBestellung = new Command<BestellungViewModel>(ChooseBestellung_Execute);
            AlleBestellungenAnzeigenText = "Alle Bestellungen anzeigen";
        }

        public List<BestellungGroupViewModel> GroupedBestellungen => _groupedBestellungen;

        /// <summary>
        /// Without a header, one group is built per LieferantTyp, with groups sorted by key text in
        /// descending order and each sorted by Datum. With a header, every order falls into one
        /// group named by it. Either way the first order in display order ends up selected.
        /// </summary>
        private void UpdateBestellungen(List<BestellungViewModel> bestellungen, string groupHeader = null)
        {
            // List.Equals compares references, so passing _alleBestellungen again skips
            // regrouping. The selection is still reset.
            if (!bestellungen.Equals(_baseBestellungen))
            {
                _baseBestellungen = bestellungen;
                if (groupHeader == null)
                {
                    _groupedBestellungen = bestellungen.GroupBy(b => b.Poco.LieferantTyp).OrderByDescending(g => g.Key.ToString())
                        .Select(g => new BestellungGroupViewModel(g.OrderBy(b => b.Poco.Datum), g.Key.ToString())).ToList();
                }
                else
                {
                    // The constant key makes a single group, unless the list is empty, in which
                    // case no group is made.
                    _groupedBestellungen = bestellungen.GroupBy(b => groupHeader)
                        .Select(g => new BestellungGroupViewModel(g.OrderByDescending(b => b.Poco.LieferantTyp.ToString()).ThenBy(b => b.Poco.Datum), g.Key.ToString()))
                        .ToList();
                }

                // Must follow the grouping so that index order in _bestellungen matches what the
                // user sees.
                _bestellungen = _groupedBestellungen.SelectMany(e => e).ToList();
                RaisePropertyChanged(nameof(GroupedBestellungen));
            }
            // On an empty list this sets the selection to null.
            SelectedBestellung = _bestellungen.FirstOrDefault();
        }

        public BestellungViewModel SelectedBestellung
        {
            get => _selectedBestellung;
            set
            {
                // Clears the flag on the old order before replacing it, so at most one order shows
                // as selected.
                if (_selectedBestellung != null)
                {
                    _selectedBestellung.IsSelected = false;
                }
                SetProperty(ref _selectedBestellung, value);
                if (_selectedBestellung != null)
                {
                    _selectedBestellung.IsSelected = true;
                }
            }
        }

        protected override async Task Load()
        {
            ErrorMessage = null;
            try
            {
                var (bestellungen, artikel) = await _wareneingangService.FindBestellungen();
                _artikel = artikel;
                // The ordering is by text, so "10 - …" sorts before "9 - …".
                _alleBestellungen = bestellungen
                                        .Select(BestellungToVM)
                                        .OrderBy(b => b.Bezeichnung)
                                        .ToList();
            }
            catch (RemoteException e)
            {
                _logger.LogError(e, "Fehler beim Abfragen der Bestellungen");
                await DialogService.DisplayAlertAsync("Fehler beim Abfragen der Bestellungen", e.Message, "Weiter");
                // Empty lists replace the failed result so that ReloadBestellungen and later scans
                // work on empty data rather than null.
                _artikel = new List<AIT2ArtikelLightPocoV3>();
                _alleBestellungen = new List<BestellungViewModel>();
                ErrorMessage = "Fehler beim Abfragen der Bestellungen.";
            }

            // Runs before base.Load, so the list and the refresh button are in place first.
            ReloadBestellungen();

            await base.Load();
        }

        private static BestellungViewModel BestellungToVM(AIT2BestellungLightPocoV2 b)
        {
            // Bezeichnung is "VorgangsNummer - Lieferant"; DisplayTextFor reuses this format.
            return new BestellungViewModel
            {
                Bezeichnung = $"{b.VorgangsNummer} - {b.Lieferant}",
                Poco = b
            };
        }

        protected override void OnPhysicalKeyPressed(PhysicalKey key)
        {
            // The first visible button, in the order refresh, delivery without order, show all, is
            // handed to SelectNext together with the list.
            var anzeigen = BestellungenAktualisieren.IsVisible ? BestellungenAktualisieren
                                                              : LieferungOhneBestellung.IsVisible ? LieferungOhneBestellung
                                                                                                  : AlleBestellungenAnzeigen.IsVisible ? AlleBestellungenAnzeigen : null;
            switch (key)
            {
                case PhysicalKey.Up:
                    SelectedBestellung = SelectNext(_bestellungen, anzeigen, SelectedBestellung, true);
                    IsArtikelUnknown = false;
                    break;
                case PhysicalKey.Down:
                    SelectedBestellung = SelectNext(_bestellungen, anzeigen, SelectedBestellung, false);
                    IsArtikelUnknown = false;
                    break;
                case PhysicalKey.Enter:
                    // A selected order takes priority. A button is only triggered when no order is
                    // selected and that button is both visible and selected.
                    if (SelectedBestellung != null)
                    {
                        ChooseBestellung.Execute(SelectedBestellung);
                    }
                    else if (BestellungenAktualisieren.IsVisible && BestellungenAktualisieren.IsSelected)
                    {
                        BestellungenAktualisieren.Command.Execute(null);
                    }
                    else if (LieferungOhneBestellung.IsVisible && LieferungOhneBestellung.IsSelected)
                    {
                        LieferungOhneBestellung.Command.Execute(null);
                    }
                    else if (AlleBestellungenAnzeigen.IsVisible && AlleBestellungenAnzeigen.IsSelected)
                    {
                        AlleBestellungenAnzeigen.Command.Execute(null);
                    }

                    break;
                default:
                    base.OnPhysicalKeyPressed(key);
                    break;
            }
        }

        protected override async void CodeScanned(AIT2StrichcodeLightPoco data)
        {
            // Scans arriving while a load is running are ignored.
            if (!IsLoading)
            {
                IsArtikelUnknown = false;
                AlleBestellungenAnzeigen.IsVisible = false;
                LieferungOhneBestellung.IsVisible = false;
                BestellungenAktualisieren.IsVisible = false;
                IsFiltered = true;

                var artikel = Helper.Helper.FindArtikelByStrichcode(_artikel, data);
                // If no article matches the barcode, the predicate is false for every position, so
                // the list is empty and the unknown-article path runs.
                var gefilterteBestellungen = _alleBestellungen.Where(b => b.Poco.Positionen.Any(p => artikel != null && p.ArtikelTypNr == artikel.ArtikelTypNr)).ToList();
                if (gefilterteBestellungen.Count == 0)
                {
                    IsArtikelUnknown = true;
                    UpdateBestellungen(_alleBestellungen);
                    // Visibility and preselection of the delivery-without-order button both follow
                    // the same feature flag.
                    LieferungOhneBestellung.IsVisible = _appFeatures.IsEnabled(FeatureFlag.Wareneingang_OhneBestellung);
                    LieferungOhneBestellung.IsSelected = _appFeatures.IsEnabled(FeatureFlag.Wareneingang_OhneBestellung);
                    SelectedBestellung = null;
                    // The method is async void, so this wait does not block the caller. The
                    // overlay flag is set one second after the list has been reset.
                    await Task.Delay(1000);
                    _showOverlay = true;
                }
                else
                {
                    if (gefilterteBestellungen.Count == 1)
                    {
                        // Navigates at once, yet the filtered list below is still shown, with the
                        // show-all button offered.
                        ChooseBestellung_Execute(gefilterteBestellungen.Single());
                    }

                    AlleBestellungenAnzeigen.IsVisible = true;
                    AlleBestellungenAnzeigen.IsSelected = false;
                    // The list is non-empty here, which requires a matched article, so artikel is
                    // not null. Its name becomes the single group header.
                    UpdateBestellungen(gefilterteBestellungen, artikel!.Artikel);
                }
            }
        }

        protected override void ReloadBestellungen()
        {
            UpdateBestellungen(_alleBestellungen);
            var empty = !_bestellungen.Any();
            // When nothing was loaded, the refresh button is shown and preselected so Enter
            // reloads.
            BestellungenAktualisieren.IsSelected = empty;
            BestellungenAktualisieren.IsVisible = empty;
            // An error message from a failed Load is kept rather than overwritten.
            if (empty && ErrorMessage == null)
            {
                ErrorMessage = "Keine Bestellungen gefunden.";
            }
        }

        protected override string DisplayTextFor(AIT2BestellungLightPocoV2 bestellung)
        {
            return BestellungToVM(bestellung).Bezeichnung;
        }

        private void ChooseBestellung_Execute(BestellungViewModel bestellung)
        {
            SelectedBestellung = bestellung;
            // Passes a one-element list, so only the chosen order is taken into goods receipt.
            NavigateWareneingang(new List<AIT2BestellungLightPocoV2> {bestellung.Poco});
        }

        /// <summary>
        /// A group of orders whose Name serves as the group header in the grouped list.
        /// </summary>
        public class BestellungGroupViewModel : System.Collections.ObjectModel.ObservableCollection<BestellungViewModel>
        {
            public BestellungGroupViewModel(IEnumerable<BestellungViewModel> collection, string name) : base(collection)
            {
                Name = name;
            }

            public string Name { get; set; }
        }
    }
}
