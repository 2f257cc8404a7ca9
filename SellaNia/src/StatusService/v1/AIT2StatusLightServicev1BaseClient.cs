/*
 * Keeps one WCF channel to the remote v1 IAIT2StatusLightService and forwards its four queries:
 * mode, status, and the two supported-version lists. Each query first runs the optional
 * status-holder check and then calls through RemoteService, which rebuilds the channel under _lock
 * when it is null. Every failure closes the channel and builds a new one before the exception
 * leaves, so the object stays usable for the next call. Server faults naming an offline or
 * lost-remote type, busy servers, lost connections and unreadable XML are each mapped to the
 * client's own exception types.
 */
using AIT2.Poco.Tools;
using BDS.WCF.Serialization;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.ServiceModel;
using System.Xml;
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.StatusService.v1;
using SellaNia.Helper;

namespace SellaNia.StatusService.v1
{
    /// <summary>
    /// Serves both the v1 and the current status contract from one object.
    /// </summary>
    public class AIT2StatusLightServicev1BaseClient : VelviTix.StatusService.v1.IAIT2StatusLightService, IDisposable,
        VelviTix.StatusService.current.IAIT2StatusLightService
    {
        /// <summary>
        /// Null before InitServiceClient, after Close and after Dispose; any access goes through
        /// _lock.
        /// </summary>
        private IAIT2StatusLightService _remoteService;
        /// <summary>
        /// Relative path appended to _uri; the public constructors fix it to
        /// v1/IAIT2StatusLightService.
        /// </summary>
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Controls only the three connection-loss clauses; the fault, busy and XML clauses never
        /// call the handler.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Set through the internal StatusHolder setter after construction. The constructor does
        /// not touch it, so the channel exists before any holder is assigned.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder { set => _statusHolder = value; }

        /// <summary>
        /// Turns both handler flags on; this is the constructor that the uri registration in
        /// AIT2DataServiceClients selects.
        /// </summary>
        public AIT2StatusLightServicev1BaseClient(string uri)
            : this(uri, true, true, "v1" + "/" + "IAIT2StatusLightService")
        {          
        }

        public AIT2StatusLightServicev1BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler,"v1" + "/" + "IAIT2StatusLightService")
        {
            
        }

        /// <summary>
        /// The channel is created eagerly, so a malformed base URI throws here rather than on the
        /// first query.
        /// </summary>
        protected AIT2StatusLightServicev1BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        #region Interfaceimplementation

