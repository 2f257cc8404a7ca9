/*
 * Sends goods-receipt records to the remote command service over a WCF channel and turns failures
 * into application exceptions. Three typed faults (a failed write to the data store, an argument
 * error and a format error) are unwrapped and their detail thrown directly, without touching the
 * channel. Every other failure closes and rebuilds the channel before the mapped exception is
 * thrown. Locking, endpoint setup and lost-connection reporting follow the same pattern as the
 * article query client.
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
using VelviTix.Service.v1;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v2 {
    /// <summary>
    /// CreateWareneingang serves both the v2 and the v1 command interface, so its signature must
    /// match in both contracts.
    /// </summary>
    public class AIT2WareneingangsLightServiceCommandv2BaseClient : VelviTix.Service.v2.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v1.IAIT2WareneingangsLightServiceCommand, IDisposable {
        /// <summary>
        /// This is null between a Close and the next InitServiceClient, and it is only read or
        /// written under _lock.
        /// </summary>
        private VelviTix.Service.v2.IAIT2WareneingangsLightServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v2.IAIT2WareneingangsLightServiceCommand RemoteService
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
        /// When true, lost-connection failures are also reported to
        /// ServiceClientConfig.LostConnectionHandler before they are wrapped.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// This is set by container property injection. While it is unset, no connection check runs
        /// before the call.
        /// </summary>
        internal IStatusHolder StatusHolder { set => _statusHolder = value; }

        #region IAIT2WareneingangsLightServiceCommand Members

        /// <summary>
        /// The method returns nothing; returning normally means the remote call completed without a
        /// fault.
        /// </summary>
        public void CreateWareneingang(AIT2WareneingangLightPoco wareneingang) {
            try {
                // The check sits inside the try, so its failures are mapped like those of the
                // remote call.
                _statusHolder?.EnsureConnected();
                RemoteService.CreateWareneingang(wareneingang);
            } catch (FaultException<AIT2CouldNotWriteWareneingangToDataStoreException> fexCwwetds) {
                // The detail is itself an exception object, so callers catch the original
                // exception type rather than a FaultException. The channel stays open here.
                throw fexCwwetds.Detail;
            } catch (FaultException<ArgumentException> fexAe) {
                throw fexAe.Detail;
            } catch (FaultException<FormatException> fexFe) {
                throw fexFe.Detail;
            } catch (FaultException fe) {
                // Only faults not matched above reach this point. The typed clauses must come
                // first because FaultException<T> derives from FaultException.
                string typeName = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                // The server's full type name must match the local type's full name for this
                // branch to apply.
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

                // Any other fault still discards and rebuilds the channel before it is rethrown.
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
                    // If the handler throws, its exception escapes instead of the wrapped one
                    // below.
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
                // XML errors count as configuration problems and are not reported to the
                // lost-connection handler.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", xmlEx);
            }
        }

        #endregion

        public AIT2WareneingangsLightServiceCommandv2BaseClient(string uri) : this(uri, true, true, "v2/IAIT2WareneingangsLightServiceCommand") { }

        public AIT2WareneingangsLightServiceCommandv2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v2/IAIT2WareneingangsLightServiceCommand") { }

        /// <summary>
        /// A subclass can use this constructor to supply another path. The channel is built
        /// immediately and is not guarded by the mapping in CreateWareneingang.
        /// </summary>
        protected AIT2WareneingangsLightServiceCommandv2BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress) {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;

            InitServiceClient();
        }

        /// <summary>
        /// A channel is created only when none exists, so repeated calls are harmless.
        /// </summary>
        internal void InitServiceClient() {
            lock (_lock) {
                if (_remoteService == null) {
                    // The base uri must end with a slash, because the service path is appended
                    // directly.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 };

                    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas { MaxStringContentLength = 20971520, MaxArrayLength = 20971520, MaxBytesPerRead = 20971520, MaxDepth = 20971520, MaxNameTableCharCount = 20971520 };

                    // Reflection finds the property by name. A missing name would make SetValue
                    // throw a NullReferenceException.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);

                    ChannelFactory<VelviTix.Service.v2.IAIT2WareneingangsLightServiceCommand> factory = new ChannelFactory<VelviTix.Service.v2.IAIT2WareneingangsLightServiceCommand>(binding, address);

                    // This has to happen before CreateChannel opens the factory, or the behaviour
                    // is not applied.
                    foreach (System.ServiceModel.Description.OperationDescription op in factory.Endpoint.Contract.Operations) {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// A faulted channel is aborted instead of closed, because closing it would throw. Any
        /// exception from a graceful close also leads to Abort, and the field is always cleared
        /// afterwards.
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
        /// Later calls still work, because RemoteService rebuilds the channel on demand.
        /// </summary>
        public void Dispose() {
            Close();
        }
    }
}
