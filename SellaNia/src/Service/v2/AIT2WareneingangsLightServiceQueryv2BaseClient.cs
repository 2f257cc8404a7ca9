/*
 * Fetches confirmed purchase orders from the remote goods-receipt query service over a WCF
 * channel. Fault and transport errors are mapped to application exceptions exactly as in the
 * article query client. Each failure closes the shared channel and builds a new one before
 * throwing, and RemoteService recreates the channel under the lock if another thread has just
 * closed it.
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
using VelviTix.Service.v2;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v2 {
    /// <summary>
    /// Unlike the other two clients, this class implements only the v2 interface.
    /// </summary>
    public class AIT2WareneingangsLightServiceQueryv2BaseClient : IAIT2WareneingangsLightServiceQuery, IDisposable {
        /// <summary>
        /// This is null only between a Close and the next InitServiceClient, and it is guarded by
        /// _lock.
        /// </summary>
        private IAIT2WareneingangsLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2WareneingangsLightServiceQuery RemoteService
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
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures are also reported to the shared
        /// lost-connection handler.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// This is filled by the container. When it is null the connection check is skipped.
        /// </summary>
        internal IStatusHolder StatusHolder { set => _statusHolder = value; }

        #region IAIT2WareneingangsLightServiceQuery Members

        /// <summary>
        /// The result comes straight from the remote service. Only the exception mapping below is
        /// added on top.
        /// </summary>
        public BestaetigteBestellungenV2 GetBestaetigteBestellungen() {
            try {
                _statusHolder?.EnsureConnected();
                return RemoteService.GetBestaetigteBestellungen();
            } catch (FaultException fe) {
                // The type name is only present for faults that carry an ExceptionDetail,
                // otherwise it is null and the generic branch runs.
                string typeName = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (typeName != null && typeName.Equals(typeof(AIT2OfflineModusException).FullName)) {
                    Close();
                    InitServiceClient();

                    // The channel has already been replaced, so a retry after this exception uses
                    // a fresh channel.
                    throw new AIT2OfflineModusException("Operation is Offline.", fe);
                }

                if (typeName != null && typeName.Equals(typeof(AIT2LostWCFRemoteException).FullName)) {
                    Close();
                    InitServiceClient();

                    throw new AIT2RemoteLostWCFRemoteException(
                        "Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
                }

                // Faults with no recognised type are rethrown after the channel reset.
                Close();
                InitServiceClient();
                throw fe;
            } catch (ServerTooBusyException stbe) {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", stbe);
            } catch (CommunicationException ce) {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) {
                    // A throwing handler replaces the AIT2LostWCFRemoteException below with its
                    // own exception.
                    ServiceClientConfig.LostConnectionHandler.Invoke(ce);
                }

                throw new AIT2LostWCFRemoteException("", ce);
            } catch (WebException webEx) {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) {
                    ServiceClientConfig.LostConnectionHandler.Invoke(webEx);
                }

                throw new AIT2LostWCFRemoteException("", webEx);
            } catch (TimeoutException tEx) {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) {
                    ServiceClientConfig.LostConnectionHandler.Invoke(tEx);
                }

                throw new AIT2LostWCFRemoteException("", tEx);
            } catch (XmlException xmlEx) {
                // XML errors are reported as configuration problems, not as a lost connection.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", xmlEx);
            }
        }

        #endregion

        public AIT2WareneingangsLightServiceQueryv2BaseClient(string uri) : this(uri, true, true, "v2/IAIT2WareneingangsLightServiceQuery") { }

        public AIT2WareneingangsLightServiceQueryv2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v2/IAIT2WareneingangsLightServiceQuery") { }

        /// <summary>
        /// The constructor builds the channel eagerly, and the public constructors pass the default
        /// v2 path.
        /// </summary>
        protected AIT2WareneingangsLightServiceQueryv2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress) {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;

            InitServiceClient();
        }

        internal void InitServiceClient() {
            lock (_lock) {
                // A new channel is built only when the field has been cleared.
                if (_remoteService == null) {
                    // The uri and the path are joined without a separator.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 };

                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };

                    // The quotas are set by property name through reflection.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);

                    ChannelFactory<IAIT2WareneingangsLightServiceQuery> factory = new ChannelFactory<IAIT2WareneingangsLightServiceQuery>(binding, address);

                    // Formatter behaviours must be attached before the channel is created.
                    foreach (System.ServiceModel.Description.OperationDescription op in factory.Endpoint.Contract.Operations) {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Abort is used for faulted channels and as the fallback when a graceful close throws. The
        /// field is always reset afterwards.
        /// </summary>
        internal void Close() {
            lock (_lock) {
                if (_remoteService != null) {
                    try {
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted) {
                            ((IContextChannel)_remoteService).Abort();
                        } else {
                            ((IContextChannel)_remoteService).Close();
                        }
                    } catch (Exception) {
                        ((IContextChannel)_remoteService).Abort();
                    }

                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Disposing only closes the current channel, and a later call rebuilds it.
        /// </summary>
        public void Dispose() {
            Close();
        }
    }
}
