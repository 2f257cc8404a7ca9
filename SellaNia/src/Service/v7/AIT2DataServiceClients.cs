/*
 * Registers the v7 service clients in a Unity container that is kept in a static field shared by
 * the whole process. SetContainer only stores a container. SetupContainer stores one and then
 * registers a shared status holder and ten client types, each bound to the given uri. Both methods
 * take the same lock, so concurrent setup calls run one after the other.
 */
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using SellaNia.Helper;

namespace SellaNia.Service.v7
{
    using VelviTix.Service.v7;

    /// <summary>
    /// AIT2DataServiceClients v7
    /// </summary>
    public class AIT2DataServiceClients
    {
        /// <summary>
        /// The most recent container passed to either method; stays null until one of them has run.
        /// </summary>
        private static IUnityContainer? _container;
        private static readonly object _containerLock = new object();

        /// <summary>
        /// This method allows to supply an Unity container externally before configuring it.
        /// All the registration namespaces need to be configure with the same container instance.
        /// </summary>
        /// <param name="container"></param>
        public static void SetContainer(IUnityContainer container)
        {
            lock (_containerLock)
            {
                _container = container;
            }
        }

        /// <summary>
        /// Registers all clients.
        /// </summary>
        /// <param name="uri"></param>
        public static void SetupContainer(IUnityContainer container, string uri)
        {
            lock (_containerLock)
            {
                // The container passed here replaces any one stored earlier by SetContainer.
                _container = container;

                #region  Create IStatusHolder where needed

                // A status holder registered earlier is kept, so a caller can supply its own
                // before setup; otherwise one StatusHolder is created as a singleton and shared by
                // every client resolved from this container.
                if (!_container.IsRegistered<IStatusHolder>())
                    _container.RegisterType<IStatusHolder,StatusHolder>(new SingletonLifetimeManager());

                #endregion

                // Each client is registered as transient, so every resolve creates a new client
                // with its own channel. InjectionConstructor(uri) selects the single-string
                // constructor, which turns both handler flags on. InjectionProperty fills
                // StatusHolder from the container's IStatusHolder registration.
                _container.RegisterType<AIT2ApothekenInfoLightServiceQueryv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                // Maps the contract interface to the concrete registration above, so resolving the
                // interface also gets the uri and the status holder.
                _container.RegisterType<IAIT2ApothekenInfoLightServiceQuery,AIT2ApothekenInfoLightServiceQueryv7BaseClient>();

                _container.RegisterType<AIT2ArtikelLightServiceCommandv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2ArtikelLightServiceCommand,AIT2ArtikelLightServiceCommandv7BaseClient>();

                _container.RegisterType<AIT2ArtikelLightServiceQueryv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2ArtikelLightServiceQuery,AIT2ArtikelLightServiceQueryv7BaseClient>();

                _container.RegisterType<AIT2InventurLightServiceCommandv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2InventurLightServiceCommand,AIT2InventurLightServiceCommandv7BaseClient>();

                _container.RegisterType<AIT2InventurLightServiceQueryv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2InventurLightServiceQuery,AIT2InventurLightServiceQueryv7BaseClient>();

                _container.RegisterType<AIT2LagerortLightServiceCommandv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2LagerortLightServiceCommand,AIT2LagerortLightServiceCommandv7BaseClient>();

                _container.RegisterType<AIT2LagerortLightServiceQueryv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2LagerortLightServiceQuery,AIT2LagerortLightServiceQueryv7BaseClient>();

                _container.RegisterType<AIT2UserLightServiceQueryv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2UserLightServiceQuery,AIT2UserLightServiceQueryv7BaseClient>();

                _container.RegisterType<AIT2WareneingangsLightServiceCommandv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2WareneingangsLightServiceCommand,AIT2WareneingangsLightServiceCommandv7BaseClient>();

                _container.RegisterType<AIT2WareneingangsLightServiceQueryv7BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<IAIT2WareneingangsLightServiceQuery,AIT2WareneingangsLightServiceQueryv7BaseClient>();
            }
        }
    }
}
