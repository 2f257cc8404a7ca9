/*
 * Wraps a WCF channel to the v7 ApothekenInfoLight query service behind the v7 and v6 interfaces,
 * so callers can use it like a local object. The constructor builds the channel through
 * InitServiceClient, and each call reads it through RemoteService, which rebuilds it after Close
 * has cleared it. GetGeneralInfo first asks the optional status holder to ensure a connection,
 * then makes the remote call. On failure it closes and rebuilds the channel and throws one of the
 * application exception types. All access to the channel field goes through one lock.
 */
using System.Diagnostics.CodeAnalysis;
using SellaNia.Exceptions;
using VelviTix.Exceptions;
using System;
using System.ServiceModel;
using System.Xml;

namespace SellaNia.Service.v7
{
    using VelviTix.Data;
    using VelviTix.Extensions;
    using VelviTix.Service.v7;
    using Helper;
    using v6;
    using Services;

    /// <summary>
    /// BaseClientImplementation für DataService ApothekenInfoLightService.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SellaNiaBaseTypeFlag(SellaNiaBaseType.NotAccessible)]
    [SellaNiaInterfaceVersion("v7\\IAIT2ApothekenInfoLightServiceQuery.V7")]
    public class AIT2ApothekenInfoLightServiceQueryv7BaseClient : VelviTix.Service.v7.IAIT2ApothekenInfoLightServiceQuery, VelviTix.Service.v6.IAIT2ApothekenInfoLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Null between Close and the next InitServiceClient, which is why calls read it through
        /// RemoteService and not directly.
        /// </summary>
        private VelviTix.Service.v7.IAIT2ApothekenInfoLightServiceQuery _remoteService;

        /// <summary>
        /// Appended to _uri with no separator added, so a base ending in "/" gives base +
        /// "v7/IAIT2ApothekenInfoLightServiceQuery" as the endpoint.
        /// </summary>
        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        /// <summary>
        /// When true, connection-loss failures also go to ServiceClientConfig.LostConnectionHandler
        /// before the wrapped exception is thrown. The one-argument constructor sets it to true.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        private IStatusHolder _statusHolder;

        /// <summary>
        /// Set-only, so the holder can only be supplied from outside. While it is null, the
        /// pre-call connection check is skipped.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        /// <summary>
        /// Nothing is retried here. Each failure path closes and rebuilds the channel at most once,
        /// so the instance stays usable, and then throws.
        /// </summary>
        public VelviTix.Data.AIT2ApothekenInfoLightPocoV2 GetGeneralInfo()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                // The cast calls the operation through the v6 contract on the v7 channel proxy.
                return ((VelviTix.Service.v6.IAIT2ApothekenInfoLightServiceQuery)RemoteService).GetGeneralInfo();
            }
            catch (FaultException e)
            {
                // Server-side exceptions that are not declared faults arrive as
                // FaultException<ExceptionDetail>, whose Detail.Type holds the server type's full
                // name. Any other fault gives null here and falls through to the plain rethrow.
                var detailType = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
                // A loss reported from inside the remote service becomes
                // AIT2RemoteLostWCFRemoteException. This keeps it apart from the
                // AIT2LostWCFRemoteException thrown below for a local connection loss.
                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
                }
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                // ServerTooBusyException derives from CommunicationException, so it has to be
                // caught before that handler. It is reported as a configuration error, not as a
                // lost connection.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (System.Net.WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (TimeoutException e)
            {
                // Raised when a call runs past the ten-minute OperationTimeout set in
                // InitServiceClient. It is handled like a lost connection.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (XmlException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
        }

        public AIT2ApothekenInfoLightServiceQueryv7BaseClient(string uri) : this(uri, true, true, "v7/IAIT2ApothekenInfoLightServiceQuery")
        {
        }

        public AIT2ApothekenInfoLightServiceQueryv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IAIT2ApothekenInfoLightServiceQuery")
        {
        }

        /// <summary>
        /// Field initializers run before any constructor body, so this lock already exists when the
        /// constructor calls InitServiceClient.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v7.IAIT2ApothekenInfoLightServiceQuery RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // InitServiceClient takes the same lock again. C# locks are reentrant for the
                    // owning thread, so this does not block.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }

        protected AIT2ApothekenInfoLightServiceQueryv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Builds only when no channel exists. A call after Close creates a new factory and
        /// channel, and a repeated call does nothing.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    var address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    var myBinding = new BasicHttpBinding();
                    // The same limit is used for the message size and for every reader quota,
                    // MaxDepth included.
                    myBinding.MaxReceivedMessageSize = 20971520;
                    var readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    myBinding.GetType().GetProperty("ReaderQuotas").SetValue(myBinding, readerQuotas, null);
                    var factory = new ChannelFactory<VelviTix.Service.v7.IAIT2ApothekenInfoLightServiceQuery>(myBinding, address);
                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        // Operation behaviors are added before CreateChannel, so every contract
                        // operation uses this formatter.
                        operation.Behaviors.Add(new BDS.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    _remoteService = factory.CreateChannel();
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
                        // A faulted WCF channel cannot be closed gracefully, so it is aborted.
                        // Otherwise Close is tried, and an exception from it falls back to Abort.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                        {
                            ((IContextChannel)_remoteService).Abort();
                        }
                        else
                        {
                            ((IContextChannel)_remoteService).Close();
                        }
                    }
                    catch (System.Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Dispose only closes the channel. A later call would rebuild it through RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
