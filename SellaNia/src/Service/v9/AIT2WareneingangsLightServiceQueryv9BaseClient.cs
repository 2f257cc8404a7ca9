using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v9;
using System;
using System.ServiceModel;
// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
// ReSharper disable PartialTypeWithSinglePart
// ReSharper disable CheckNamespace

namespace SellaNia.Service.v9
{
	/// <summary>
	///     Für nähere Informationen über den Vertrag des Serivce ist die Klasse -&gt;
	///     <see
	///         cref="VelviTix.Service.v9.IAIT2WareneingangsLightServiceQuery" />
	///     <br />
	///     Diese Klasse enthält die Basis des Clients. Die generierten Client leiten hiervon ab und setzen bei Bedarf den
	///     ClientSeitigen BanWordMapper. <br />
	///     Hier wird der ClientSeitige Datenstrom behandelt.
	/// </summary>
	public partial class AIT2WareneingangsLightServiceQueryv9BaseClient : IAIT2WareneingangsLightServiceQuery, VelviTix.Service.v8.IAIT2WareneingangsLightServiceQuery, IDisposable, VelviTix.Service.current.IAIT2WareneingangsLightServiceQuery
	{
		/// <summary>
		/// Channel to the remote service. Null between Close and the next InitServiceClient, so it
		/// is only valid after InitServiceClient has run.
		/// </summary>
		private IAIT2WareneingangsLightServiceQuery _remoteService;
		private readonly Object _lock = new object ();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private IAIT2WareneingangsLightServiceQuery RemoteService
		{
			get
			{
				lock (_lock)
				{
					InitServiceClient();
					return _remoteService;
				}
			}
		}
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		private SellaNia.Helper.IStatusHolder _statusHolder;

		/// <summary>
		/// Write-only so the container can inject it as a property. While it is unset, calls go
		/// straight to the channel without the EnsureConnected check.
		/// </summary>
		internal Helper.IStatusHolder StatusHolder { set => _statusHolder = value; }

		/// <summary>
		///     Wird verwendet, wenn IAIT2WareneingangsLightServiceQuery.GetBestaetigteBestellungen direkt vom Client aufgerufen
		///     wird.
		/// </summary>
		/// <returns>
		///     VelviTix.Data.BestaetigteBestellungenV4
		/// </returns>
		public VelviTix.Data.BestaetigteBestellungenV4 GetBestaetigteBestellungen()
		{
			try
			{
				_statusHolder?.EnsureConnected ();

				// The channel is cast to the v8 contract to make the call. This only works because
				// the v9 contract exposes the v8 operation.
				return ((VelviTix.Service.v8.IAIT2WareneingangsLightServiceQuery) RemoteService).GetBestaetigteBestellungen ();
			}
			catch (System.ServiceModel.FaultException fe)
			{
				// Only a FaultException<ExceptionDetail> carries the server-side exception type
				// name. For any other fault, type stays null and the fault is rethrown as it is.
				string type = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;

				if (type != null && type.Equals (typeof (AIT2OfflineModusException).FullName))
				{
					// Each handler closes the channel and then recreates it before throwing. This
					// way the next call on this instance gets a fresh channel instead of a faulted
					// one.
					Close ();
					InitServiceClient ();
					throw new AIT2OfflineModusException ("Operation is Offline.", fe);
				}

				if (type != null && type.Equals (typeof (AIT2LostWCFRemoteException).FullName))
				{
					Close ();
					InitServiceClient ();
					throw new AIT2RemoteLostWCFRemoteException ("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
				}

				Close ();
				InitServiceClient ();
				// "throw fe" resets the stack trace to this line. The original fault is still
				// passed on to the caller unwrapped.
				throw fe;
			}
			catch (System.ServiceModel.ServerTooBusyException ex)
			{
				Close ();
				InitServiceClient ();
				throw new AIT2DataServiceConfigurationException (ConfigurationWrongInternal, ex);
			}
			catch (System.ServiceModel.CommunicationException commEx)
			{
				Close ();
				InitServiceClient ();
				if (_useLostConnectionHandler)
				{
					// The lost-connection handler runs only after the channel has been rebuilt,
					// and then the wrapped exception is still thrown.
					ServiceClientConfig.LostConnectionHandler (commEx);
				}

				throw new AIT2LostWCFRemoteException (LostInternal, commEx);
			}
			catch (System.Net.WebException webEx)
			{
				Close ();
				InitServiceClient ();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler (webEx);
				}

				throw new AIT2LostWCFRemoteException (LostInternal, webEx);
			}
			catch (TimeoutException timeoutEx)
			{
				Close ();
				InitServiceClient ();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler (timeoutEx);
				}

				throw new AIT2LostWCFRemoteException (LostInternal, timeoutEx);
			}
			catch (System.Xml.XmlException ex)
			{
				Close ();
				InitServiceClient ();
				throw new AIT2DataServiceConfigurationException (ConfigurationWrongInternal, ex);
			}
		}

