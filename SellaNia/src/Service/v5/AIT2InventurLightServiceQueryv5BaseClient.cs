/*
 * Wraps a WCF channel to the v5 Inventur query service and exposes two query calls. Each call
 * first runs the injected status holder's EnsureConnected, then calls through RemoteService, which
 * recreates the channel under a lock when it is missing. On every caught failure the channel is
 * closed and rebuilt before an exception is thrown, so the object stays usable for the next call.
 * Faults and transport errors are translated into the program's own exception types. Close,
 * InitServiceClient and RemoteService share _lock and the _remoteService field.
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
	public class AIT2InventurLightServiceQueryv5BaseClient : VelviTix.Service.v5.IAIT2InventurLightServiceQuery, VelviTix.Service.v3.IAIT2InventurLightServiceQuery, IDisposable
	{
		/// <summary>
		/// Null between a Close and the next InitServiceClient. It is only read or written while
		/// _lock is held.
		/// </summary>
		private VelviTix.Service.v5.IAIT2InventurLightServiceQuery _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		private IStatusHolder _statusHolder;

		/// <summary>
		/// Write-only, and filled by the container. When it is left null, calls skip the connection
		/// check.
		/// </summary>
		internal IStatusHolder StatusHolder
		{
			set => _statusHolder = value;
		}

		public PermInventurenLightPocoV2 GetPermanenteInventuren()
		{
			try
			{
				if (_statusHolder != null)
				{
					// This runs inside the try, so an exception from the check is translated by
					// the same catches as one from the remote call.
					_statusHolder.EnsureConnected();
				}
				return RemoteService.GetPermanenteInventuren();
			}
			catch (FaultException f)
			{
				// The type is null unless the fault carries an ExceptionDetail. A null type skips
				// both name checks below and ends at the plain rethrow.
				string exceptiontype = (f as FaultException<ExceptionDetail>)?.Detail?.Type;

				// Matching compares the full type name reported by the service, so the exception
				// class must keep the same namespace and name on both sides.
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

				// Any other fault is rethrown unchanged, after the channel has been replaced.
				Close();
				InitServiceClient();
				throw f;
			}
			catch (ServerTooBusyException e)
			{
				// This catch must stay ahead of the CommunicationException catch, because
				// ServerTooBusyException derives from CommunicationException. FaultException also
				// derives from it and is caught even earlier.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", e);
			}
			catch (CommunicationException e)
			{
				Close();
				InitServiceClient();
				// The handler runs only after the channel has been replaced, and only when it is
				// enabled. The one-argument constructor enables it.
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
				// TimeoutException is not a CommunicationException, so it needs its own catch. It
				// gets the same lost-connection treatment.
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
				// An XML parse failure is reported as a configuration error, not as a lost
				// connection.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", e);
			}
		}

		public int GetInvGebuchtFor(int artikelTypNr, DateTime utcInventurStart)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				// The v5 channel is cast to the v3 interface to reach this operation. Failures are
				// mapped exactly as in GetPermanenteInventuren.
				return ((VelviTix.Service.v3.IAIT2InventurLightServiceQuery)RemoteService).GetInvGebuchtFor(artikelTypNr, utcInventurStart);
			}
			catch (FaultException f)
			{
				string exceptiontype = (f as FaultException<ExceptionDetail>)?.Detail?.Type;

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

				Close();
				InitServiceClient();
				throw f;
			}
			catch (ServerTooBusyException e)
			{
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", e);
			}
			catch (CommunicationException e)
			{
				Close();
				InitServiceClient();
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
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", e);
			}
		}

		/// <summary>
		/// Turns both handler flags on and fixes the path to the v5 Inventur query endpoint.
		/// </summary>
		public AIT2InventurLightServiceQueryv5BaseClient(string uri) : this(uri, true, true, "v5/IAIT2InventurLightServiceQuery")
		{
		}

		public AIT2InventurLightServiceQueryv5BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IAIT2InventurLightServiceQuery")
		{
		}

		private readonly object _lock = new object();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private VelviTix.Service.v5.IAIT2InventurLightServiceQuery RemoteService
		{
			get
			{
				lock (_lock)
				{
					// Monitor locks are reentrant, so InitServiceClient can take _lock again while
					// it is already held here.
					InitServiceClient();
					return _remoteService;
				}
			}
		}

		protected AIT2InventurLightServiceQueryv5BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			// The channel is built eagerly, so a malformed uri makes the constructor throw.
			InitServiceClient();
		}

		internal void InitServiceClient()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					// The uri and the service path are joined with no separator, so uri must
					// already end with one.
					EndpointAddress endpointAddress =
						new EndpointAddress(_uri + _serviceAddress.ToString());
					BasicHttpBinding binding = new BasicHttpBinding();
					// 20971520 is 20 × 1024 × 1024. The message size and every reader quota below
					// are capped at that number of bytes or items.
					binding.MaxReceivedMessageSize = 20971520;

					var quotas = new XmlDictionaryReaderQuotas() { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };
					// ReaderQuotas is assigned through reflection, by property name, rather than
					// through a direct property assignment.
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);

					ChannelFactory<VelviTix.Service.v5.IAIT2InventurLightServiceQuery>
						channel =
							new ChannelFactory<VelviTix.Service.v5.IAIT2InventurLightServiceQuery>(
								binding, endpointAddress);

					foreach (var desc in channel.Endpoint.Contract.Operations)
					{
						// Every operation of the contract gets the Hyperion formatter behavior.
						// The behaviors are added before CreateChannel, which opens the factory
						// with them in place.
						desc.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

					// Each call may run up to 10 minutes (TimeSpan of 0 h, 10 min, 0 s) before it
					// fails with a TimeoutException.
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
						// A faulted channel is aborted, because Close would throw on it. If a
						// normal Close throws, the catch aborts the channel instead.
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

					// Clearing the field is what makes the next InitServiceClient or RemoteService
					// build a fresh channel.
					_remoteService = null;
				}
			}
		}

		public void Dispose()
		{
			// Only closes the channel. A later call through RemoteService would open a new one.
			Close();
		}
	}
}