        public AIT2DataServiceModeEnum GetMode()
        {
            try
            {
                // Sits inside the try, so an exception from the holder check is handled like a
                // failed remote call, including the channel reset.
                _statusHolder?.EnsureConnected();
                // RemoteService is read once, and the call itself runs outside _lock, so parallel
                // callers share the same channel.
                return RemoteService.GetMode();
            }
            catch (FaultException exception)
            {
                // refType is the server exception's full type name. For example, a server-side
                // AIT2OfflineModusException arrives with Detail.Type equal to
                // typeof(AIT2OfflineModusException).FullName and leaves as a local
                // AIT2OfflineModusException.
                var refType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (refType != null && refType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
                }

                // A lost-remote fault from the server is renamed to
                // AIT2RemoteLostWCFRemoteException, separate from the AIT2LostWCFRemoteException
                // thrown for local connection loss below.
                if (refType != null && refType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
                }

                // Any other fault, typed or not, leaves here unwrapped after the reset.
                Close();
                InitServiceClient();
                throw exception;
            }
            catch (ServerTooBusyException exception)
            {
                // Must stay above the CommunicationException clause, because
                // ServerTooBusyException derives from it.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
            catch (CommunicationException exception)
            {
                Close();
                InitServiceClient();
                // The handler sees the original exception, while the caller sees it only as the
                // inner exception of AIT2LostWCFRemoteException.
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
                // Includes calls that run past the ten-minute OperationTimeout set in
                // InitServiceClient.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
            }
            catch (XmlException exception)
            {
                // Unreadable XML in the reply is reported as a configuration error, like a busy
                // server.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
        }

        /// <summary>
        /// Same guard and error mapping as GetMode; only the remote call differs.
        /// </summary>
        public ReadOnlyCollection<int> GetSupportedStatusLightVersions()
        {
            try
            {
                _statusHolder?.EnsureConnected();
                // The collection from the channel is returned as it comes, with no copying here.
                return RemoteService.GetSupportedStatusLightVersions();
            }
            catch (FaultException exception)
            {
                var refType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (refType != null && refType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
                }

                if (refType != null && refType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
                }

                Close();
                InitServiceClient();
                throw exception;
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
            catch (XmlException exception)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
        }

        /// <summary>
        /// Same pattern again, for the contract-light version list.
        /// </summary>
        public ReadOnlyCollection<int> GetSupportedContractLightVersions()
        {
            try
            {
                _statusHolder?.EnsureConnected();
                return RemoteService.GetSupportedContractLightVersions();
            }
            catch (FaultException exception)
            {
                var refType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (refType != null && refType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
                }

                if (refType != null && refType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
                }

                Close();
                InitServiceClient();
                throw exception;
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
            catch (XmlException exception)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
        }

        /// <summary>
        /// Same guard and mapping; after any failure, the next GetStatus runs on a freshly built
        /// channel.
        /// </summary>
        public AIT2.AIT2DataServiceStatusEnum GetStatus()
        {
            try
            {
                _statusHolder?.EnsureConnected();
                return RemoteService.GetStatus();
            }
            catch (FaultException exception)
            {
                var refType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (refType != null && refType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
                }

                if (refType != null && refType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
                }

                Close();
                InitServiceClient();
                throw exception;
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
            catch (XmlException exception)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
        }
        #endregion

        #region Private Methodes

        /// <summary>
        /// Guards _remoteService across RemoteService, InitServiceClient and Close. It is per
        /// instance, so separate clients never wait on each other.
        /// </summary>
        private readonly Object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2StatusLightService RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // InitServiceClient re-enters _lock on the same thread, which Monitor allows.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // A second reset is harmless: if a catch clause already rebuilt the channel, a
                // later call finds it non-null and returns.
                if (_remoteService == null)
                {
                    // No separator is inserted: with _uri "base/", the endpoint is
                    // "base/v1/IAIT2StatusLightService".
                    EndpointAddress remoteAddress = new EndpointAddress(_uri + _serviceAddress.ToString());
                    BasicHttpBinding binding = new BasicHttpBinding();
                    // Received messages and each reader quota share the limit 20971520.
                    binding.MaxReceivedMessageSize = 20971520;

                    XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;
                    // Reflection sets the same ReaderQuotas property that a direct assignment
                    // would.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var statusLightService = new ChannelFactory<IAIT2StatusLightService>(binding, remoteAddress);

                    // Behaviors go onto the contract description before CreateChannel opens the
                    // factory; each operation gets one HyperionFormatterOperationBehavior.
                    foreach (var operation in statusLightService.Endpoint.Contract.Operations)
                    {
                        operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The ten-minute OperationTimeout set after creation bounds every call made
                    // through this channel.
                    _remoteService = statusLightService.CreateChannel();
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
                        // Faulted channels are aborted, because Close would throw on them. A Close
                        // that throws for another reason is answered with Abort in the catch.
                        if (((ICommunicationObject)_remoteService).State == CommunicationState.Faulted)
                            ((ICommunicationObject)_remoteService).Abort();
                        else
                            ((ICommunicationObject)_remoteService).Close();
                    }
                    catch (Exception e)
                    {
                        ((ICommunicationObject)_remoteService).Abort();                                                                     
                    }
                    // Cleared after closing or aborting, so InitServiceClient builds a new channel
                    // on the next call.
                    _remoteService = null;
                }
            }
        }
        #endregion

        public void Dispose()
        {
            // Only closes the channel; the object can still be used, since RemoteService builds a
            // new channel on the next query.
            Close();
        }
    }
}
