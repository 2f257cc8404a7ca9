/*
 * Keeps one WCF channel to the remote IAIT2ApothekenInfoLightServiceQuery endpoint and forwards
 * GetGeneralInfo to it. The constructor builds the channel at once through InitServiceClient, and
 * the RemoteService getter builds it again whenever _remoteService is null. When a call fails, the
 * catch clause runs Close, which aborts or closes the channel and then nulls it. It then runs
 * InitServiceClient and throws the failure mapped to the client's own exception types. Close,
 * InitServiceClient and the getter all take _lock, so a reset on one thread and a read on another
 * cannot meet a half-built channel.
 */
using BDS.WCF.Serialization;
using System;
using System.Net;
using System.ServiceModel;
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v9;
using System.Xml;
using IAIT2ApothekenInfoLightServiceQueryV6 = VelviTix.Service.v6.IAIT2ApothekenInfoLightServiceQuery;
using IAIT2ApothekenInfoLightServiceQueryV7 = VelviTix.Service.v7.IAIT2ApothekenInfoLightServiceQuery;
using IAIT2ApothekenInfoLightServiceQueryV8 = VelviTix.Service.v8.IAIT2ApothekenInfoLightServiceQuery;
using SellaNia.Helper;

namespace SellaNia.Service.v9
{
    /// <summary>
    /// Implements the v6, v7, v8, v9 and current contracts on one object, so a single instance can
    /// be handed to callers of any of these versions.
    /// </summary>
    public class AIT2ApothekenInfoLightServiceQueryv9BaseClient : IAIT2ApothekenInfoLightServiceQuery,
        IAIT2ApothekenInfoLightServiceQueryV8, IAIT2ApothekenInfoLightServiceQueryV7, IAIT2ApothekenInfoLightServiceQueryV6,
        IDisposable, VelviTix.Service.current.IAIT2ApothekenInfoLightServiceQuery
    {
        /// <summary>
        /// Null until InitServiceClient runs and again after each Close; every read and write of it
        /// happens under _lock.
        /// </summary>
        private IAIT2ApothekenInfoLightServiceQuery _remoteService;

        private readonly string _serviceAddress;
        /// <summary>
        /// Base address: InitServiceClient appends _serviceAddress with no separator, so this value
        /// must end with the delimiter the endpoint needs.
        /// </summary>
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, the connection-loss catch clauses pass the raw exception to
        /// ServiceClientConfig.LostConnectionHandler before wrapping it.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only hook: when set, EnsureConnected runs before the remote call, and when left
        /// null that step is skipped.
        /// </summary>
        internal IStatusHolder StatusHolder { set => _statusHolder = value; }

        public AIT2ApothekenInfoLightServiceQueryv9BaseClient(string uri)
            : this(uri, true, true, "v9" + "/" + "IAIT2ApothekenInfoLightServiceQuery")
        {
        }

        public AIT2ApothekenInfoLightServiceQueryv9BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler,
                  "v9" + "/" + "IAIT2ApothekenInfoLightServiceQuery")
        {

        }

        /// <summary>
        /// Lets a derived client target another relative address. The channel is created here
        /// already, so a malformed base URI throws at construction rather than on the first call.
        /// </summary>
        protected AIT2ApothekenInfoLightServiceQueryv9BaseClient(string uri, bool useClientCreationErrorHandler,
            bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        public AIT2ApothekenInfoLightPocoV2 GetGeneralInfo()
        {
            try
            {
                // Sits inside the try, so an exception from the status check goes through the same
                // catch clauses as a failed remote call.
                _statusHolder?.EnsureConnected();
                return ((IAIT2ApothekenInfoLightServiceQueryV6)RemoteService).GetGeneralInfo();
            }
            catch (FaultException exception)
            {
                // Only a FaultException<ExceptionDetail> carries the server's exception type name
                // in Detail.Type; any other fault leaves refType null and falls through to the
                // plain rethrow below.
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
                // ServerTooBusyException and FaultException both derive from
                // CommunicationException, so their clauses must stay above the
                // CommunicationException clause, because C# rejects a catch that an earlier one
                // makes unreachable.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
            catch (CommunicationException exception)
            {
                Close();
                InitServiceClient();
                // The WebException and TimeoutException clauses below get the same treatment:
                // reset, an optional handler call, then an AIT2LostWCFRemoteException wrapping the
                // original.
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
                // A reply that cannot be read as XML is reported the same way as a busy server, as
                // AIT2DataServiceConfigurationException.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
        }

        private readonly Object _lock = new object();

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
                    // Monitor locks are reentrant, so InitServiceClient taking _lock again on this
                    // thread does not block.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Builds only when no channel exists, so the extra calls from RemoteService and
                // from the catch clauses do nothing while a channel is alive.
                if (_remoteService == null)
                {
                    // Plain concatenation: a base of "base/" gives
                    // "base/v9/IAIT2ApothekenInfoLightServiceQuery", while a base without the
                    // trailing slash runs straight into the path.
                    EndpointAddress remoteAddress = new EndpointAddress(_uri + _serviceAddress.ToString());
                    BasicHttpBinding binding = new BasicHttpBinding();
                    binding.MaxReceivedMessageSize = 20971520;

                    XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;
                    // Sets ReaderQuotas through reflection, which invokes the same property setter
                    // a direct assignment would.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var apothekenInfoLightServiceQuery = new ChannelFactory<IAIT2ApothekenInfoLightServiceQuery>(binding, remoteAddress);

                    // Operation behaviors must be in place before CreateChannel opens the factory,
                    // and every operation of the contract gets one
                    // HyperionFormatterOperationBehavior.
                    foreach (var operation in apothekenInfoLightServiceQuery.Endpoint.Contract.Operations)
                    {
                        operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Each call may run up to ten minutes before WCF raises a TimeoutException,
                    // which GetGeneralInfo maps to AIT2LostWCFRemoteException.
                    _remoteService = apothekenInfoLightServiceQuery.CreateChannel();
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
                    // A faulted channel can only be aborted, because Close would throw on it. If a
                    // graceful Close throws for any other reason, the catch aborts instead.
                    try
                    {
                        if (((ICommunicationObject)_remoteService).State == CommunicationState.Faulted)
                            ((ICommunicationObject)_remoteService).Abort();
                        else
                            ((ICommunicationObject)_remoteService).Close();
                    }
                    catch (Exception e)
                    {
                        ((ICommunicationObject)_remoteService).Abort();

                    }
                    // Cleared after closing or aborting, so the next InitServiceClient builds a
                    // new channel instead of reusing the old one.
                    _remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            // Only closes the channel. A later call still works, because RemoteService builds a
            // new channel first.
            Close();
        }
    }
}
