using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v8;
using System;
// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
// ReSharper disable CheckNamespace

namespace SellaNia.Service.v8
{
	/// <summary>
	///     Für nähere Informationen über den Vertrag des Serivce ist die Klasse -&gt;
	///     <see cref="VelviTix.Service.v8.IAIT2ApothekenInfoLightServiceQuery" />
	///     <br />
	///     Diese Klasse enthält die Basis des Clients. Die generierten Client leiten hiervon ab und setzen bei Bedarf den
	///     ClientSeitigen BanWordMapper. <br />
	///     Hier wird der ClientSeitige Datenstrom behandelt.
	/// </summary>

	public partial class AIT2ApothekenInfoLightServiceQueryv8BaseClient : IAIT2ApothekenInfoLightServiceQuery, VelviTix.Service.v7.IAIT2ApothekenInfoLightServiceQuery, VelviTix.Service.v6.IAIT2ApothekenInfoLightServiceQuery, IDisposable
	{
		/// <summary>
		/// Null between Close and the next InitServiceClient, so it is only valid after
		/// InitServiceClient has run.
		/// </summary>
		private IAIT2ApothekenInfoLightServiceQuery _remoteService;
		private readonly Object _lock = new object ();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private IAIT2ApothekenInfoLightServiceQuery RemoteService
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
		/// Set by the container through InjectionProperty. While it is null, GetGeneralInfo skips
		/// the EnsureConnected check.
		/// </summary>
		internal Helper.IStatusHolder StatusHolder { set => _statusHolder = value; }

		/// <summary>
		///     Wird verwendet, wenn IAIT2ApothekenInfoLightServiceQuery.GetGeneralInfo direkt vom Client aufgerufen wird.
		/// </summary>
		/// <returns>
		///     VelviTix.Data.AIT2ApothekenInfoLightPocoV2
		/// </returns>
		public VelviTix.Data.AIT2ApothekenInfoLightPocoV2 GetGeneralInfo ()
		{
			try
			{
				_statusHolder?.EnsureConnected ();

				// The v8 channel is called through the v6 contract interface. This relies on the
				// v8 contract inheriting that operation.
				return ((VelviTix.Service.v6.IAIT2ApothekenInfoLightServiceQuery) RemoteService).GetGeneralInfo ();
			}
			catch (System.ServiceModel.FaultException fe)
			{
				// The type name exists only for a FaultException<ExceptionDetail>. For other
				// faults type is null and the fault is rethrown after reconnecting.
				string type = (fe as System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>)?.Detail?.Type;

				// Compared by full type name as an exact string match. Renaming or moving the
				// exception type breaks this mapping without any error.
				if (type != null && type.Equals (typeof (AIT2OfflineModusException).FullName))
				{
					Close ();
					InitServiceClient ();
					// The channel is rebuilt before throwing, so this instance remains usable for
					// the next call.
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
					// The handler is called only when enabled through the constructor. The wrapped
					// exception is thrown in either case.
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
			catch (System.TimeoutException timeoutEx)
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
		public AIT2ApothekenInfoLightServiceQueryv8BaseClient (string uri) : this (uri, true, true, "v8/IAIT2ApothekenInfoLightServiceQuery")
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="useClientCreationErrorHandler"></param>
		/// <param name="useLostConnectionHandler"></param>
		public AIT2ApothekenInfoLightServiceQueryv8BaseClient (string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this (uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2ApothekenInfoLightServiceQuery")
		{
		}
		/// <summary>
		///     Basis des Clients
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="useClientCreationErrorHandler"></param>
		/// <param name="useLostConnectionHandler"></param>
		/// <param name="serviceAddress"></param>
		protected AIT2ApothekenInfoLightServiceQueryv8BaseClient (string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			//WCF URI
			_uri = uri;
			_serviceAddress = serviceAddress;

			InitServiceClient ();
		}

		/// <summary>
		/// Safe to call repeatedly. It only creates a channel when none exists, under the same lock
		/// as Close.
		/// </summary>
		internal void InitServiceClient ()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					//erstellen
					System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress (_uri + _serviceAddress.ToString ());
					System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding ();
					// 20971520 bytes = 20 * 1024 * 1024 = 20 MiB for the message and all reader
					// quotas. Larger responses fail and end up as an XmlException or
					// CommunicationException.
					binding.MaxReceivedMessageSize = 20971520;
					System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas ();
					quotas.MaxStringContentLength = 20971520;
					quotas.MaxArrayLength = 20971520;
					quotas.MaxBytesPerRead = 20971520;
					quotas.MaxDepth = 20971520;
					quotas.MaxNameTableCharCount = 20971520;
					// Assigned through reflection by property name. A typo would only show up as
					// an exception at runtime.
					binding.GetType ().GetProperty ("ReaderQuotas").SetValue (binding, quotas, null);
					System.ServiceModel.ChannelFactory<IAIT2ApothekenInfoLightServiceQuery> factory = new System.ServiceModel.ChannelFactory<IAIT2ApothekenInfoLightServiceQuery> (binding, address);
					foreach (System.ServiceModel.Description.OperationDescription op in factory.Endpoint.Contract.Operations)
					{
						// Every operation is switched to the Hyperion formatter. Client and server
						// have to agree on it.
						op.Behaviors.Add (new BDS.WCF.Serialization.HyperionFormatterOperationBehavior ());
					}

					_remoteService = factory.CreateChannel ();
					((System.ServiceModel.IContextChannel) _remoteService).OperationTimeout = new TimeSpan (0, 10, 0);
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
						// A faulted channel only allows Abort. If Close fails, the channel is
						// aborted as well.
						if (((System.ServiceModel.ICommunicationObject) _remoteService).State == System.ServiceModel.CommunicationState.Faulted)
						{
							((System.ServiceModel.ICommunicationObject) _remoteService).Abort ();
						}
						else
						{
							((System.ServiceModel.ICommunicationObject) _remoteService).Close ();
						}
					}
					catch (Exception)
					{
						((System.ServiceModel.ICommunicationObject) _remoteService).Abort ();
					}

					// Clearing the field lets InitServiceClient recreate the channel. Dispose goes
					// through this same path.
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
