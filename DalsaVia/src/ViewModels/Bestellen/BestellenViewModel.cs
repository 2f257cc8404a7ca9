/*
 * Runs a quantity entry page for ordering one article. The article arrives as a navigation
 * parameter. Digit, clear and undo commands edit CurrentBestellMenge, and a stack keeps each
 * earlier value. Confirm sends the quantity with the article's PZN to the order service and then
 * hands over to the base confirm step. Each change of the quantity refreshes the confirm command
 * and the computed flags the view binds to.
 */
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.ContractResources.Lang;
using DalsaVia.Properties;
using DalsaVia.Services;
using DalsaVia.ViewModels.Common;
using DalsaVia.ViewModels.Resign;
using DalsaVia.Views.Bestellen;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Bestellen
{
    public class BestellenViewModel : PageViewModelBase
    {
        private readonly IBestellService _bestellService;
        /// <summary>
        /// Starts with a count of zero and gains one on each OnNavigatedTo, so code waiting on it
        /// only continues after the navigation parameters were read.
        /// </summary>
        private SemaphoreSlim _navigated = new SemaphoreSlim(0);

        public BestellenViewModel(ILogger logger,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IDependencyService dependencyService,
            ISettingsService settingsService,
            IStatusService statusService,
            IWifiService wifiService,
            IRealmDiagnosticsService realmdiagService,
            IAppFeatureService appFeatureService,
            IBestellService bestellService) : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmdiagService, appFeatureService)
        {
            Title = "Bestellen";
            // Undo does nothing while the history is empty, so Pop is never called on an empty
            // stack.
            Undo = new Command(() =>
            {
                if (CanUndo)
                {
                    ExecuteUndo();
                }
            });

            Clear = new Command(() =>
            {
                // Clear saves the current quantity first so that Undo can bring it back.
                mengeHistory.Push(CurrentBestellMenge);
                CurrentBestellMenge = 0;
            });

            DigitTapped = new Command<Int32>(d =>
            {
                OnDigitTapped(d);
            });

            _bestellService = bestellService;
            mengeHistory = new Stack<int>();
        }

        public const string ParamKeyArtikel = "artikelPoco";

        #region Undo/Clear

        /// <summary>
        /// Holds the quantity as it was before each edit, with the latest on top, and Undo pops
        /// back to it.
        /// </summary>
        private Stack<Int32> mengeHistory;

        public Command Undo { get; }
        public Command Clear { get; }
        public Command DigitTapped { get; }
        public bool CanUndo => mengeHistory.Count > 0;

        private void ExecuteUndo()
        {
            CurrentBestellMenge = mengeHistory.Pop();
        }

        public bool CanEnterMenge
        {
            // Allows entry while the quantity has at most three digits: 999 gives "999" and true,
            // 1000 gives false.
            get { return CurrentBestellMenge.ToString().Length < 4; }
        }

        private void OnDigitTapped(int digit)
        {
            // The old value is pushed even when the new one is equal, as when 0 is tapped at 0, so
            // a later Undo may restore an identical value.
            mengeHistory.Push(CurrentBestellMenge);
            if (CurrentBestellMenge == 0)
            {
                CurrentBestellMenge = digit;
            }
            else
            {
                // Appends the digit on the right: 12 followed by a tap on 3 becomes 123.
                CurrentBestellMenge = CurrentBestellMenge * 10 + digit;
            }
        }

        #endregion Undo/Clear

        private int _mengeBefore;

        public override bool CanConfirm
        {
            get
            {
                // Confirm needs a changed quantity, an article type number and a PZN.
                if (CurrentBestellMengeModified)
                    return Artikel.ArtikelTypNr != null && Artikel.PZN.HasValue;
                else
                    return false;
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.ContainsKey(ParamKeyArtikel))
            {
                // The as cast yields null for a value of another type, and that case is logged
                // with the actual type instead of throwing.
                Artikel = parameters[ParamKeyArtikel] as AIT2ArtikelLightPoco;
                if (Artikel == null)
                    _logger.LogError("Der Parameter {0} konnte nicht in den Typ AIT2ArtikelLightPoco gecasted werden da er den Typ {1} hatte.", ParamKeyArtikel, parameters[ParamKeyArtikel].GetType());
            }
            _navigated.Release();
        }

        private AIT2ArtikelLightPoco _artikel;

        public AIT2ArtikelLightPoco Artikel
        {
            get => _artikel;
            private set { SetProperty(ref _artikel, value); }
        }

        private Int32 _currentBestellMenge;
        public Int32 CurrentBestellMenge
        {
            get
            { return _currentBestellMenge; }
            set
            {
                if (SetProperty(ref _currentBestellMenge, value))
                {
                    // This block runs only when the value really changed. The flags below are
                    // computed and have no setters, so the view learns of their new values only
                    // through these notifications.
                    CurrentBestellMengeModified = _mengeBefore != _currentBestellMenge;
                    ConfirmCommand.ChangeCanExecute();
                    RaisePropertyChanged(nameof(CanUndo));
                    RaisePropertyChanged(nameof(CanConfirm));
                    RaisePropertyChanged(nameof(CanEnterMenge));
                    RaisePropertyChanged(nameof(IsCurrentBestellMengeSingleArtikel));
                }
            }
        }
        public Boolean IsCurrentBestellMengeSingleArtikel => CurrentBestellMenge == 1;

        private Boolean _currentBestellMengeModified;
        public Boolean CurrentBestellMengeModified
        {
            get
            { return _currentBestellMengeModified; }
            set
            { SetProperty(ref _currentBestellMengeModified, value); }
        }

        protected async override Task GoBack()
        {
            // A changed quantity that could still be confirmed makes leaving ask first. Answering
            // "Nein" keeps the user on the page.
            if (CanConfirm)
            {
                Boolean cancelOrder = await DialogService.DisplayAlertAsync("Bestellvorgang abbrechen?", "Möchten Sie die Bestellung abbrechen?",
                                    "Ja", "Nein");
                if (cancelOrder)
                {
                    await base.GoBack();
                }
            }
            else
            {
                await base.GoBack();
            }
        }

        protected async override Task Confirm(bool backToStart = false)
        {
            var bestellPos = new List<AIT2BestellPositionLightPoco>();

            var desc = new AIT2BestellPositionLightPoco()
            {
                ArtikelTypNr = this.Artikel.ArtikelTypNr,
                Menge = this.CurrentBestellMenge,
                Notiz = "DalsaVia"
            };
            bestellPos.Add(desc);

            var nachbestellungInfo = new List<NachbestellungInfoLightPocoV1>()
                {
                    new NachbestellungInfoLightPocoV1() { PZN = this.Artikel.PZN.Value, Menge = CurrentBestellMenge }
                };
            // The base confirm step runs only after the order call has completed, and it is
            // skipped if that call throws.
            await _bestellService.CreateOrderFor(nachbestellungInfo);

            await base.Confirm(backToStart);
        }
    }
}
