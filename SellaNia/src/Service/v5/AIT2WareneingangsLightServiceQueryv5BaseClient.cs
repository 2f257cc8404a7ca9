/*
 * Wraps a WCF channel to the v5 Wareneingangs query service and exposes one query,
 * GetBestaetigteBestellungen. As in the other clients, each call optionally runs EnsureConnected,
 * reads the channel through the lock-guarded RemoteService, and on failure closes and rebuilds the
 * channel before throwing a translated exception. The channel is created in the constructor,
 * replaced after every caught failure, and released by Dispose.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v3;
using VelviTix.Service.v5;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v5
{
	public class AIT2WareneingangsLightServiceQueryv5BaseClient : VelviTix.Service.v5.IAIT2WareneingangsLightServiceQuery, VelviTix.Service.v4.IAIT2WareneingangsLightServiceQuery, VelviTix.Service.v3.IAIT2WareneingangsLightServiceQuery, VelviTix.Service.v2.IAIT2WareneingangsLightServiceQuery, IDisposable
	{
		/// <summary>
		/// Null only between Close and the next InitServiceClient, and guarded by _lock.
		/// </summary>
		private VelviTix.Service.v5.IAIT2WareneingangsLightServiceQuery _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		private IStatusHolder _statusHolder;

		internal IStatusHolder StatusHolder
		{
			// Set by the container. A null value disables the connection check.
			set => _statusHolder = value;
		}

		public BestaetigteBestellungenV2 GetBestaetigteBestellungen()
		{
			try
			{
				if (_statusHolder != null)
				{
					// An exception from this check is caught and translated like a failure of the
					// remote call.
					_statusHolder.EnsureConnected();
				}
				// The v5 channel is cast to the v2 interface to reach this operation.
				return ((VelviTix.Service.v2.IAIT2WareneingangsLightServiceQuery)RemoteService).GetBestaetigteBestellungen();
			}
			catch (FaultException f)
			{
				// Without an ExceptionDetail the type is null, and the fault ends at the plain
				// rethrow.
				string exceptiontype = (f as FaultException<ExceptionDetail>)?.Detail?.Type;

				// Compares the reported full type name with local exception classes, so the names
				// must match exactly on both sides.
				if (exceptiontype != null && exceptiontype.Equals(typeof(AIT2OfflineModusException).FullName))
				{
					Close();
					InitServiceClient();
					throw new AIT2OfflineModusException("Operation is Offline.", f);
				}

				if (exceptiontype != null && exceptiontype.Equals(typeof(AIT2LostWCFRemoteException).FullName))
				{
					Close();
					InitServiceClient();
					throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
				}

				// Unmatched faults are rethrown as they are, after the reset.
				Close();
				InitServiceClient();
				throw f;
			}
			catch (ServerTooBusyException e)
			{
				// Must stay above the CommunicationException catch, which is the base type of
				// ServerTooBusyException.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", e);
			}
			catch (CommunicationException e)
			{
				Close();
				InitServiceClient();
				// Called only when enabled, and only after the channel has been rebuilt.
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(e);
				}

				throw new AIT2LostWCFRemoteException("", e);
			}
			catch (WebException e)
			{
				Close();
				InitServiceClient();

				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(e);
				}

				throw new AIT2LostWCFRemoteException("", e);
			}
			catch (TimeoutException e)
			{
				// A TimeoutException is separate from CommunicationException, yet it is mapped to
				// the same lost-connection exception.
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(e);
				}
				throw new AIT2LostWCFRemoteException("", e);
			}
			catch (XmlException e)
			{
				// An XML error is mapped to a configuration exception.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", e);
			}
		}

		/// <summary>
		/// Default constructor: both handlers on, with the fixed v5 Wareneingangs query path.
		/// </summary>
		public AIT2WareneingangsLightServiceQueryv5BaseClient(string uri) : this(uri, true, true, "v5/IAIT2WareneingangsLightServiceQuery")
		{
		}

		public AIT2WareneingangsLightServiceQueryv5BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IAIT2WareneingangsLightServiceQuery")
		{
		}

		private readonly object _lock = new object();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private VelviTix.Service.v5.IAIT2WareneingangsLightServiceQuery RemoteService
		{
			get
			{
				lock (_lock)
				{
					// Reentrant locking lets InitServiceClient take _lock again here.
					InitServiceClient();
					return _remoteService;
				}
			}
		}

		protected AIT2WareneingangsLightServiceQueryv5BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			// Builds the channel right away, so a bad uri fails during construction.
			InitServiceClient();
		}

		internal void InitServiceClient()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					// Plain concatenation with no separator, so uri must end with one.
					EndpointAddress endpointAddress =
						new EndpointAddress(_uri + _serviceAddress.ToString());
					BasicHttpBinding binding = new BasicHttpBinding();
					// 20971520 is 20 × 1024 × 1024, the limit used for the message size and all
					// quotas.
					binding.MaxReceivedMessageSize = 20971520;

					var quotas = new XmlDictionaryReaderQuotas() { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);

					ChannelFactory<VelviTix.Service.v5.IAIT2WareneingangsLightServiceQuery>
						channel =
							new ChannelFactory<VelviTix.Service.v5.IAIT2WareneingangsLightServiceQuery>(
								binding, endpointAddress);

					foreach (var desc in channel.Endpoint.Contract.Operations)
					{
						// Every operation gets the Hyperion formatter behavior before
						// CreateChannel opens the factory.
						desc.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

					// The operation timeout is 10 minutes per call.
					_remoteService = channel.CreateChannel();
					((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}

		internal void Close()
		{
			lock (_lock)
			{
				if (_remoteService != null)
				{
					try
					{
						// Aborts a faulted channel, because Close would throw on it. A failing
						// Close is followed by Abort.
						if (((ICommunicationObject)_remoteService).State == CommunicationState.Faulted)
						{
							((ICommunicationObject)_remoteService).Abort();
						}
						else
						{
							((ICommunicationObject)_remoteService).Close();
						}
					}
					catch (Exception)
					{
						((ICommunicationObject)_remoteService).Abort();
					}

					// The next InitServiceClient sees null and builds a new channel.
					_remoteService = null;
				}
			}
		}

		public void Dispose()
		{
			// Dispose just closes the channel. Any later call reopens it.
			Close();
		}
	}
}
