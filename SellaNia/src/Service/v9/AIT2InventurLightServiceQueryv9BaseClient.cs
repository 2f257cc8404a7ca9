/*
 * Wraps a WCF channel to the remote inventory query service and returns its results through any of
 * the contract versions the class implements. The channel in _remoteService is created by
 * InitServiceClient, read through RemoteService under _lock, and discarded by Close. Each query
 * first lets the optional status holder ensure a connection, then calls the channel and returns
 * the reply. On any caught failure it closes and rebuilds the channel, then throws the program's
 * own exception type. Dispose closes the channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v9
{
    /// <summary>
    /// One instance serves the v9, v8, v3 and current query contracts; every query goes through the
    /// single v9 channel.
    /// </summary>
    public class AIT2InventurLightServiceQueryv9BaseClient : VelviTix.Service.v9.IAIT2InventurLightServiceQuery,
        VelviTix.Service.v8.IAIT2InventurLightServiceQuery,
        VelviTix.Service.v3.IAIT2InventurLightServiceQuery,
        IDisposable,
        VelviTix.Service.current.IAIT2InventurLightServiceQuery
    {
        /// <summary>
        /// Holds the current channel or null; touched only by RemoteService, InitServiceClient and
        /// Close, all under _lock.
        /// </summary>
        private VelviTix.Service.v9.IAIT2InventurLightServiceQuery _remoteService; 

        private readonly string _serviceAddress;

        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, connection failures are reported to ServiceClientConfig.LostConnectionHandler
        /// before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private SellaNia.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only and optional; when it is left null, queries skip EnsureConnected.
        /// </summary>
        internal SellaNia.Helper.IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        #region helper v9 operations
        /// <summary>
        /// Returns the permanent inventories through the v8 contract view of the channel.
        /// </summary>
        public PermInventurenLightPocoV4 GetPermanenteInventuren() 
        {
            // With no typed fault clauses here, every fault from the service goes to the generic
            // FaultException clause and recycles the channel. That clause must stay before the
            // CommunicationException clause, because FaultException derives from it.
            try
            {
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
                return ((VelviTix.Service.v8.IAIT2InventurLightServiceQuery) RemoteService).GetPermanenteInventuren();
            }
			catch (FaultException faultException)
			{
				// Matches the fault's ExceptionDetail type name against the offline-mode type; a
				// fault without ExceptionDetail yields null, which is not equal to true, so the
				// next check runs.
				if ((faultException as FaultException<ExceptionDetail>)?.Detail?.Type?.Equals(typeof(AIT2OfflineModusException).FullName) == true)
				{
					Close();
					InitServiceClient();
					throw new AIT2OfflineModusException("Operation is Offline.", faultException);
				}
				if ((faultException as FaultException<ExceptionDetail>)?.Detail?.Type?.Equals(typeof(AIT2LostWCFRemoteException).FullName) == true)
				{
					Close();
					InitServiceClient();
					throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
				}
				// Other faults are rethrown unchanged after the channel is replaced.
				Close();
				InitServiceClient();
				throw faultException;
			}
			catch (ServerTooBusyException e)
			{
				// ServerTooBusyException derives from CommunicationException and is caught first,
				// so a busy server is reported as a configuration exception rather than a lost
				// connection.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException(string.Empty, e);
			}
			catch (CommunicationException ex)
			{
				Close();
				InitServiceClient();
				// The handler is called only after the new channel exists; the lost-connection
				// exception follows in either case.
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex);
			}
			catch (global::System.Net.WebException ex2)
			{
				// WebException and TimeoutException lie outside CommunicationException and are
				// caught separately, both mapped to AIT2LostWCFRemoteException.
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex2);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex2);
			}
			catch (TimeoutException ex3)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex3);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex3);
			}
			catch (global::System.Xml.XmlException inner)
			{
				// XML read errors are reported as AIT2DataServiceConfigurationException with the
				// original as inner exception.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException(string.Empty, inner);
			}
        }

        /// <summary>
        /// Passes the article type number and inventory start time to the v3 query view and returns
        /// its integer result unchanged.
        /// </summary>
        public System.Int32 GetInvGebuchtFor(System.Int32 artikelTypNr, System.DateTime utcInventurStart) 
        {
            try
            {
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
                // The cast selects the v3 interface under which GetInvGebuchtFor is called; the
                // error handling below is the same as in GetPermanenteInventuren.
                return ((VelviTix.Service.v3.IAIT2InventurLightServiceQuery) RemoteService).GetInvGebuchtFor(artikelTypNr, utcInventurStart);
            }
			catch (FaultException faultException)
			{
				if ((faultException as FaultException<ExceptionDetail>)?.Detail?.Type?.Equals(typeof(AIT2OfflineModusException).FullName) == true)
				{
					Close();
					InitServiceClient();
					throw new AIT2OfflineModusException("Operation is Offline.", faultException);
				}
				if ((faultException as FaultException<ExceptionDetail>)?.Detail?.Type?.Equals(typeof(AIT2LostWCFRemoteException).FullName) == true)
				{
					Close();
					InitServiceClient();
					throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
				}
				Close();
				InitServiceClient();
				throw faultException;
			}
			catch (ServerTooBusyException e)
			{
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException(string.Empty, e);
			}
			catch (CommunicationException ex)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex);
			}
			catch (global::System.Net.WebException ex2)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex2);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex2);
			}
			catch (TimeoutException ex3)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex3);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex3);
			}
			catch (global::System.Xml.XmlException inner)
			{
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException(string.Empty, inner);
			}
        }
        #endregion helper v9 operations

		/// <summary>
		/// Guards _remoteService. Reentrancy lets RemoteService call InitServiceClient while
		/// holding it, and the initializer runs before the constructor uses it.
		/// </summary>
		private readonly object _lock=new object();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private VelviTix.Service.v9.IAIT2InventurLightServiceQuery RemoteService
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
		/// <summary>
        /// Constructor
        /// </summary>
		public AIT2InventurLightServiceQueryv9BaseClient(string uri) : this(uri, true, true, "v9/IAIT2InventurLightServiceQuery")
		{
		}
		
		public AIT2InventurLightServiceQueryv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2InventurLightServiceQuery")
		{
		}
		/// <summary>
		/// Shared by both public constructors; it stores the settings and builds the first channel
		/// at once.
		/// </summary>
		protected AIT2InventurLightServiceQueryv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			InitServiceClient();
		}

		internal void InitServiceClient()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					// The address is _uri followed directly by _serviceAddress, so _uri needs a
					// trailing separator.
					var endpoint = new EndpointAddress(_uri + _serviceAddress);
					var myBinding = new BasicHttpBinding
					{
	                    MaxReceivedMessageSize=20971520
                    };
					// All reader quotas share the MaxReceivedMessageSize limit, so none is lower
					// than the size a reply may reach.
					var quotas = new XmlDictionaryReaderQuotas
					{
	                    MaxStringContentLength = 20971520,
	                    MaxArrayLength = 20971520,
	                    MaxBytesPerRead = 20971520,
	                    MaxDepth = 20971520,
	                    MaxNameTableCharCount = 20971520
                    };
					myBinding.GetType().GetProperty("ReaderQuotas").SetValue(myBinding, quotas, null);

					ChannelFactory<VelviTix.Service.v9.IAIT2InventurLightServiceQuery> myChannelFactory =
						new ChannelFactory<VelviTix.Service.v9.IAIT2InventurLightServiceQuery>(myBinding, endpoint);
					
					// The formatter behavior is added before CreateChannel opens the factory,
					// since operation behaviors take effect when it opens.
					foreach (var operationDescription in myChannelFactory.Endpoint.Contract.Operations)
					{
						operationDescription.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

	                // Each call through the new channel may run for up to ten minutes before a
	                // TimeoutException.
	                _remoteService = myChannelFactory.CreateChannel();
	                ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
					
				}
			}
		}

		

		/// <summary>
		/// A faulted channel is aborted rather than closed, and a failing Close also falls back to
		/// Abort; either way _remoteService ends as null.
		/// </summary>
		internal void Close()
		{
			lock (_lock)
			{
				if (_remoteService != null)
				{
					try
					{
						if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
						{
							((IContextChannel)_remoteService).Abort();
						}
						else
						{
							((IContextChannel)_remoteService).Close();
						}
					}
					catch (Exception)
					{
						((IContextChannel)_remoteService).Abort();
					}
					_remoteService = null;
				}
			}
		}

        /// <summary>
        /// Closing is all Dispose does, so the instance can still build a new channel if used
        /// again.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
