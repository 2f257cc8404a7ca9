/*
 * Wraps a WCF channel to the v5 Wareneingangs command service and sends one create command through
 * it. The flow matches the Inventur query client: an optional EnsureConnected, a call through the
 * lock-guarded RemoteService, and a channel reset with exception translation on failure. The
 * difference is three typed faults. Their detail exceptions are rethrown directly, without the
 * channel being closed or rebuilt.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;
using AIT2.Poco.Light;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v3;
using VelviTix.Service.v4;
using VelviTix.Service.v5;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v5
{
	public class AIT2WareneingangsLightServiceCommandv5BaseClient : VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand, IDisposable
	{
		/// <summary>
		/// Null after Close until the next InitServiceClient. It is touched only while _lock is
		/// held.
		/// </summary>
		private VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		private readonly bool _useLostConnectionHandler;
		private IStatusHolder _statusHolder;

		internal IStatusHolder StatusHolder
		{
			// Filled by the container. When it stays null, the connection check is skipped.
			set => _statusHolder = value;
		}

		public void CreateWareneingang(AIT2WareneingangLightPoco wareneingang)
		{
			try
			{
				if (_statusHolder != null)
				{
					// This check sits inside the try, so anything it throws is handled by the
					// catches below. The command itself goes through the v3 view of the v5
					// channel.
					_statusHolder.EnsureConnected();
				}
				((VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand)RemoteService).CreateWareneingang(wareneingang);
			}
			catch (FaultException<AIT2CouldNotWriteToDataStoreException> f)
			{
				// Rethrows the exception object carried in the fault. No Close or
				// InitServiceClient runs on this path.
				throw f.Detail;
			}
			catch (FaultException<ArgumentException> f)
			{
				throw f.Detail;
			}
			catch (FaultException<FormatException> f)
			{
				// The three typed fault catches must stay ahead of the general FaultException
				// catch, because C# rejects a catch that an earlier one already covers.
				throw f.Detail;
			}
			catch (FaultException f)
			{
				// The type is null for any fault without an ExceptionDetail. Such a fault falls
				// through to the plain rethrow at the end of this block.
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

				// Other faults are rethrown as they are, once the channel has been replaced.
				Close();
				InitServiceClient();
				throw f;
			}
			catch (ServerTooBusyException e)
			{
				// ServerTooBusyException derives from CommunicationException, so this catch must
				// come before that one.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", e);
			}
			catch (CommunicationException e)
			{
				Close();
				InitServiceClient();
				// Runs only when the flag is set, and only after the new channel exists.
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
				// TimeoutException does not derive from CommunicationException, so it is caught
				// separately and treated as a lost connection.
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
				// XML errors count as a configuration problem.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", e);
			}
		}

		/// <summary>
		/// Uses both handlers and the fixed v5 Wareneingangs command path.
		/// </summary>
		public AIT2WareneingangsLightServiceCommandv5BaseClient(string uri) : this(uri, true, true, "v5/IAIT2WareneingangsLightServiceCommand")
		{
		}

		public AIT2WareneingangsLightServiceCommandv5BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v5/IAIT2WareneingangsLightServiceCommand")
		{
		}

		private readonly object _lock = new object();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand RemoteService
		{
			get
			{
				lock (_lock)
				{
					// InitServiceClient takes the same _lock again. This works because Monitor
					// locks are reentrant.
					InitServiceClient();
					return _remoteService;
				}
			}
		}

		protected AIT2WareneingangsLightServiceCommandv5BaseClient(string uri, bool useClientCreationErrorHandler,
			bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			// Eager creation means an invalid uri already fails in the constructor.
			InitServiceClient();
		}

		internal void InitServiceClient()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					// No separator is inserted, so uri must end with one.
					EndpointAddress endpointAddress =
						new EndpointAddress(_uri + _serviceAddress.ToString());
					BasicHttpBinding binding = new BasicHttpBinding();
					// 20971520 equals 20 × 1024 × 1024. That caps the message size and each reader
					// quota.
					binding.MaxReceivedMessageSize = 20971520;

					var quotas = new XmlDictionaryReaderQuotas() { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);

					ChannelFactory<VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand>
						channel =
							new ChannelFactory<VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand>(
								binding, endpointAddress);

					foreach (var desc in channel.Endpoint.Contract.Operations)
					{
						// Adds the Hyperion formatter behavior to every operation before the
						// factory is opened by CreateChannel.
						desc.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

					// The operation timeout is 10 minutes. Longer calls end in a TimeoutException.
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
						// Faulted channels are aborted, since Close would throw on them. A Close
						// that throws also falls back to Abort.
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

					// A null field tells InitServiceClient to build a new channel.
					_remoteService = null;
				}
			}
		}

		public void Dispose()
		{
			// Closes the channel. Using the object again reopens one.
			Close();
		}
	}
}
