/*
 * Keeps one static Unity container and fills it with the v6 service clients, each bound to a
 * single base URI. SetupContainer registers a shared singleton status holder unless one already
 * exists. It then registers every client class as transient, with its one-string constructor and
 * StatusHolder property injection, and maps each v6 contract interface to its client class. Both
 * setters take _containerLock so concurrent setup calls do not interleave.
 */
using Unity;
using Unity.Lifetime;
using Unity.Injection;
using SellaNia.Helper;
using Data=VelviTix.Data;

namespace SellaNia.Service.v6
{
	public class AIT2DataServiceClients
	{
		/// <summary>
		/// Replaced, not merged, by each SetContainer or SetupContainer call.
		/// </summary>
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
				// A status holder registered earlier by the caller is kept, so every client built
				// from this container shares whichever one is registered.
				if (!_container.IsRegistered<IStatusHolder>()) 
				{
					_container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
				}
				// Transient means each resolve creates a new client instance;
				// InjectionConstructor(uri) selects the single-string constructor, and
				// InjectionProperty then sets StatusHolder on it.
				_container.RegisterType<Service.v6.AIT2ApothekenInfoLightServiceQueryv6BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
				// Resolving the interface is redirected to the class registration above, so the
				// interface gets the same uri and status holder.
				_container.RegisterType<VelviTix.Service.v6.IAIT2ApothekenInfoLightServiceQuery, Service.v6.AIT2ApothekenInfoLightServiceQueryv6BaseClient>();
				_container.RegisterType<Service.v6.AIT2ArtikelLightServiceCommandv6BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v6.IAIT2ArtikelLightServiceCommand, Service.v6.AIT2ArtikelLightServiceCommandv6BaseClient>();
				_container.RegisterType<Service.v6.AIT2ArtikelLightServiceQueryv6BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v6.IAIT2ArtikelLightServiceQuery, Service.v6.AIT2ArtikelLightServiceQueryv6BaseClient>();
				_container.RegisterType<Service.v6.AIT2InventurLightServiceCommandv6BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v6.IAIT2InventurLightServiceCommand, Service.v6.AIT2InventurLightServiceCommandv6BaseClient>();
				_container.RegisterType<Service.v6.AIT2InventurLightServiceQueryv6BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v6.IAIT2InventurLightServiceQuery, Service.v6.AIT2InventurLightServiceQueryv6BaseClient>();
				_container.RegisterType<Service.v6.AIT2UserLightServiceQueryv6BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v6.IAIT2UserLightServiceQuery, Service.v6.AIT2UserLightServiceQueryv6BaseClient>();
				_container.RegisterType<Service.v6.AIT2WareneingangsLightServiceCommandv6BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v6.IAIT2WareneingangsLightServiceCommand, Service.v6.AIT2WareneingangsLightServiceCommandv6BaseClient>();
				_container.RegisterType<Service.v6.AIT2WareneingangsLightServiceQueryv6BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri), new InjectionProperty("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v6.IAIT2WareneingangsLightServiceQuery, Service.v6.AIT2WareneingangsLightServiceQueryv6BaseClient>();
			}
		}
		
		/// <summary>
		/// Static field initializers run before either static method can execute, so the lock
		/// exists although it is declared after its uses.
		/// </summary>
		private static readonly object _containerLock = new object();
		
	}
}