		/// <summary>
		///     Empfohlene Verwendung. Die Basis des Client wird konfiguriert. <br />
		///     Alle später aufrufe verwenden die übergebene WCf-Adresse. <br />
		///     Hinweis: Allerdings wird die Version der Wcf-Adresse vom Client angehängt.
		/// </summary>
		/// <param name="uri">
		///     Beispiel:
		///     <code>string uri = "http://localhost:8080/AIT2/";</code>
		/// </param>
		public AIT2WareneingangsLightServiceQueryv9BaseClient (string uri) : this (uri, true, true, "v9/IAIT2WareneingangsLightServiceQuery")
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="useClientCreationErrorHandler"></param>
		/// <param name="useLostConnectionHandler"></param>
		public AIT2WareneingangsLightServiceQueryv9BaseClient (string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this (uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2WareneingangsLightServiceQuery")
		{
		}

		/// <summary>
		///     Basis des Clients
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="useClientCreationErrorHandler"></param>
		/// <param name="useLostConnectionHandler"></param>
		/// <param name="serviceAddress"></param>
		protected AIT2WareneingangsLightServiceQueryv9BaseClient (string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			//WCF URI
			_uri = uri;
			_serviceAddress = serviceAddress;

			InitServiceClient ();
		}

		/// <summary>
		/// Builds the channel only when none exists, so calling this twice in a row is harmless.
		/// The lock keeps concurrent Close and Init calls from interleaving.
		/// </summary>
		internal void InitServiceClient ()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					//erstellen
					EndpointAddress address = new EndpointAddress (_uri + _serviceAddress.ToString ());
					BasicHttpBinding binding = new BasicHttpBinding ();
					// 20971520 = 20 * 1024 * 1024, i.e. 20 MiB. The same limit is used for the
					// message size and every reader quota, including MaxDepth.
					binding.MaxReceivedMessageSize = 20971520;
					System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas ();
					quotas.MaxStringContentLength = 20971520;
					quotas.MaxArrayLength = 20971520;
					quotas.MaxBytesPerRead = 20971520;
					quotas.MaxDepth = 20971520;
					quotas.MaxNameTableCharCount = 20971520;
					// The quotas are assigned through reflection by the property name
					// "ReaderQuotas". Renaming that property would only fail at runtime.
					binding.GetType ().GetProperty ("ReaderQuotas").SetValue (binding, quotas, null);
					ChannelFactory<IAIT2WareneingangsLightServiceQuery> factory = new ChannelFactory<IAIT2WareneingangsLightServiceQuery> (binding, address);
					foreach (System.ServiceModel.Description.OperationDescription op in factory.Endpoint.Contract.Operations)
					{
						// Every contract operation gets the Hyperion formatter, so the server must
						// use the same serializer.
						op.Behaviors.Add (new BDS.WCF.Serialization.HyperionFormatterOperationBehavior ());
					}

					// 10-minute operation timeout. When it runs out, a TimeoutException reaches
					// the call handlers as a lost connection.
					_remoteService = factory.CreateChannel ();
					((IContextChannel) _remoteService).OperationTimeout = new TimeSpan (0, 10, 0);
				}
			}
		}

		internal void Close ()
		{
			lock (_lock)
			{
				if (_remoteService != null)
				{
					try
					{
						// A faulted channel cannot be closed gracefully, so it is aborted. If
						// Close itself throws, the channel is aborted as well, so Close never
						// leaves an open channel behind.
						if (((ICommunicationObject) _remoteService).State == CommunicationState.Faulted)
						{
							((ICommunicationObject) _remoteService).Abort ();
						}
						else
						{
							((ICommunicationObject) _remoteService).Close ();
						}
					}
					catch (Exception)
					{
						((ICommunicationObject) _remoteService).Abort ();
					}

					// Setting this to null is what lets InitServiceClient build a new channel.
					_remoteService = null;
				}
			}
		}

		/// <summary>
		///     WCf_Ressourcen Freigeben
		/// </summary>
		public void Dispose () => Close ();
	}
}
