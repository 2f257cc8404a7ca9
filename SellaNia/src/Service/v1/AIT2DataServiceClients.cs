/*
 * Registers three v1 service clients and one status holder in a Unity container, all with the same
 * base uri. Each client is first registered as its concrete type, with the uri constructor and
 * StatusHolder injection. Its interface is then mapped onto that registration. Resolving either
 * the interface or the concrete type therefore gives a new client wired to the shared status
 * holder.
 */
using SellaNia.Helper;
using VelviTix.Service.v1;
using System.ServiceModel;
using Unity;

namespace SellaNia.Service.v1
{
    public class AIT2DataServiceClients
    {
        /// <summary>
        /// Orders the writes in SetContainer and SetupContainer; calls made on the container
        /// outside these methods are not covered.
        /// </summary>
        private static readonly object _containerLock = new object();
        private static IUnityContainer _container;

        public static void SetContainer(IUnityContainer container)
        {
            lock (_containerLock)
            {
                _container = container;
            }
        }

        public static void SetupContainer(IUnityContainer container, string uri)
        {

            lock (_containerLock)
            {
                _container = container;

                // An IStatusHolder registered earlier is kept; otherwise one StatusHolder instance
                // serves every client resolved from this container.
                if (!_container.IsRegistered<IStatusHolder>())
                {
                    _container.RegisterType<IStatusHolder, StatusHolder>(new Unity.Lifetime.SingletonLifetimeManager());
                }
                // Transient: each resolve runs the uri constructor, which builds a channel at
                // once, and disposing the client falls to the code that resolved it.
                _container.RegisterType<AIT2ArtikelLightServiceQueryv1BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), 
                    new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder")
                );
                // Maps the interface onto the registration above, so resolving the interface also
                // gets the uri and the StatusHolder injection.
                _container.RegisterType<IAIT2ArtikelLightServiceQuery, AIT2ArtikelLightServiceQueryv1BaseClient>();

                _container.RegisterType<AIT2WareneingangsLightServiceCommandv1BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), 
                    new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder")
                );
                _container.RegisterType<IAIT2WareneingangsLightServiceCommand, AIT2WareneingangsLightServiceCommandv1BaseClient>();

                _container.RegisterType<AIT2WareneingangsLightServiceQueryv1BaseClient>(new Unity.Lifetime.TransientLifetimeManager(), 
                    new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder")
                );
                _container.RegisterType<IAIT2WareneingangsLightServiceQuery, AIT2WareneingangsLightServiceQueryv1BaseClient>();
            }
        }

    }

}
