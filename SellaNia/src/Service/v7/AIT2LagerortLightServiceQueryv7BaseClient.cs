/*
 * Fetches the collection of LagerorteLightPocoV3 over a WCF channel to the v7
 * IAIT2LagerortLightServiceQuery contract and turns WCF, web, timeout and XML failures into the
 * application's exception types. The channel is built in the constructor and rebuilt after any
 * failure: each handler runs Close then InitServiceClient before throwing. _remoteService is the
 * only shared state, swapped under _lock and read through RemoteService, so the remote call itself
 * is not serialized.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.API;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v7;
using System.Net;
using BDS.WCF.Serialization;
using SellaNia.Helper;

namespace SellaNia.Service.v7
{
    public class AIT2LagerortLightServiceQueryv7BaseClient : IAIT2LagerortLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Null only after Close until the next InitServiceClient; RemoteService rebuilds it before
        /// a call uses it.
        /// </summary>
        private IAIT2LagerortLightServiceQuery _remoteService;
        private readonly String _serviceAddress;
        /// <summary>
        /// Concatenated directly with _serviceAddress, so its own trailing separator is needed.
        /// </summary>
        private readonly String _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Gates ServiceClientConfig.LostConnectionHandler for communication, web and timeout
        /// failures only.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional; when null no connection check precedes the call.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        public IEnumerable<LagerorteLightPocoV3> GetLagerorteLightPocos()
        {
            try
            {
                // Runs inside the try, so this check's failures share the handling below.
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                // The sequence returned by the channel is handed on as is, without a local copy or
                // null check.
                return RemoteService.GetLagerorteLightPocos();
            }
            catch (FaultException fault)
            {
                // Caught ahead of CommunicationException, its base type, so faults are not treated
                // as lost connections. Only FaultException<ExceptionDetail> exposes a server type
                // name; any other fault goes straight to the plain rethrow.
                var ex = fault as FaultException<ExceptionDetail>;

                if (ex != null &&
                    ex.Detail != null &&
                    ex.Detail.Type != null &&
                    ex.Detail.Type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // The channel is dropped and rebuilt before each throw so the next call starts
                    // fresh.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", fault);
                }
                if (ex != null &&
                   ex.Detail != null &&
                   ex.Detail.Type != null &&
                   ex.Detail.Type.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    // A server-side AIT2LostWCFRemoteException is renamed to
                    // AIT2RemoteLostWCFRemoteException so callers can tell it from a local
                    // transport loss.
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fault);
                }
                Close();
                InitServiceClient();
                throw fault;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException must precede its base CommunicationException to be mapped
                // to a configuration error.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                // The handler sees an already rebuilt channel; the lost-connection exception is
                // thrown afterwards regardless.
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                // Not a CommunicationException subclass, so it is handled separately, as is
                // TimeoutException below.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                // Response reading errors become a configuration error with an empty message.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }


        /// <summary>
        /// Enables both handlers and uses the fixed v7 query path.
        /// </summary>
        public AIT2LagerortLightServiceQueryv7BaseClient(String uri)
            : this(uri, true, true, "v7/IAIT2LagerortLightServiceQuery") { }

        public AIT2LagerortLightServiceQueryv7BaseClient(String uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IAIT2LagerortLightServiceQuery") { }

        /// <summary>
        /// Re-entrant lock shared by Close, InitServiceClient and RemoteService.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2LagerortLightServiceQuery RemoteService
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
        /// Settings are stored before InitServiceClient uses them; subclasses may pass another
        /// serviceAddress.
        /// </summary>
        protected AIT2LagerortLightServiceQueryv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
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
                // Returns early when a channel exists, so repeated calls create at most one.
                if (_remoteService != null)
                {
                    return;
                }

                var endpoint = new EndpointAddress(_uri + _serviceAddress.ToString());
                var binding = new BasicHttpBinding();
                // The message size and every quota below share 20971520, replacing the binding's
                // smaller defaults.
                binding.MaxReceivedMessageSize = 20971520;
                var properties = new XmlDictionaryReaderQuotas
                {
                    MaxStringContentLength = 20971520,
                    MaxArrayLength = 20971520,
                    MaxBytesPerRead = 20971520,
                    MaxDepth = 20971520,
                    MaxNameTableCharCount = 20971520
                };
                // Sets the binding's ReaderQuotas through reflection to the object above.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, properties, null);
                var channelFactory = new ChannelFactory<IAIT2LagerortLightServiceQuery>(binding, endpoint);
                foreach(var op in channelFactory.Endpoint.Contract.Operations)
                {
                    // Behaviours go in before CreateChannel, after which the description is fixed.
                    op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }
                // The next line gives this channel a ten-minute OperationTimeout.
                _remoteService = channelFactory.CreateChannel();
                ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
            }
        }

        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    return;
                }

                try
                {
                    // Faulted channels are aborted; a Close that throws also falls back to Abort.
                    if (((ICommunicationObject)_remoteService).State == CommunicationState.Faulted)
                    {
                        ((ICommunicationObject)_remoteService).Abort();
                    }
                    else
                    {
                        ((ICommunicationObject)_remoteService).Close();
                    }
                }
                catch (Exception)
                {
                    ((ICommunicationObject)_remoteService).Abort();
                }
                // Always cleared, so Close can repeat safely and the next access rebuilds.
                _remoteService = null;
            }
        }

        /// <summary>
        /// Only closes the channel; a later call rebuilds it through RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
