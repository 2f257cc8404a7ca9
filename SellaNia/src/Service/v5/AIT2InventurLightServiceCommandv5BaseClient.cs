using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v5;
using SellaNia.Helper;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using BDS.WCF.Serialization;
using SellaNia.Services;
using SellaNia.Exceptions;
using System.Linq;

namespace SellaNia.Service.v5
{
	/// <summary>
	/// Wraps the remote stock-count submit channel. It uses the same rebuild-and-map rules as the
	/// article query client, plus typed faults for declared service errors.
	/// </summary>
	public class AIT2InventurLightServiceCommandv5BaseClient : IAIT2InventurLightServiceCommand,IDisposable
	{
		/// <summary>
		/// Internal WCF client that accesses external service methods. Methods of this interface should
        /// be called by an instance of this class and exceptions should be handled properly.
		/// </summary>
		private IAIT2InventurLightServiceCommand _remoteService;

		private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private SellaNia.Helper.IStatusHolder _statusHolder; 

        internal SellaNia.Helper.IStatusHolder  StatusHolder 
	    {
	        set { _statusHolder = value; }
	    }

		/// <summary>
		/// Consumes method SubmitPermInventurliste(PermInventurLightPocoV2) with enhanced error- and
		/// exception-handling.
		/// </summary>
		/// <param name="liste">PermInventurLightPocoV2 (see VelviTix.dll) from system state Offline/Error.</param>
		/// <exception cref="AIT2ElementNotFoundException">
		/// Is thrown if an element could not be found within the remote datastore. 
		/// Handle this exception in client application to catch category type exceptions.
		/// </exception>
		/// <exception cref="AIT2CouldNotWriteToDataStoreException">
		/// Is thrown if article listing could not be written due to any write errors. 
		/// Handle this exception in client application to catch category type exceptions.
		/// </exception>
		/// <exception cref="AIT2OfflineModusException">
		/// Is thrown if the system is in state offline/error.
        /// Handle this exception in client application to catch offline modus calls.
		/// </exception>
		/// <exception cref="AIT2LostWCFRemoteException">
        /// Is thrown if exception within called service has occured. 
		/// Handle this exception in client application to catch service-method exceptions.
		/// </exception>
		public void SubmitPermInventurliste(PermInventurLightPocoV2 liste)
		{
			// The typed FaultException<T> catches must stay above the plain FaultException catch,
			// which would otherwise take them. All faults must stay above CommunicationException,
			// which they derive from.
			try
			{
			    if (_statusHolder != null)
			    _statusHolder.EnsureConnected();

				RemoteService.SubmitPermInventurliste(liste);
			}
			catch (FaultException<AIT2ElementNotFoundException> exception)
			{
				// The server's exception object is thrown as is, so callers catch the domain type
				// directly. The channel is not rebuilt on this path.
				throw exception.Detail;
			}
			catch (FaultException<AIT2CouldNotWriteToDataStoreException> exception)
			{
				throw exception.Detail;
			}
            catch (FaultException<ArgumentException> exception)
            {
                // ArgumentException and FormatException come back from the service as typed
                // faults. They reach the caller as those plain types, not wrapped.
                throw exception.Detail;
            }
            catch (FaultException<FormatException> exception)
            {
                throw exception.Detail;
            }
            catch (FaultException exception)
            {
                // Only FaultException<ExceptionDetail> carries a type name. Other undeclared
                // faults end at the rebuild and rethrow below.
                string detailType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;
                
                // The match is on the full type name text, so names must agree exactly on both
                // ends.
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // Close must run before InitServiceClient, because init builds only when the
                    // channel is null.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
                }
                
                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
                }
                
