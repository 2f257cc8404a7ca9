/*
 * Wraps a WCF channel to the remote article query service, which offers barcode lookups, the full
 * assortment and stock levels. It converts fault and transport errors into the application's own
 * exception types. Each public call first asks the optional status holder to confirm a connection,
 * then reaches the channel through RemoteService, which rebuilds the channel if it is missing.
 * After any caught failure the channel is closed and rebuilt at once, before the mapped exception
 * is thrown, so the next call starts on a fresh channel. InitServiceClient and Close share one
 * lock around the single channel field, and Dispose only closes it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Xml;
using AIT2.Poco.Light;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v2;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v2 {
    /// <summary>
    /// One set of public methods serves both the v2 and the v1 query interface, so the matching
    /// operations must keep the same signatures in both contracts.
    /// </summary>
    public class AIT2ArtikelLightServiceQueryv2BaseClient : IAIT2ArtikelLightServiceQuery, VelviTix.Service.v1.IAIT2ArtikelLightServiceQuery, IDisposable {
        /// <summary>
        /// This is null between a Close and the next InitServiceClient. Every read and write of it
        /// happens under _lock.
        /// </summary>
        private IAIT2ArtikelLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2ArtikelLightServiceQuery RemoteService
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
        /// When true, each connection-type failure is also passed to the shared
        /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// This is write-only and is filled by property injection in AIT2DataServiceClients. While
        /// it is unset, the EnsureConnected check before each call is skipped.
        /// </summary>
        internal IStatusHolder StatusHolder { set => _statusHolder = value; }

        #region IAIT2ArtikelLightServiceQuery Members

        /// <summary>
        /// Offline faults become AIT2OfflineModusException and remote lost-connection faults become
        /// AIT2RemoteLostWCFRemoteException. Other faults are rethrown. Busy-server and XML errors
        /// become AIT2DataServiceConfigurationException, and communication, web and timeout errors
        /// become AIT2LostWCFRemoteException.
        /// </summary>
        public List<AIT2ArtikelLightPoco> FindByStrichcode(AIT2StrichcodeLightPoco strichcode) {
            try {
                // The check runs inside the try, so a failure of one of the caught types here is
                // mapped exactly like a failure of the remote call.
                _statusHolder?.EnsureConnected();
                return RemoteService.FindByStrichcode(strichcode);
            } catch (FaultException fe) {
                // Only faults that carry an ExceptionDetail expose the server-side type name. For
                // any other fault typeName stays null and control falls through to the generic
                // rethrow.
                string typeName = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                // The name is compared with the full name of the local type, so the server must
                // report the same namespace and class name for this branch to match.
                if (typeName != null && typeName.Equals(typeof(AIT2OfflineModusException).FullName)) {
                    // Closing and rebuilding before the throw leaves the client ready for the
                    // caller to retry.
                    Close();
                    InitServiceClient();

                    throw new AIT2OfflineModusException("Operation is Offline.", fe);
                }

                if (typeName != null && typeName.Equals(typeof(AIT2LostWCFRemoteException).FullName)) {
                    Close();
                    InitServiceClient();

                    throw new AIT2RemoteLostWCFRemoteException(
                        "Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
                }

                // Faults with no matching type name, including those without detail, still discard
                // the channel before the original exception is rethrown.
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
                    // If the handler itself throws, that exception escapes instead of the one
                    // below. The channel has already been replaced either way.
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
                // An XML error is treated like a busy server, as a configuration problem, and the
                // lost-connection handler is not told.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", xmlEx);
            }
        }

        /// <summary>
        /// The error mapping is identical to FindByStrichcode, so a change to one handler block
        /// should be mirrored in all three methods.
        /// </summary>
        public List<AIT2ArtikelLightPoco> GetSortiment() {
            try {
                _statusHolder?.EnsureConnected();
                return RemoteService.GetSortiment();
            } catch (FaultException fe) {
                string typeName = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (typeName != null && typeName.Equals(typeof(AIT2OfflineModusException).FullName)) {
                    Close();
                    InitServiceClient();

                    throw new AIT2OfflineModusException("Operation is Offline.", fe);
                }

                if (typeName != null && typeName.Equals(typeof(AIT2LostWCFRemoteException).FullName)) {
                    Close();
                    InitServiceClient();

                    throw new AIT2RemoteLostWCFRemoteException(
                        "Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
                }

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
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", xmlEx);
            }
        }

        /// <summary>
        /// A null stock value from the remote service is returned unchanged. Errors are mapped as
        /// in FindByStrichcode.
        /// </summary>
        public int? GetLagerstand(int artikelTypNr) {
            try {
                _statusHolder?.EnsureConnected();
                return RemoteService.GetLagerstand(artikelTypNr);
            } catch (FaultException fe) {
                string typeName = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (typeName != null && typeName.Equals(typeof(AIT2OfflineModusException).FullName)) {
                    Close();
                    InitServiceClient();

                    throw new AIT2OfflineModusException("Operation is Offline.", fe);
                }

                if (typeName != null && typeName.Equals(typeof(AIT2LostWCFRemoteException).FullName)) {
                    Close();
                    InitServiceClient();

                    throw new AIT2RemoteLostWCFRemoteException(
                        "Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
                }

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
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", xmlEx);
            }
        }

        #endregion

        /// <summary>
        /// Uses the default service path and turns both handler flags on.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv2BaseClient(string uri) : this(uri, true, true, "v2/IAIT2ArtikelLightServiceQuery") { }

        public AIT2ArtikelLightServiceQueryv2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v2/IAIT2ArtikelLightServiceQuery") { }

        /// <summary>
        /// The constructor is protected so a subclass can point at a different service path. It
        /// builds the channel at once, and a failure here leaves the constructor without being
        /// mapped.
        /// </summary>
        protected AIT2ArtikelLightServiceQueryv2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress) {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;

            InitServiceClient();
        }

        /// <summary>
        /// The method can run after every Close and on every RemoteService read, because it only
        /// creates a channel when none exists.
        /// </summary>
        internal void InitServiceClient() {
            lock (_lock) {
                if (_remoteService == null) {
                    // This is plain string concatenation, so the base uri needs a trailing slash.
                    // For a uri ending in "/" the endpoint is that uri followed by
                    // v2/IAIT2ArtikelLightServiceQuery.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    // The same value is reused for every reader quota below, so changing the
                    // message size alone leaves those quotas unchanged.
                    BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 };

                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };

                    // The quotas are assigned through reflection by property name. GetProperty
                    // returns null if no property has that name, and SetValue would then throw a
                    // NullReferenceException.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);

                    ChannelFactory<IAIT2ArtikelLightServiceQuery> factory = new ChannelFactory<IAIT2ArtikelLightServiceQuery>(binding, address);

                    // Behaviours must be added before CreateChannel, because creating a channel
                    // opens the factory and description changes made after that are not applied.
                    foreach (System.ServiceModel.Description.OperationDescription op in factory.Endpoint.Contract.Operations) {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // After the channel is created, the per-call timeout on the channel itself is
                    // raised to ten minutes.
                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// A faulted channel is aborted, since Close on a faulted channel throws, and a graceful
        /// Close that fails for any reason falls back to Abort. The field is cleared in every case
        /// so that InitServiceClient builds a replacement.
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
        /// The object stays usable after Dispose, because the next call goes through RemoteService
        /// and builds a new channel.
        /// </summary>
        public void Dispose() {
            Close();
        }
    }
}
