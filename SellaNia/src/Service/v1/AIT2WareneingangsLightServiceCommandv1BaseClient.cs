/*
 * Calls the remote goods-receipt command service over a WCF basic HTTP channel, with one wrapper
 * for CreateWareneingang. The wrapper runs the optional readiness check, then sends the receipt
 * through the channel from RemoteService. Typed faults declared by the service are unwrapped into
 * their detail exceptions. Other caught failures reset the channel and are thrown again, most of
 * the time wrapped. InitServiceClient, Close and RemoteService share _lock and the _remoteService
 * field.
 */
using AIT2.Poco.Light;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v1;
using BDS.WCF.Serialization;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SellaNia.Service.v1
{
    public class AIT2WareneingangsLightServiceCommandv1BaseClient : IAIT2WareneingangsLightServiceCommand, IDisposable
    {
        /// <summary>
        /// Null after Close until InitServiceClient or RemoteService builds the next channel.
        /// </summary>
        private IAIT2WareneingangsLightServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, the lost-connection callback in ServiceClientConfig is told about connection
        /// failures.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// While null, no readiness check is made before sending.
        /// </summary>
        private IStatusHolder _statusHolder;
        /// <summary>
        /// Set through Unity property injection by the v1 SetupContainer.
        /// </summary>
        internal IStatusHolder StatusHolder { set => _statusHolder = value; }

        #region Service
        public void CreateWareneingang(AIT2WareneingangLightPoco wareneingang)
        {

            try
            {
                if (_statusHolder != null)
                {
                    // Throws before anything is sent when the data service is not ready, and
                    // bypasses every catch below.
                    _statusHolder.EnsureConnected();
                }
                // The receipt is passed on as given; no check is made here.
                RemoteService.CreateWareneingang(wareneingang);
            }
            catch (FaultException<AIT2CouldNotWriteWareneingangToDataStoreException> ex)
            {
                // Typed faults throw their detail exception itself and leave the channel open,
                // unlike the paths below; they must stay above the plain FaultException catch,
                // which would otherwise take them.
                throw ex.Detail;
            }
            catch (FaultException<ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<FormatException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                // Without an ExceptionDetail, for example a fault that carries no exception
                // detail, detailType stays null and the fault goes to the generic path.
                var detailType = (ex as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                }
                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                }
                // A fault of unknown type still resets the channel before the same fault is thrown
                // again.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // Must stay before the CommunicationException catch, which is its base type, just
                // like the FaultException catches above.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // The handler runs after the channel is rebuilt; an exception from it replaces the
                // wrapped one.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (System.Net.WebException ex)
            {
                // WebException derives from neither CommunicationException nor TimeoutException,
                // so it needs its own catch.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (System.Xml.XmlException ex)
            {
                // A reply that cannot be read as XML is reported as a configuration error.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }
        #endregion

        #region ConnectionHelpers
        /// <summary>
        /// Single-uri constructor, used by the container: both handler flags on and this contract's
        /// v1 address.
        /// </summary>
        public AIT2WareneingangsLightServiceCommandv1BaseClient(string uri) : this(uri, true, true, @"v1/IAIT2WareneingangsLightServiceCommand")
        {
        }

        public AIT2WareneingangsLightServiceCommandv1BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, @"v1/IAIT2WareneingangsLightServiceCommand")
        {
        }

        /// <summary>
        /// Taken by InitServiceClient, Close and RemoteService; reentrant, so the getter may call
        /// InitServiceClient while holding it.
        /// </summary>
        readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2WareneingangsLightServiceCommand RemoteService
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
        /// The channel is built in the constructor, so an invalid combined address throws at
        /// construction.
        /// </summary>
        protected AIT2WareneingangsLightServiceCommandv1BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // Plain concatenation: uri must end in '/' for
                    // 'v1/IAIT2WareneingangsLightServiceCommand' to become its own path segment.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    var binding = new BasicHttpBinding();
                    // The reader quotas below use the same limit of 20971520.
                    binding.MaxReceivedMessageSize = 20971520;

                    var quotas = new System.Xml.XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };

                    // The property is found by name at run time and assigned the quota object
                    // above.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channelFactory = new ChannelFactory<IAIT2WareneingangsLightServiceCommand>(binding, address);
                    // Formatter behaviors must be added before CreateChannel builds the channel
                    // from this description.
                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // The following cast works because WCF proxies implement IContextChannel; each
                    // send may take up to ten minutes.
                    _remoteService = channelFactory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new System.TimeSpan(0, 10, 0);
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
                        // Abort for a faulted channel, graceful Close otherwise, and Abort again
                        // if Close throws.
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
                    // Cleared on every path so the next access builds a new channel.
                    _remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
