/*
 * Registers the three v2 service clients in a Unity container against one base uri, and all of
 * them share a single status holder. SetupContainer has to run before anything is resolved. Each
 * client is registered as transient, so every resolve yields a new client with its own channel.
 */
using SellaNia.Helper;
using VelviTix.Service.v2;
using BDS.WCF.Serialization;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SellaNia.Service.v2 {
    public class AIT2DataServiceClients {

        private static IUnityContainer _container;
        private static readonly object _containerLock = new object();

        public static void SetContainer(IUnityContainer container) {
            lock (_containerLock) {
                // SetContainer only stores the container and registers nothing.
                _container = container;
            }
        }

        public static void SetupContainer(IUnityContainer container, string uri) {
            lock (_containerLock) {
                _container = container;

                // The holder is registered as a singleton only when it is absent, so one supplied
                // earlier by the caller is kept.
                if (!_container.IsRegistered<IStatusHolder>()) {
                    _container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
                }

                // The uri is fixed at setup time. Calling SetupContainer again with another uri
                // replaces these registrations.
                _container.RegisterType<AIT2ArtikelLightServiceQueryv2BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri),
                    new InjectionProperty("StatusHolder"));

                // This interface mapping has no injection members of its own. Resolving the
                // interface builds the concrete type through the registration above.
                _container.RegisterType<IAIT2ArtikelLightServiceQuery, AIT2ArtikelLightServiceQueryv2BaseClient>();

                _container.RegisterType<AIT2WareneingangsLightServiceCommandv2BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri),
                    new InjectionProperty("StatusHolder"));

                _container.RegisterType<VelviTix.Service.v2.IAIT2WareneingangsLightServiceCommand, AIT2WareneingangsLightServiceCommandv2BaseClient>();

                _container.RegisterType<AIT2WareneingangsLightServiceQueryv2BaseClient>(new TransientLifetimeManager(),
                    new InjectionConstructor(uri),
                    new InjectionProperty("StatusHolder"));

                _container.RegisterType<IAIT2WareneingangsLightServiceQuery, AIT2WareneingangsLightServiceQueryv2BaseClient>();
            }
        }
    }
}
