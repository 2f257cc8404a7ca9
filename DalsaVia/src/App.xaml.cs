/*
 * Sets up the Prism application: RegisterTypes fills the Unity container, and OnInitialized then
 * opens the start page inside a navigation page. Registration runs in order. Logging comes first,
 * then the configuration service, which is resolved at once to read the server address. The
 * data-service clients are then set up against that address, and the versions they report go to
 * the version service. The remaining services are registered as singletons, and each page is bound
 * to its view model under a navigation name.
 */
using System.Collections.Generic;
using DalsaVia.Services;
using DalsaVia.Services.Base;
using DalsaVia.Services.Impl;
using DalsaVia.ViewModels;
using DalsaVia.ViewModels.Bestellen;
using DalsaVia.ViewModels.Einstellungen;
using DalsaVia.ViewModels.Kapazitaet;
using DalsaVia.ViewModels.Lagerkorrektur;
using DalsaVia.ViewModels.PermanenteInventur;
using DalsaVia.ViewModels.Sichtkontrolle;
using DalsaVia.ViewModels.Stichtagsinventur;
using DalsaVia.ViewModels.Umlagerung;
using DalsaVia.ViewModels.Wareneingang;
using DalsaVia.ViewModels.Wifi;
using DalsaVia.Views;
using DalsaVia.Views.Bestellen;
using DalsaVia.Views.Einstellungen;
using DalsaVia.Views.Kapazitaet;
using DalsaVia.Views.Lagerkorrektur;
using DalsaVia.Views.PermanenteInventur;
using DalsaVia.Views.Sichtkontrolle;
using DalsaVia.Views.Stichtagsinventur;
using DalsaVia.Views.Umlagerung;
using DalsaVia.Views.Wareneingang;
using DalsaVia.Views.Wifi;
using Microsoft.Extensions.Logging;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace DalsaVia
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The data server's address, read from the app's configuration when the app starts.
        /// </summary>
        public static string ServerURI { get; private set; }

        /// <summary>
        /// For the platform, which logs what escapes the app.
        /// </summary>
        public static ILogger NativeLogger { get; private set; }

        /// <summary>
        /// The platform project supplies the initializer, which Prism uses for the platform's own
        /// registrations.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override async void OnInitialized()
        {
            // Loads the XAML resources before the first page is shown, so pages can use them.
            InitializeComponent();
            // This absolute path makes StartPage the root inside a NavigationPage; both names must
            // match the registrations in RegisterTypes.
            await NavigationService.NavigateAsync("NavigationPage/StartPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            IUnityContainer container = containerRegistry.GetContainer();
            // A single factory is registered, so NativeLogger and every resolved ILogger<T> come
            // from the same factory.
            ILoggerFactory loggerFactory = new LoggerFactory();
            NativeLogger = loggerFactory.CreateLogger("DalsaVia");
            containerRegistry.RegisterInstance(loggerFactory);
            containerRegistry.RegisterInstance(NativeLogger);
            // Open generic mapping: any ILogger<T> a constructor asks for resolves to Logger<T>,
            // which is built from the registered factory.
            container.RegisterType(typeof(ILogger<>), typeof(Logger<>));

            // The singleton is resolved on the next line, so the instance that read the address is
            // the one later consumers receive.
            containerRegistry.RegisterSingleton<IConfigService, ConfigService>();
            // The address has to be known before the data-service clients can be registered, which
            // is why a service is resolved in the middle of registration.
            ServerURI = container.Resolve<IConfigService>().LoadURI();
            // The setup registers its clients in the container against ServerURI and fills the out
            // dictionary, which is passed on unchanged to VersionService.
            SellaNia.Services.AIT2DataServiceClients.SetupContainer(container, ServerURI, out Dictionary<string, int> versions);
            // Registered as a ready instance, since its constructor needs the versions dictionary
            // that exists only after the setup call.
            containerRegistry.RegisterInstance<IVersionService>(new VersionService(versions));

            // Each service is a singleton, so all view models share one instance, and its state,
            // for as long as the container lives.
            containerRegistry.RegisterSingleton<IAppFeatureService, AppFeatureService>();
            containerRegistry.RegisterSingleton<IBestellService, BestellService>();
            containerRegistry.RegisterSingleton<IDeviceService, DeviceService>();
            containerRegistry.RegisterSingleton<ILagerOrtService, LagerOrtService>();
            containerRegistry.RegisterSingleton<ILagerstandService, LagerstandService>();
            containerRegistry.RegisterSingleton<INachraeumlisteService, NachraeumListeService>();
            containerRegistry.RegisterSingleton<IPermanenteInventurService, PermanenteInventurService>();
            containerRegistry.RegisterSingleton<IRealmDiagnosticsService, RealmDiagnosticsService>();
            containerRegistry.RegisterSingleton<ISettingsService, SettingsService>();
            containerRegistry.RegisterSingleton<ISichtkontrolleService, Services.Mock.SichtkontrolleService>();
            containerRegistry.RegisterSingleton<ISortimentService, SortimentService>();
            containerRegistry.RegisterSingleton<IStatusService, StatusService>();
            containerRegistry.RegisterSingleton<IStichtagsinventurService, StichtagsinventurService>();
            containerRegistry.RegisterSingleton<IUmlagerungService, UmlagerungService>();
            containerRegistry.RegisterSingleton<IWareneingangService, WareneingangService>();
            containerRegistry.RegisterSingleton<IWifiService, WifiService>();

            // These names are the strings used with NavigationService; e.g. navigating to
            // "StartPage" creates StartPage with a StartPageViewModel as its binding context.
            containerRegistry.RegisterForNavigation<NavigationPage>("NavigationPage");
            containerRegistry.RegisterForNavigation<StartPage, StartPageViewModel>("StartPage");
            containerRegistry.RegisterForNavigation<WifiPage, WifiPageViewModel>("WifiPage");
            containerRegistry.RegisterForNavigation<EinstellungenPage, EinstellungenPageViewModel>("EinstellungenPage");
            containerRegistry.RegisterForNavigation<StichtagsinventurStartPage, StichtagsinventurStartPageViewModel>("StichtagsinventurStartPage");
            containerRegistry.RegisterForNavigation<StichtagsinventurPage, StichtagsinventurPageViewModel>("StichtagsinventurPage");
            containerRegistry.RegisterForNavigation<PermanenteInventurStartPage, PermanenteInventurStartPageViewModel>("PermanenteInventurStartPage");
            containerRegistry.RegisterForNavigation<PermanenteInventurPage, PermanenteInventurPageViewModel>("PermanenteInventurPage");
            containerRegistry.RegisterForNavigation<UmlagerungPage, UmlagerungPageViewModel>("UmlagerungPage");
            containerRegistry.RegisterForNavigation<SichtkontrollePage, SichtkontrollePageViewModel>("SichtkontrollePage");
            // Here the page name and the view model name differ: NachraeumListePage takes
            // SichtkontrolleNachraeumlisteViewModel, and BestellungPage below takes
            // BestellenViewModel.
            containerRegistry.RegisterForNavigation<NachraeumListePage, SichtkontrolleNachraeumlisteViewModel>("NachraeumListePage");
            containerRegistry.RegisterForNavigation<AITBestellauswahlPage, AITBestellauswahlPageViewModel>("AITBestellauswahlPage");
            containerRegistry.RegisterForNavigation<AIT2BestellauswahlPage, AIT2BestellauswahlPageViewModel>("AIT2BestellauswahlPage");
            containerRegistry.RegisterForNavigation<WareneingangPage, WareneingangPageViewModel>("WareneingangPage");
            containerRegistry.RegisterForNavigation<LagerkorrekturPage, LagerkorrekturPageViewModel>("LagerkorrekturPage");
            containerRegistry.RegisterForNavigation<EditKapazitaetPage, EditKapazitaetPageViewModel>("EditKapazitaetPage");
            containerRegistry.RegisterForNavigation<BestellungPage, BestellenViewModel>("BestellungPage");
        }
    }
}
