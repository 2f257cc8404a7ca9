// Stands in for Prism.Unity.PrismApplication of Prism.Unity.Forms (not served here): a Xamarin.Forms
// Application that builds the Unity container and starts navigation.
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Xamarin.Forms;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private readonly IPlatformInitializer _platformInitializer;

        /// <summary>
        /// Runs <see cref="Initialize"/>: the app's RegisterTypes and OnInitialized run inside this
        /// constructor, before the derived constructor's body.
        /// </summary>
        protected PrismApplication(IPlatformInitializer platformInitializer = null)
        {
            _platformInitializer = platformInitializer;
            Initialize();
        }

        public IUnityContainer Container { get; private set; }

        /// <summary>
        /// The application's navigation service: it acts on the page shown (and sets the first main
        /// page). View models get their own, bound to their page.
        /// </summary>
        public INavigationService NavigationService { get; protected set; }

        /// <summary>
        /// Builds the container (which resolves IUnityContainer as itself), registers
        /// INavigationService, IPageDialogService, IDependencyService and IContainerRegistry, calls the
        /// platform's and then the app's RegisterTypes, then OnInitialized.
        /// </summary>
        protected virtual void Initialize()
        {
            Container = new UnityContainer();
            var registry = new UnityContainerRegistry(Container);
            NavigationService = new PageNavigationService(Container, registry.Navigation, this, null);
            Container.RegisterInstance<INavigationService>(NavigationService);
            Container.RegisterInstance<IPageDialogService>(new PageDialogService(this));
            Container.RegisterInstance<IDependencyService>(new Services.DependencyService());
            Container.RegisterInstance<IContainerRegistry>(registry);
            _platformInitializer?.RegisterTypes(registry);
            RegisterTypes(registry);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
