/*
 * Registers the v5 data service clients in a shared Unity container. SetupContainer stores the
 * container, adds a singleton IStatusHolder unless one is already registered, and registers six
 * client classes that all use the same base uri, each mapped from its service interface.
 * SetContainer only swaps the stored container. Both methods take the same lock, so concurrent
 * calls replace the container one at a time.
 */
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Service.v5;
using Unity;
using Unity.Lifetime;

namespace SellaNia.Service.v5
{
	public class AIT2DataServiceClients
	{
		/// <summary>
		/// Shared by every caller of this class. It holds whichever container was set last, by
		/// either method.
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
			lock (_containerLock)
			{
				_container = container;
				// An existing IStatusHolder registration is kept, so a host can register its own
				// before calling this. Otherwise one StatusHolder instance is shared by every
				// client resolved from this container.
				if (!_container.IsRegistered<IStatusHolder>())
				{
					_container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
				}

				// Each client is transient and built through its constructor that takes one
				// string, given the uri, with its StatusHolder property injected. The interface
				// mapping on the next line resolves through this registration, so each resolve
				// yields a new client that opens its own channel.
				_container.RegisterType<AIT2ApothekenInfoLightServiceQueryv5BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
				_container.RegisterType<IAIT2ApothekenInfoLightServiceQuery, AIT2ApothekenInfoLightServiceQueryv5BaseClient>();

				_container.RegisterType<AIT2ArtikelLightServiceQueryv5BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
				_container.RegisterType<IAIT2ArtikelLightServiceQuery, AIT2ArtikelLightServiceQueryv5BaseClient>();

				_container.RegisterType<AIT2InventurLightServiceCommandv5BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
				_container.RegisterType<IAIT2InventurLightServiceCommand, AIT2InventurLightServiceCommandv5BaseClient>();

				_container.RegisterType<AIT2InventurLightServiceQueryv5BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
				_container.RegisterType<IAIT2InventurLightServiceQuery, AIT2InventurLightServiceQueryv5BaseClient>();

				_container.RegisterType<AIT2WareneingangsLightServiceCommandv5BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
				_container.RegisterType<IAIT2WareneingangsLightServiceCommand, AIT2WareneingangsLightServiceCommandv5BaseClient>();

				_container.RegisterType<AIT2WareneingangsLightServiceQueryv5BaseClient>(new TransientLifetimeManager(), new Unity.Injection.InjectionConstructor(uri), new Unity.Injection.InjectionProperty("StatusHolder"));
				_container.RegisterType<IAIT2WareneingangsLightServiceQuery, AIT2WareneingangsLightServiceQueryv5BaseClient>();
			}

		}
	}
}
