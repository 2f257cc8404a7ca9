/*
 * Keeps one process-wide Unity container and fills it with the v9 data service clients.
 * SetupContainer first makes sure a single shared status holder is registered. For each service it
 * then registers the concrete v9 client as transient, with the base address and status holder
 * injected, and maps the v9 contract interface, and optionally the current one, onto it. Both
 * setters replace the static container under the same lock, so a setup run cannot interleave with
 * a swap of the container.
 */
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SellaNia.Service.v9
{
	public class AIT2DataServiceClients
	{
		/// <summary>
		/// Guards every write to _container and is shared by SetContainer and SetupContainer.
		/// </summary>
		private static readonly object _containerLock = new object ();
		/// <summary>
		/// Static, so one container serves the whole process, and the last call to either setter
		/// wins.
		/// </summary>
		private static IUnityContainer _container;

		/// <summary>
		/// Replaces the container without registering anything, so the caller must provide all
		/// registrations.
		/// </summary>
		public static void SetContainer (IUnityContainer container)
		{
			lock (_containerLock)
			{
				_container = container;
			}
		}

		public static void SetupContainer (IUnityContainer container, string uri, bool withCurrentMapping)
		{
			lock (_containerLock)
			{
				_container = container;
				// Keeps any earlier status-holder registration in the container instead of
				// overwriting it.
				if (!_container.IsRegistered<Helper.IStatusHolder> ())
				{
					// Singleton lifetime gives every client resolved from this container the same
					// status holder instance, so they all share one connection status.
					_container.RegisterType<Helper.IStatusHolder, SellaNia.Helper.StatusHolder> (new SingletonLifetimeManager ());
				}

				// Transient means each resolve builds a new client that opens its own channel.
				// InjectionConstructor(uri) selects the constructor taking a single string, and
				// InjectionProperty asks Unity to set StatusHolder from the registration above.
				_container.RegisterType<AIT2ApothekenInfoLightServiceQueryv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				// Maps the v9 contract onto the concrete client, so resolving the interface builds
				// the client configured on the line above.
				_container.RegisterType<VelviTix.Service.v9.IAIT2ApothekenInfoLightServiceQuery, AIT2ApothekenInfoLightServiceQueryv9BaseClient> ();
				// When withCurrentMapping is false, only the v9 interfaces are registered here and
				// the current interfaces are left untouched.
				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2ApothekenInfoLightServiceQuery, AIT2ApothekenInfoLightServiceQueryv9BaseClient> ();
				}

				// The same three steps repeat for every service that follows: a transient concrete
				// registration, the v9 mapping, and the optional current mapping.
				_container.RegisterType<AIT2ArtikelLightServiceCommandv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2ArtikelLightServiceCommand, AIT2ArtikelLightServiceCommandv9BaseClient> ();
				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2ArtikelLightServiceCommand, AIT2ArtikelLightServiceCommandv9BaseClient> ();
				}

				_container.RegisterType<AIT2ArtikelLightServiceQueryv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2ArtikelLightServiceQuery, AIT2ArtikelLightServiceQueryv9BaseClient> ();
				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2ArtikelLightServiceQuery, AIT2ArtikelLightServiceQueryv9BaseClient> ();
				}

				_container.RegisterType<AIT2InventurLightServiceCommandv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2InventurLightServiceCommand, AIT2InventurLightServiceCommandv9BaseClient> ();
				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2InventurLightServiceCommand, AIT2InventurLightServiceCommandv9BaseClient> ();
				}

				_container.RegisterType<AIT2InventurLightServiceQueryv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2InventurLightServiceQuery, AIT2InventurLightServiceQueryv9BaseClient> ();
				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2InventurLightServiceQuery, AIT2InventurLightServiceQueryv9BaseClient> ();
				}

				_container.RegisterType<AIT2LagerortLightServiceCommandv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2LagerortLightServiceCommand, AIT2LagerortLightServiceCommandv9BaseClient> ();
				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2LagerortLightServiceCommand, AIT2LagerortLightServiceCommandv9BaseClient> ();
				}

				_container.RegisterType<AIT2LagerortLightServiceQueryv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2LagerortLightServiceQuery, AIT2LagerortLightServiceQueryv9BaseClient> ();
				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2LagerortLightServiceQuery, AIT2LagerortLightServiceQueryv9BaseClient> ();
				}


				_container.RegisterType<AIT2UserLightServiceQueryv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2UserLightServiceQuery, AIT2UserLightServiceQueryv9BaseClient> ();
				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2UserLightServiceQuery, AIT2UserLightServiceQueryv9BaseClient> ();
				}

				_container.RegisterType<AIT2WareneingangsLightServiceCommandv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2WareneingangsLightServiceCommand, AIT2WareneingangsLightServiceCommandv9BaseClient> ();

				if (withCurrentMapping)
				{
					_container.RegisterType<VelviTix.Service.current.IAIT2WareneingangsLightServiceCommand, AIT2WareneingangsLightServiceCommandv9BaseClient> ();
				}

				_container.RegisterType<AIT2WareneingangsLightServiceQueryv9BaseClient> (new TransientLifetimeManager (), new InjectionConstructor (uri), new InjectionProperty ("StatusHolder"));
				_container.RegisterType<VelviTix.Service.v9.IAIT2WareneingangsLightServiceQuery, AIT2WareneingangsLightServiceQueryv9BaseClient> ();
				if (withCurrentMapping)
				{
					// Points at the same concrete registration as the v9 mapping, so resolving
					// either interface yields a newly built client each time.
					_container.RegisterType<VelviTix.Service.current.IAIT2WareneingangsLightServiceQuery, AIT2WareneingangsLightServiceQueryv9BaseClient> ();
				}
			}
		}
	}
}
