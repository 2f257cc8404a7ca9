/*
 * Registers the v1 status client and a shared status holder in a Unity container, and keeps that
 * container in a static field guarded by one lock.
 */
using SellaNia.Helper;
using VelviTix.StatusService.v1;
using System;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SellaNia.StatusService.v1
{
    public class AIT2DataServiceClients
    {
        public AIT2DataServiceClients()
        {
        }

        private static readonly Object _containerLock = new object();
        private static IUnityContainer _container;

        public static void SetContainer(IUnityContainer container)
        {
            lock (_containerLock)
            {
                _container = container;
            }
        }


        public static void SetupContainer(IUnityContainer container, string uri,
            bool withCurrentMapping)
        {
            lock (_containerLock)
            {
                _container = container;

                // An existing IStatusHolder registration is kept; otherwise the container shares
                // one StatusHolder instance.
                if (!_container.IsRegistered<IStatusHolder>())
                    _container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());


                // Each resolve gets a new client built by its one-string constructor with this
                // uri, and so a new channel. The interface mappings below resolve through this
                // registration.
                _container.RegisterType(typeof(AIT2StatusLightServicev1BaseClient),
                    new TransientLifetimeManager(),
                    new InjectionConstructor(uri));
                _container.RegisterType<IAIT2StatusLightService,
                    AIT2StatusLightServicev1BaseClient>();

                if (withCurrentMapping)
                    _container.RegisterType<VelviTix.StatusService.current.IAIT2StatusLightService,
                        AIT2StatusLightServicev1BaseClient>();

            }
        }
    }
}
