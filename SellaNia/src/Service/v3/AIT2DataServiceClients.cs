/*
 * Registers six WCF client classes in a Unity container and keeps that container in a static
 * field. SetupContainer stores the container and adds a singleton StatusHolder for IStatusHolder
 * unless one is already registered. It then registers each client class as transient, with the
 * service base uri as its constructor argument and its StatusHolder property injected, and maps
 * the matching service interface onto that class. SetContainer only replaces the stored reference,
 * and both methods take the same static lock.
 */
using SellaNia.Helper;
using SellaNia.Service.v3;
using VelviTix.Service.v3;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SellaNia.Service.v3
{
  public class AIT2DataServiceClients
  {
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
        // Checking first keeps an IStatusHolder that the caller registered earlier, and a repeated
        // SetupContainer call does not replace it.
        if (!_container.IsRegistered<IStatusHolder>())
        {
          _container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
        }

        // Transient means each resolve builds a new client with its own channel. The StatusHolder
        // property is filled from the container, so with the registration above all clients share
        // one StatusHolder.
        _container.RegisterType<AIT2ApothekenInfoLightServiceQueryv3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
        // The interface registration is only a mapping, so resolving the interface builds the
        // class through the registration just above it, with the same uri and property injection.
        _container.RegisterType<IAIT2ApothekenInfoLightServiceQuery, AIT2ApothekenInfoLightServiceQueryv3BaseClient>();
        _container.RegisterType<AIT2ArtikelLightServiceQueryv3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
        _container.RegisterType<IAIT2ArtikelLightServiceQuery, AIT2ArtikelLightServiceQueryv3BaseClient>();
        _container.RegisterType<AIT2InventurLightServiceCommandv3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
        _container.RegisterType<IAIT2InventurLightServiceCommand, AIT2InventurLightServiceCommandv3BaseClient>();
        _container.RegisterType<AIT2InventurLightServiceQueryv3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
        _container.RegisterType<IAIT2InventurLightServiceQuery, AIT2InventurLightServiceQueryv3BaseClient>();
        _container.RegisterType<AIT2WareneingangsLightServiceCommandv3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
        _container.RegisterType<IAIT2WareneingangsLightServiceCommand, AIT2WareneingangsLightServiceCommandv3BaseClient>();
        _container.RegisterType<AIT2WareneingangsLightServiceQueryv3BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
        _container.RegisterType<IAIT2WareneingangsLightServiceQuery, AIT2WareneingangsLightServiceQueryv3BaseClient>();
      }
    }

    /// <summary>
    /// Shared by both setters, so swapping the container cannot interleave with a batch of
    /// registrations.
    /// </summary>
    private static readonly object _containerLock = new object();
  }
}
