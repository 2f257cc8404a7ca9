/*
 * Registers the v8 data-service clients in a Unity container, so that resolving a v8 service
 * interface yields a client bound to the given base uri. SetupContainer stores the container and
 * adds a shared IStatusHolder unless one is already registered. It then registers each client type
 * with its uri constructor and StatusHolder property injection, and maps the matching v8 interface
 * to it. SetContainer only stores the container and registers nothing. Both methods write the
 * static field under one lock.
 */
using System.Diagnostics.CodeAnalysis;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SellaNia.Service.v8
{
    /// <summary>
    /// Unity Registration for service v8.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SellaNiaBaseTypeFlag(SellaNiaBaseType.NotAccessible)]
    public class AIT2DataServiceClients
    {
        /// <summary>
        /// Static, so the container last passed to either method replaces any earlier one for the
        /// whole process.
        /// </summary>
        private static IUnityContainer _container;

        private static readonly object _containerLock = new object();

        public static void SetContainer(IUnityContainer container)
        {
            lock (_containerLock)
            {
                _container = container;
            }
        }

        public static void SetupContainer(IUnityContainer container, string uri)
        {
            // The lock is held across all registrations, so two concurrent setups cannot
            // interleave their field writes and registrations.
            lock (_containerLock)
            {
                _container = container;
                // An IStatusHolder registered before setup is kept. Otherwise one StatusHolder
                // singleton is added, and every client resolved from this container shares it.
                if (!container.IsRegistered<Helper.IStatusHolder>())
                {
                    container.RegisterType<Helper.IStatusHolder, Helper.StatusHolder>(new SingletonLifetimeManager());
                }
                // Transient, so each resolve builds a new client with its own channel.
                // InjectionConstructor(uri) selects the one-string constructor, which turns both
                // handler flags on. InjectionProperty then sets StatusHolder from the container.
                container.RegisterType<AIT2ApothekenInfoLightServiceQueryv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                // Resolving the interface is forwarded to the concrete registration just above, so
                // it gets the same constructor and property injection.
                container.RegisterType<VelviTix.Service.v8.IAIT2ApothekenInfoLightServiceQuery, AIT2ApothekenInfoLightServiceQueryv8BaseClient>();
                // Each remaining client type repeats the same pair: a concrete registration with
                // uri and StatusHolder, then the mapping from its v8 interface.
                container.RegisterType<AIT2ArtikelLightServiceCommandv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2ArtikelLightServiceCommand, AIT2ArtikelLightServiceCommandv8BaseClient>();
                container.RegisterType<AIT2ArtikelLightServiceQueryv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery, AIT2ArtikelLightServiceQueryv8BaseClient>();
                container.RegisterType<AIT2InventurLightServiceCommandv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2InventurLightServiceCommand, AIT2InventurLightServiceCommandv8BaseClient>();
                container.RegisterType<AIT2InventurLightServiceQueryv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2InventurLightServiceQuery, AIT2InventurLightServiceQueryv8BaseClient>();
                container.RegisterType<AIT2LagerortLightServiceCommandv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2LagerortLightServiceCommand, AIT2LagerortLightServiceCommandv8BaseClient>();
                container.RegisterType<AIT2LagerortLightServiceQueryv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2LagerortLightServiceQuery, AIT2LagerortLightServiceQueryv8BaseClient>();
                container.RegisterType<AIT2UserLightServiceQueryv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2UserLightServiceQuery, AIT2UserLightServiceQueryv8BaseClient>();
                container.RegisterType<AIT2WareneingangsLightServiceCommandv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2WareneingangsLightServiceCommand, AIT2WareneingangsLightServiceCommandv8BaseClient>();
                container.RegisterType<AIT2WareneingangsLightServiceQueryv8BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
                container.RegisterType<VelviTix.Service.v8.IAIT2WareneingangsLightServiceQuery, AIT2WareneingangsLightServiceQueryv8BaseClient>();
            }
        }
    }
}
