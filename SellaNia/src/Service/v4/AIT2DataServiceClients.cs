/*
 * Configures a Unity container so that each of six remote service contracts resolves to a client
 * bound to one base URI. SetupContainer stores the container in a static field under a lock and
 * makes sure a shared IStatusHolder registration exists. It then registers every client class with
 * the URI and a StatusHolder property injection, followed by a mapping from the contract interface
 * to that class. SetContainer only swaps the stored container and registers nothing itself.
 */
using Unity;
using Unity.Lifetime;
using SellaNia.Helper;
using VelviTix.Service.v4;
using Unity.Injection;
using Unity.Registration;

namespace SellaNia.Service.v4
{
	public class AIT2DataServiceClients
	{
        /// <summary>
        /// Guards _container so that a setup on one thread and a swap on another cannot interleave;
        /// both public methods hold it for their whole body.
        /// </summary>
        private static readonly object _containerLock = new object();
        private static IUnityContainer _container;

        /// <summary>
        /// Setzt den verwendeten Container.
        /// </summary>
        /// <param name="container">Model container.</param>
        public static void SetContainer(IUnityContainer container)
        {
            lock ( _containerLock)
            {
                _container = container;
            }
        }

        /// <summary>
        /// Registriert alle im container
        /// </summary>
        /// <param name="container">the unity container</param>
        /// <param name="uri">the uri of ait2 service</param>
        public static void SetupContainer(IUnityContainer container, string uri)
        {
            lock ( _containerLock)
            {
                _container = container;
                // A registration made before this call is kept, so a caller can supply its own
                // IStatusHolder. Otherwise StatusHolder is registered as a singleton, and every
                // client resolved from this container shares one instance.
                if(!_container.IsRegistered<IStatusHolder>())
                {
                    _container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
                }
                // Transient means each resolve builds a new client, which Unity does not dispose,
                // so the caller owns Dispose. InjectionConstructor(uri) selects the single-string
                // constructor, which fixes the path suffix and turns both handler flags on.
                // InjectionProperty names the setter-only StatusHolder property.
                _container.RegisterType<SellaNia.Service.v4.AIT2ApothekenInfoLightServiceQueryv4BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                // The mapping has no injection settings of its own; resolving the interface builds
                // the concrete class from the registration just above, including uri and
                // StatusHolder.
                _container.RegisterType<VelviTix.Service.v4.IAIT2ApothekenInfoLightServiceQuery, SellaNia.Service.v4.AIT2ApothekenInfoLightServiceQueryv4BaseClient> ();
                _container.RegisterType<SellaNia.Service.v4.AIT2ArtikelLightServiceQueryv4BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<VelviTix.Service.v4.IAIT2ArtikelLightServiceQuery, SellaNia.Service.v4.AIT2ArtikelLightServiceQueryv4BaseClient>();
                _container.RegisterType<SellaNia.Service.v4.AIT2InventurLightServiceCommandv4BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<VelviTix.Service.v4.IAIT2InventurLightServiceCommand, SellaNia.Service.v4.AIT2InventurLightServiceCommandv4BaseClient>();
                _container.RegisterType<SellaNia.Service.v4.AIT2InventurLightServiceQueryv4BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<VelviTix.Service.v4.IAIT2InventurLightServiceQuery, SellaNia.Service.v4.AIT2InventurLightServiceQueryv4BaseClient>();
                _container.RegisterType<SellaNia.Service.v4.AIT2WareneingangsLightServiceCommandv4BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand, SellaNia.Service.v4.AIT2WareneingangsLightServiceCommandv4BaseClient>();
                _container.RegisterType<SellaNia.Service.v4.AIT2WareneingangsLightServiceQueryv4BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                _container.RegisterType<VelviTix.Service.v4.IAIT2WareneingangsLightServiceQuery, SellaNia.Service.v4.AIT2WareneingangsLightServiceQueryv4BaseClient>();
            }
        }
    }
}
