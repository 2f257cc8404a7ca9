/*
 * Wraps a WCF channel to the remote inventory command service, so callers can submit inventory
 * lists through any of the contract versions the class implements. InitServiceClient builds the
 * channel when none exists and keeps it in _remoteService; every access goes through RemoteService
 * and _lock, so a call after a failure gets a fresh channel. Each operation first asks the
 * optional status holder to ensure a connection, then calls the channel and maps WCF and transport
 * errors to the program's own exceptions. For most of them it closes and rebuilds the channel
 * before rethrowing. Dispose closes the channel.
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
    /// Implementing each versioned interface lets one instance be passed wherever any of those
    /// contract versions is expected; every operation is served by the single v9 channel.
    /// </summary>
    public class AIT2InventurLightServiceCommandv9BaseClient : VelviTix.Service.v9.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v8.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v7.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v6.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v5.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v3.IAIT2InventurLightServiceCommand,
        IDisposable,
        VelviTix.Service.current.IAIT2InventurLightServiceCommand
    {
        /// <summary>
        /// Null until InitServiceClient builds it, and null again after Close; read and written
        /// only while _lock is held.
        /// </summary>
        private VelviTix.Service.v9.IAIT2InventurLightServiceCommand _remoteService; 

        /// <summary>
        /// Relative path appended to _uri to form the endpoint address; set once by the
        /// constructor.
        /// </summary>
        private readonly string _serviceAddress;

        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, each communication, web or timeout failure is also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private SellaNia.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only and may be set after construction; while it is null, operations skip the
        /// connection check and call the channel directly.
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
        /// Submits a permanent inventory list through the v5 contract view of the channel.
        /// </summary>
        public void SubmitPermInventurliste(PermInventurLightPocoV2 liste) 
        {
            // Catch order matters: the typed FaultException<T> clauses must precede the plain
            // FaultException clause. FaultException and ServerTooBusyException both derive from
            // CommunicationException, so they must come before its clause or they would be handled
            // as lost connections.
            try
            {
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
                ((VelviTix.Service.v5.IAIT2InventurLightServiceCommand) RemoteService).SubmitPermInventurliste(liste);
            }
			catch (FaultException<AIT2ElementNotFoundException> aIT2ErrorException)
			{
				// A typed fault carries the service's own exception as Detail, which is thrown as
				// is; unlike every later clause, the channel is not closed here.
				throw aIT2ErrorException.Detail;
			}
			catch (FaultException<AIT2CouldNotWriteToDataStoreException> aIT2ErrorException2)
			{
				throw aIT2ErrorException2.Detail;
			}
			catch (FaultException<ArgumentException> aIT2ErrorException3)
			{
				throw aIT2ErrorException3.Detail;
			}
			catch (FaultException<FormatException> aIT2ErrorException4)
			{
				throw aIT2ErrorException4.Detail;
			}
			catch (FaultException faultException)
			{
				// A fault whose ExceptionDetail names the offline-mode type becomes a local
				// AIT2OfflineModusException. The null-conditional chain lets a fault without
				// ExceptionDetail, or with a null Type, fall through to the next check instead of
				// throwing.
				if ((faultException as FaultException<ExceptionDetail>)?.Detail?.Type?.Equals(typeof(AIT2OfflineModusException).FullName) == true)
				{
					// Close followed by InitServiceClient discards the used channel and builds a
					// new one, so the next call does not reuse it.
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
				// Any other fault still recycles the channel and is then rethrown unchanged.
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
				// The channel has already been rebuilt when the handler runs, and the wrapped
				// exception is thrown afterwards whether or not the handler is enabled.
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex);
			}
			catch (global::System.Net.WebException ex2)
			{
				// WebException does not derive from CommunicationException, so it needs its own
				// clause; it is treated as a lost connection.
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
				// TimeoutException also falls outside CommunicationException; a call that exceeds
				// the ten-minute OperationTimeout set in InitServiceClient ends here.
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
				// XML read errors are reported as a configuration problem rather than a lost
				// connection, with the original error kept as the inner exception.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException(string.Empty, inner);
			}
        }

        /// <summary>
        /// Submits an InventurLightPocoV1 through the v3 contract view. Error handling matches
        /// SubmitPermInventurliste, except that there is no clause for
        /// AIT2ElementNotFoundException, so that fault reaches the generic FaultException branch
        /// and recycles the channel.
        /// </summary>
        public void SubmitStichtagsinventurliste(InventurLightPocoV1 inventur) 
        {
            try
            {
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
                ((VelviTix.Service.v3.IAIT2InventurLightServiceCommand) RemoteService).SubmitStichtagsinventurliste(inventur);
            }
			catch (FaultException<AIT2CouldNotWriteToDataStoreException> aIT2ErrorException)
			{
				throw aIT2ErrorException.Detail;
			}
			catch (FaultException<ArgumentException> aIT2ErrorException2)
			{
				throw aIT2ErrorException2.Detail;
			}
			catch (FaultException<FormatException> aIT2ErrorException3)
			{
				throw aIT2ErrorException3.Detail;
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
		/// Guards _remoteService. Monitor locks are reentrant, so RemoteService can call
		/// InitServiceClient while already holding this lock. Field initializers run before any
		/// constructor body, so the lock exists when the constructor calls InitServiceClient.
		/// </summary>
		private readonly object _lock=new object();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private VelviTix.Service.v9.IAIT2InventurLightServiceCommand RemoteService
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
		public AIT2InventurLightServiceCommandv9BaseClient(string uri) : this(uri, true, true, "v9/IAIT2InventurLightServiceCommand")
		{
		}
		
		public AIT2InventurLightServiceCommandv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2InventurLightServiceCommand")
		{
		}
		/// <summary>
		/// Every public constructor ends here; the first channel is built immediately rather than
		/// on the first call.
		/// </summary>
		protected AIT2InventurLightServiceCommandv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
					// Plain concatenation: _uri must end with a separator, for example a base
					// ending in '/' followed by 'v9/IAIT2InventurLightServiceCommand'; without
					// one, the two parts run together.
					var endpoint = new EndpointAddress(_uri + _serviceAddress);
					var myBinding = new BasicHttpBinding
					{
	                    MaxReceivedMessageSize=20971520
                    };
					// Every reader quota gets the same limit as MaxReceivedMessageSize, so no
					// quota is lower than the message size limit.
					var quotas = new XmlDictionaryReaderQuotas
					{
	                    MaxStringContentLength = 20971520,
	                    MaxArrayLength = 20971520,
	                    MaxBytesPerRead = 20971520,
	                    MaxDepth = 20971520,
	                    MaxNameTableCharCount = 20971520
                    };
					// Assigns the quotas by looking up the ReaderQuotas property by name.
					myBinding.GetType().GetProperty("ReaderQuotas").SetValue(myBinding, quotas, null);

					ChannelFactory<VelviTix.Service.v9.IAIT2InventurLightServiceCommand> myChannelFactory =
						new ChannelFactory<VelviTix.Service.v9.IAIT2InventurLightServiceCommand>(myBinding, endpoint);
					
					// Operation behaviors take effect when the factory opens, and CreateChannel
					// opens it. The Hyperion formatter must therefore be attached to each
					// operation first.
					foreach (var operationDescription in myChannelFactory.Endpoint.Contract.Operations)
					{
						operationDescription.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

	                // OperationTimeout of new TimeSpan(0, 10, 0) gives each call ten minutes.
	                _remoteService = myChannelFactory.CreateChannel();
	                ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
					
				}
			}
		}

		

		/// <summary>
		/// Releases the channel and leaves _remoteService null, so the next RemoteService read
		/// builds a new one. A faulted channel is aborted, because Close on a faulted channel
		/// throws. If Close fails for any other reason, the channel is aborted instead.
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
        /// Dispose only closes the channel; a later call through RemoteService would build a new
        /// one.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