                Close();
                InitServiceClient();
                // The channel is renewed and the original fault is rethrown with its stack.
                throw;
            }
			catch (ServerTooBusyException exception)
			{
				Close();
				InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
			}
			catch (CommunicationException exception)
			{
				Close();
				InitServiceClient();
                // This runs after the rebuild and only when enabled in the constructor.
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (WebException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (TimeoutException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
            catch (System.Xml.XmlException exception)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
		}

		/// <summary>
		/// Consumes method SubmitStichtagsinventurliste(InventurLightPocoV1) with enhanced error- and
		/// exception-handling.
		/// </summary>
		/// <param name="inventur">InventurLightPocoV1 (see VelviTix.dll) from system state Offline/Error.</param>
		/// <exception cref="AIT2CouldNotWriteToDataStoreException">
		/// Is thrown if article listing could not be written due to any write errors. 
		/// Handle this exception in client application to catch category type exceptions.
		/// </exception>
		/// <exception cref="AIT2OfflineModusException">
		/// Is thrown if the system is in state offline/error.
        /// Handle this exception in client application to catch offline modus calls.
		/// </exception>
		/// <exception cref="AIT2LostWCFRemoteException">
        /// Is thrown if exception within called service has occured. 
		/// Handle this exception in client application to catch service-method exceptions.
		/// </exception>
		public void SubmitStichtagsinventurliste(InventurLightPocoV1 inventur)
		{
			try
			{
			    if (_statusHolder != null)
			    _statusHolder.EnsureConnected();

				// The key-date submit declares no element-not-found fault. That fault, if sent,
				// falls into the generic path.
				RemoteService.SubmitStichtagsinventurliste(inventur);
			}
			catch (FaultException<AIT2CouldNotWriteToDataStoreException> exception)
			{
				throw exception.Detail;
			}
            catch (FaultException<ArgumentException> exception)
            {
                throw exception.Detail;
            }
            catch (FaultException<FormatException> exception)
            {
                throw exception.Detail;
            }
            catch (FaultException exception)
            {
                string detailType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;
                
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
                }
                
                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
                }
                
                Close();
                InitServiceClient();
                throw;
            }
			catch (ServerTooBusyException exception)
			{
				Close();
				InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
			}
			catch (CommunicationException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (WebException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (TimeoutException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
            catch (System.Xml.XmlException exception)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
		}

        /// <summary>
        /// Lock-Object to prevent concurrent WCFClient-(re)creations.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2InventurLightServiceCommand RemoteService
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
        /// Constructor accepting clientremote-uri and -serviceaddress to construct ServiceClient to access remote service.
        /// </summary>
        /// <param name="uri">Uri of the clientremote service.</param>
		public AIT2InventurLightServiceCommandv5BaseClient(string uri)
			: this(uri, true, true, "v5/IAIT2InventurLightServiceCommand")
		{
		}

        /// <summary>
        /// Constructor accepting clientremote-uri and -serviceaddress to construct ServiceClient to access remote service.
        /// </summary>
        /// <param name="uri">Uri of the clientremote service.</param>
        /// <param name="useClientCreationErrorHandler">Activates/deactivates configured ClientCreationErrorHandler.</param>
        /// <param name="useLostConnectionHandler">Activates/deactivates configured LostConnectionHandler.</param>
        public AIT2InventurLightServiceCommandv5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
			: this(uri, useClientCreationErrorHandler, useLostConnectionHandler,  "v5/IAIT2InventurLightServiceCommand")
		{
		}

        /// <summary>
        /// Constructor accepting clientremote-uri and -serviceaddress to construct ServiceClient to access remote service.
        /// </summary>
        /// <param name="uri">Uri of the clientremote service.</param>
        /// <param name="useClientCreationErrorHandler">Activates/deactivates configured ClientCreationErrorHandler.</param>
        /// <param name="useLostConnectionHandler">Activates/deactivates configured LostConnectionHandler.</param>
        /// <param name="serviceAddress">Name of the service address.</param>
        protected AIT2InventurLightServiceCommandv5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
		}

        /// <summary>
        /// Initializes service client to access external service methods.
        /// </summary>
        internal void InitServiceClient()
	    {
            //Only one thread at a time is allowed to (re)create connection. Other threads must wait for (re)creation to end 
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The uri needs a trailing slash, because the address is appended directly.
                    var remote = new EndpointAddress(_uri + _serviceAddress);

                    // 20971520 bytes = 20 MiB, which applies to both the message size and each
                    // reader quota.
                    var m = new BasicHttpBinding()
                    {
                        MaxReceivedMessageSize = 20971520
                    };

                    var quotas = new System.Xml.XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };

                    // Set by name through reflection. A missing property makes this throw
                    // NullReferenceException.
                    m.GetType().GetProperty("ReaderQuotas").SetValue(m, quotas, null);

                    ChannelFactory<IAIT2InventurLightServiceCommand> factory =
                    new ChannelFactory<IAIT2InventurLightServiceCommand>(m, remote);

                    foreach (var item in factory.Endpoint.Contract.Operations)
                    {
                        item.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Each call may run up to 10 minutes before TimeoutException.
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
		}

        /// <summary>
        /// Closes service client to access remote/external service.
        /// </summary>
        internal void Close()
		{
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // A faulted channel cannot be closed cleanly and is aborted. Any error on
                        // Close also falls back to Abort.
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

                    // Clearing this regardless of outcome lets the next init always create a fresh
                    // channel.
                    _remoteService = null;
                }
            }
		}

		/// <summary>
		/// Disposes all web-consumer objects of this application.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
	}
}
