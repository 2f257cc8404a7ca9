/*
 * Calls the remote goods-receipt query service over a WCF basic HTTP channel, with one wrapper
 * that returns the confirmed orders. The wrapper checks readiness when a status holder is set,
 * then reads through the channel from RemoteService. Every caught failure closes the channel and
 * builds a new one before it is thrown again, most of the time wrapped in a data-service
 * exception. InitServiceClient, Close and RemoteService share _lock and the _remoteService field.
 */
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v1;
using BDS.WCF.Serialization;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SellaNia.Service.v1
{
    public class AIT2WareneingangsLightServiceQueryv1BaseClient : IAIT2WareneingangsLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Null only between Close and the next build of the channel.
        /// </summary>
        private IAIT2WareneingangsLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Controls whether connection failures also reach
        /// ServiceClientConfig.LostConnectionHandler.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// Optional; without it the query goes straight to the channel.
        /// </summary>
        private IStatusHolder _statusHolder;
        internal IStatusHolder StatusHolder { set => _statusHolder = value; }

        #region Service
        public BestaetigteBestellungenV1 GetBestaetigteBestellungen()
        {

            try
            {
                // A not-ready data service raises its exception here, before any call on the
                // channel, and no catch below takes it.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                return RemoteService.GetBestaetigteBestellungen();
            }
            catch (FaultException ex)
            {
                // Only a fault carrying an ExceptionDetail yields a type name; all other faults
                // fall through to the generic rethrow.
                var detailType = (ex as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                }
                // A remote-side connection loss gets its own wrapper type, apart from local
                // connection failures.
                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                }
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // Kept above the CommunicationException catch, since ServerTooBusyException
                // derives from it.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // Covers the remaining WCF communication errors; the channel is rebuilt before the
                // handler is called.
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
                // TimeoutException, raised for example when OperationTimeout runs out, gets the
                // same lost-connection handling.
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
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }
        #endregion

        #region ConnectionHelpers
        /// <summary>
        /// Constructor selected by the container through its single uri argument, with both flags
        /// on.
        /// </summary>
        public AIT2WareneingangsLightServiceQueryv1BaseClient(string uri) : this(uri, true, true, @"v1/IAIT2WareneingangsLightServiceQuery")
        {
        }

        public AIT2WareneingangsLightServiceQueryv1BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, @"v1/IAIT2WareneingangsLightServiceQuery")
        {
        }

        /// <summary>
        /// Guards _remoteService; each of InitServiceClient, Close and RemoteService takes it.
        /// </summary>
        readonly object _lock = new object();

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
        /// <summary>
        /// Builds the channel at once, so an address that cannot be parsed throws during
        /// construction.
        /// </summary>
        protected AIT2WareneingangsLightServiceQueryv1BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // uri needs a trailing '/' because the service address is simply appended.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    var binding = new BasicHttpBinding();
                    binding.MaxReceivedMessageSize = 20971520;

                    var quotas = new System.Xml.XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };

                    // The reader quotas are assigned through a property found by name at run time.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channelFactory = new ChannelFactory<IAIT2WareneingangsLightServiceQuery>(binding, address);
                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // Operation behaviors were added before this point, so the new channel
                    // includes them; the timeout set next allows ten minutes per call.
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
                        // A faulted channel is aborted, and a failed graceful Close also ends in
                        // Abort.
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
                    // The field is cleared in every case so that RemoteService builds a new
                    // channel.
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
