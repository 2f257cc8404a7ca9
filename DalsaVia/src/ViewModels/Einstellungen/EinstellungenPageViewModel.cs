/*
 * Settings page that edits a detached copy of the locally stored settings and writes them back
 * only on confirmation. The constructor loads the copy from the settings service, and bindings and
 * toggle commands change only that copy. On leaving, GoBack compares the copy with a freshly
 * loaded one and asks whether to save if anything differs. Saving goes through Confirm, which
 * writes the copy to the service before the base confirmation runs, while the info commands only
 * show explanatory alerts.
 */
using AIT2.Poco.Light;
using DalsaVia.Models;
using DalsaVia.Resources;
using DalsaVia.Resources.Enums;
using DalsaVia.Services;
using DalsaVia.ViewModels.Common;
using DalsaVia.Views.Common;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Realms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Einstellungen
{
    public class EinstellungenPageViewModel : PageViewModelBase
    {
        public EinstellungenCopy LocalData { get; set; } = new EinstellungenCopy();
        /// <summary>
        /// Bindable snapshot of the locally kept settings. Load, Save and SettingsChanged each
        /// cover the same seven values, so a new setting has to be added to all three, or it will
        /// be lost or not detected as changed.
        /// </summary>
        public class EinstellungenCopy : BindableBase
        {
			private bool _wareneingangVPAnzeigen;
			public bool WareneingangVPAnzeigen {
				get => _wareneingangVPAnzeigen; set => SetProperty(ref _wareneingangVPAnzeigen, value);
			}
			private bool _wareneingangSortierteErfassung;


			public bool WareneingangSortierteErfassung {
				get => _wareneingangSortierteErfassung; set => SetProperty(ref _wareneingangSortierteErfassung, value);
			}
			private int _lagerortBezeichnung;

            /*      ALLE INTS IN PRISM BINDINGS MÜSSEN HIER EIN CAST HABEN SONST DELETET BINDING ENGINE (int)             */

			public int LagerortBezeichnung {
				get => _lagerortBezeichnung; set => SetProperty(ref _lagerortBezeichnung, value);
			}
			private int _sollBestandAnzeigenTyp;
			public int SollBestandAnzeigenTyp {
				get => _sollBestandAnzeigenTyp; set => SetProperty(ref _sollBestandAnzeigenTyp, value);
			}
			/// <summary>
			/// The warn and reject periods are kept so that the reject period never exceeds the
			/// warn period. Lowering warn pulls reject down: with warn 6 and reject 3, setting warn
			/// to 2 sets reject to 2, whose own setter then finds 2 &gt; 2 false and stops.
			/// </summary>
			private int _verfallWarnfrist;
			public int VerfallWarnfrist {
				get => _verfallWarnfrist;
				set {
					if (SetProperty(ref _verfallWarnfrist, value)) {
						if (VerfallAblehnungsfrist > VerfallWarnfrist) {
							VerfallAblehnungsfrist = VerfallWarnfrist;
						}
					}
				}
			}
			private int _verfallAblehnungsfrist;
			public int VerfallAblehnungsfrist {
				get => _verfallAblehnungsfrist;
				// Raising reject above warn pushes warn up, e.g. with warn 2, setting reject to 4
				// gives warn 4. The nested setter then sees equal values and does not recurse
				// further.
				set {
					if (SetProperty(ref _verfallAblehnungsfrist, value)) {
						if (VerfallAblehnungsfrist > VerfallWarnfrist) {
							VerfallWarnfrist = VerfallAblehnungsfrist;
						}
					}
				}
			}

            private bool _inventurVPAnzeigen;
            public bool InventurVPAnzeigen {
                get => _inventurVPAnzeigen; set => SetProperty(ref _inventurVPAnzeigen, value);
            }

			// Speichere die lokalen parts der Einstellungen
			public void Load(ISettingsService from)
			{
				// Order matters for the coupled periods: warn is set before reject, so a stored
				// reject period larger than the stored warn period raises warn to match.
				WareneingangVPAnzeigen = from.WareneingangVPAnzeigen;
				WareneingangSortierteErfassung = from.WareneingangSortierteErfassung;
				// Enum settings are held as ints in this copy; Save casts them back to the
				// matching enum types.
				LagerortBezeichnung = (int)from.LagerortBezeichnung;
				SollBestandAnzeigenTyp = (int)from.SollBestandAnzeigenTyp;
				VerfallWarnfrist = from.VerfallWarnfristMonate;
				VerfallAblehnungsfrist = from.VerfallAblehnungsfristMonate;
                InventurVPAnzeigen = from.InventurVPAnzeigen;
			}
			public void Save(ISettingsService to)
			{
				to.WareneingangVPAnzeigen = WareneingangVPAnzeigen;
				to.WareneingangSortierteErfassung = this.WareneingangSortierteErfassung;
				to.SollBestandAnzeigenTyp = (AIT2SollBestandAnzeigenEnum)this.SollBestandAnzeigenTyp;
				to.LagerortBezeichnung = (AIT2LagerortLabelEnum)LagerortBezeichnung;
                to.VerfallWarnfristMonate = VerfallWarnfrist;
				to.VerfallAblehnungsfristMonate = VerfallAblehnungsfrist;
                to.InventurVPAnzeigen = InventurVPAnzeigen;
			}
			public bool SettingsChanged(ISettingsService settings)
			{
				// Loading into a new copy sends the stored values through the same setters, so the
				// period coupling applies on both sides and cannot by itself report a change.
				var dataCheck = new EinstellungenCopy();
				dataCheck.Load(settings);
				return SettingsChanged(dataCheck);
			}
			public bool SettingsChanged(EinstellungenCopy other)
			{
				return
					other.WareneingangVPAnzeigen != WareneingangVPAnzeigen ||
					other.WareneingangSortierteErfassung != WareneingangSortierteErfassung ||
					other.LagerortBezeichnung != LagerortBezeichnung ||
                    other.VerfallWarnfrist != VerfallWarnfrist ||
                    other.VerfallAblehnungsfrist != VerfallAblehnungsfrist ||
                    other.InventurVPAnzeigen != InventurVPAnzeigen ||
					other.SollBestandAnzeigenTyp != SollBestandAnzeigenTyp;
			}
		}

        private readonly ISettingsService _settingsService;

        public EinstellungenPageViewModel(ILogger logger, INavigationService navigationService, IPageDialogService dialogService, IDependencyService dependencyService, ISettingsService settingsService, IStatusService statusService, IWifiService wifiService, IRealmDiagnosticsService realmDiagservice, IAppFeatureService appFeatureService)
            : base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, realmDiagservice, appFeatureService)
        {
            this.Title = "Einstellungen";

            Scanner.Preference = ScannerPreference.Ignore;

            _settingsService = settingsService;

            // kopiere lokale parts der Einstellunge in das Hilfsobjekt
            this.LocalData.Load(_settingsService);


            WareneingangSortierteErfassungInfoCommand = new Command(ShowWareneingangSortierteErfassungInfo);
            PermInventurSollbestandAnzeigenInfoCommand = new Command(ShowPermInventurSollbestandAnzeigenInfo);
            VerfallInfoCommand = new Command(ShowVerfallInfo);

            // Toggle commands flip values in the copy only; nothing reaches the settings service
            // until Confirm.
            WareneingangVPAnzeigenToggleCommand = new Command(() =>
            {
                LocalData.WareneingangVPAnzeigen = !LocalData.WareneingangVPAnzeigen;
            });
            WareneingangSortierteErfassungToggleCommand = new Command(() => {
                LocalData.WareneingangSortierteErfassung = !LocalData.WareneingangSortierteErfassung;
            });
            InventurVPAnzeigenToggleCommand = new Command(() =>
            {
                LocalData.InventurVPAnzeigen = !LocalData.InventurVPAnzeigen;
            });
      

		}

        public Command WareneingangSortierteErfassungInfoCommand { get; private set; }
        public Command WareneingangVPAnzeigenToggleCommand { get; private set; }
        public Command WareneingangSortierteErfassungToggleCommand { get; private set; }
        public Command PermInventurSollbestandAnzeigenInfoCommand { get; private set; }
        public Command VerfallInfoCommand { get; private set; }
        public Command InventurVPAnzeigenToggleCommand { get; private set; }

        /// <summary>
        /// async void because it runs as a command handler; the alert is awaited, but no caller
        /// awaits this method.
        /// </summary>
        private async void ShowWareneingangSortierteErfassungInfo() {
            var message = "Aktivieren Sie diese Option, wenn Sie die Packungen vor der Erfassung sortieren und beim nochmaligen Scan eines bereits erfassten Artikels gewarnt werden wollen.\n\nBei unsortierter Erfassung entfällt diese Warnung. Einem nochmaligen Scan wird der kürzeste Verfall der bisherigen Erfassungen zugeordnet.";
            await DialogService.DisplayAlertAsync("Sortierte Erfassung", message, "Schließen");
        }

        private async void ShowPermInventurSollbestandAnzeigenInfo() {
            var message = "Diese Option lässt Sie konfigurieren, ob der aktuelle Bestand eines Artikels in der permanenten Inventur gar nicht, über alle Lagerorte aggregiert, oder für den aktuellen Lagerort angezeigt werden soll.";
            await DialogService.DisplayAlertAsync("Sollbestand anzeigen", message, "Schließen");
        }

        private async void ShowVerfallInfo() {
            var message = "Wenn Sie einen Artikel mit DataMatrix-Code scannen oder manuell ein Verfalldatum eingeben, werden Sie benachrichtigt, falls dieses Datum innerhalb der Warn- bzw. Ablehnungsfrist liegt.\n\nBeide Meldungen können deaktiviert werden. In dem Fall werden Sie trotzdem benachrichtigt, wenn Sie einen verfallenen Artikel erfassen.";
            await DialogService.DisplayAlertAsync("Verfallfristen", message, "Schließen");
        }

        #region Methods

        /// <summary>
        /// Asks only when the copy differs from the stored settings. Choosing "Speichern" saves and
        /// confirms, while "Verwerfen" or having no change simply navigates back and leaves the
        /// stored settings untouched.
        /// </summary>
        protected override async Task GoBack()
        {
            var save = false;
            if (this.LocalData.SettingsChanged(this._settingsService))
            {
                save = await this.DialogService.DisplayAlertAsync("Einstellungen speichern?", "Möchten Sie die Einstellungen speichern?", "Speichern", "Verwerfen");
            }

            // speichern und zurück
            if (save)
            {
                await this.Confirm(false);
            }
            // einfach zurück
            else
            {
                await base.GoBack();
            }
        }

		/// <summary>
		/// Always passes false to the base whatever backToStart was. The copy is written before
		/// base.Confirm runs.
		/// </summary>
		protected override async Task Confirm(bool backToStart = false)
		{
			// Speichere die lokale parts der Einstellungen
			this.LocalData.Save(this._settingsService);

			await base.Confirm(false);
		}
		#endregion

		/// <summary>
		/// Confirming is always allowed, even without changes; Save then writes the unchanged
		/// values again.
		/// </summary>
		public override bool CanConfirm => true;
	}
}
