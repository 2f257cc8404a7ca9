/*
 * Wraps a WCF channel to the v8 WareneingangsLight query service, so that
 * GetBestaetigteBestellungen can be called like a local method. The call checks the optional
 * status holder, reads the channel through RemoteService and returns the remote result. On failure
 * the channel is closed and rebuilt, and then either an application exception or the unrecognised
 * fault is thrown. The channel is built in the constructor and again whenever InitServiceClient
 * finds the field cleared by Close. All access to it happens under one lock.
 */
using System.Diagnostics.CodeAnalysis;
using SellaNia.Exceptions;
using VelviTix.Exceptions;
using System;
using System.ServiceModel;
using System.Xml;

namespace SellaNia.Service.v8
{
    using VelviTix.Data;
    using VelviTix.Extensions;
    using VelviTix.Service.v8;
    using Helper;
    using Services;

    /// <summary>
    /// BaseClientImplementation für DataService WareneingangsLightService.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SellaNiaBaseTypeFlag(SellaNiaBaseType.NotAccessible)]
    [SellaNiaInterfaceVersion("v8\\IAIT2WareneingangsLightServiceQuery.V8")]
    public class AIT2WareneingangsLightServiceQueryv8BaseClient : VelviTix.Service.v8.IAIT2WareneingangsLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Cleared by Close and refilled by InitServiceClient, so the method reads it only through
        /// RemoteService.
        /// </summary>
        private VelviTix.Service.v8.IAIT2WareneingangsLightServiceQuery _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        /// <summary>
        /// When true, local connection losses are also handed to
        /// ServiceClientConfig.LostConnectionHandler. The one-string constructor sets it.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        private IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only. If nothing sets it, calls skip the connection check.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        /// <summary>
        /// Returns the service result unchanged. Every failure ends in a throw after one channel
        /// reset, with no retry.
        /// </summary>
        public VelviTix.Data.BestaetigteBestellungenV4 GetBestaetigteBestellungen()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                return RemoteService.GetBestaetigteBestellungen();
            }
            catch (FaultException e)
            {
                // Only FaultException<ExceptionDetail> carries a server type name here. Other
                // faults leave detailType null and reach the plain rethrow.
                var detailType = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    // Marks a loss inside the remote service, unlike the local-loss
                    // AIT2LostWCFRemoteException thrown further down.
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
                }
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                // This handler must precede the CommunicationException one, because
                // ServerTooBusyException derives from it.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
            catch (CommunicationException e)
            {
                // Both FaultException and ServerTooBusyException derive from
                // CommunicationException. They are taken by the handlers above, so this one sees
                // only other communication failures.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // Called after the new channel is in place and before the wrapped exception is
                    // thrown.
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
                // Handled like a lost connection. It is triggered by the ten-minute per-call
                // timeout.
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
                // Unreadable XML in the reply counts as a configuration error.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
        }

        /// <summary>
        /// Default relative address with both flags true, so a lost connection is also reported to
        /// the shared handler.
        /// </summary>
        public AIT2WareneingangsLightServiceQueryv8BaseClient(string uri) : this(uri, true, true, "v8/IAIT2WareneingangsLightServiceQuery")
        {
        }

        public AIT2WareneingangsLightServiceQueryv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2WareneingangsLightServiceQuery")
        {
        }

        /// <summary>
        /// Exists before the constructor body runs, since field initializers come first.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2WareneingangsLightServiceQuery RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // Reentrant: the lock inside InitServiceClient is the one already held.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }

        protected AIT2WareneingangsLightServiceQueryv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Rebuilds only when the field is null. Repeated calls with a live channel change nothing.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    var address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    var myBinding = new BasicHttpBinding();
                    // One limit is shared by the message size and all reader quotas, MaxDepth
                    // included.
                    myBinding.MaxReceivedMessageSize = 20971520;
                    var readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    myBinding.GetType().GetProperty("ReaderQuotas").SetValue(myBinding, readerQuotas, null);
                    var factory = new ChannelFactory<VelviTix.Service.v8.IAIT2WareneingangsLightServiceQuery>(myBinding, address);
                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        // Attached before the channel exists, so all contract operations use this
                        // formatter.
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
                // A faulted channel is aborted because it cannot be closed. If Close fails, Abort
                // releases it instead. The field is then set to null.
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
                    catch (System.Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }
                    _remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            // Closing is all Dispose does. A later call recreates the channel on demand.
            Close();
        }
    }
}
