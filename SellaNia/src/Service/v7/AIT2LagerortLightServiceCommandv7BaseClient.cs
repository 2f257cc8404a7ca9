/*
 * Sends UpdateLagerortForArtikelList over a WCF channel to the v7 IAIT2LagerortLightServiceCommand
 * contract and turns WCF, web, timeout and XML failures into the application's exception types.
 * The constructor opens the channel right away. After any failure the handler closes the channel
 * and builds a replacement before throwing, so the instance stays usable. _remoteService is the
 * only shared state: Close and InitServiceClient swap it under _lock, and calls read it through
 * RemoteService.
 */
using System;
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
    public class AIT2LagerortLightServiceCommandv7BaseClient : IAIT2LagerortLightServiceCommand, IDisposable
    {
        /// <summary>
        /// Null only after Close until the next InitServiceClient; calls reach it through
        /// RemoteService, which rebuilds it first.
        /// </summary>
        private IAIT2LagerortLightServiceCommand _remoteService;
        private readonly String _serviceAddress;
        /// <summary>
        /// Concatenated with _serviceAddress without a separator, so it needs its own trailing one.
        /// </summary>
        private readonly String _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Gates ServiceClientConfig.LostConnectionHandler for communication, web and timeout
        /// failures only.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional, set through the internal write-only StatusHolder property; when null no
        /// connection check precedes the call.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        public void UpdateLagerortForArtikelList(UmlagerungPocoV1 umlagerungPoco)
        {
            try
            {
                // Inside the try, so failures of this check get the same reset-and-translate
                // handling as the remote call.
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                // Returns nothing; the remote call either completes or throws, and each throw is
                // handled below.
                RemoteService.UpdateLagerortForArtikelList(umlagerungPoco);
            }
            catch (FaultException fault)
            {
                // This handler sits ahead of CommunicationException, its base, so faults never
                // count as lost connections. Only a FaultException<ExceptionDetail> names the
                // server exception type; other faults skip both checks.
                var ex = fault as FaultException<ExceptionDetail>;

                if (ex != null &&
                    ex.Detail != null &&
                    ex.Detail.Type != null &&
                    ex.Detail.Type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // The channel is reset before each throw so the next call does not reuse one
                    // that may be faulted.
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
                    // A server-reported AIT2LostWCFRemoteException becomes
                    // AIT2RemoteLostWCFRemoteException, distinct from the local one thrown for
                    // transport failures.
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fault);
                }
                Close();
                InitServiceClient();
                throw fault;
            }
            catch (ServerTooBusyException ex)
            {
                // Caught before CommunicationException, which it derives from, so a busy server
                // becomes a configuration error.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                // The channel is already rebuilt when the handler runs, and the lost-connection
                // exception follows regardless.
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                // WebException and TimeoutException lie outside the CommunicationException
                // hierarchy and need their own handlers.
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
                // Reading errors in the response map to a configuration error with an empty
                // message.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }


        /// <summary>
        /// Enables both handlers and uses the fixed v7 command path.
        /// </summary>
        public AIT2LagerortLightServiceCommandv7BaseClient(String uri)
            : this(uri, true, true, "v7/IAIT2LagerortLightServiceCommand") { }

        public AIT2LagerortLightServiceCommandv7BaseClient(String uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IAIT2LagerortLightServiceCommand") { }

        /// <summary>
        /// Shared by Close, InitServiceClient and RemoteService; re-entrant, so RemoteService can
        /// call InitServiceClient while holding it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2LagerortLightServiceCommand RemoteService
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
        /// Fields are set before InitServiceClient reads them; a subclass may supply a different
        /// serviceAddress.
        /// </summary>
        protected AIT2LagerortLightServiceCommandv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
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
                // Returns early when a channel exists, so repeated calls from RemoteService and
                // the catch handlers build at most one.
                if (_remoteService != null)
                {
                    return;
                }

                var endpoint = new EndpointAddress(_uri + _serviceAddress.ToString());
                var binding = new BasicHttpBinding();
                // Every limit here uses one value, 20971520, so large payloads are not cut off by
                // the binding's smaller defaults.
                binding.MaxReceivedMessageSize = 20971520;
                var properties = new XmlDictionaryReaderQuotas
                {
                    MaxStringContentLength = 20971520,
                    MaxArrayLength = 20971520,
                    MaxBytesPerRead = 20971520,
                    MaxDepth = 20971520,
                    MaxNameTableCharCount = 20971520
                };
                // Installs the quotas object through reflection on the binding's ReaderQuotas
                // property.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, properties, null);
                var channelFactory = new ChannelFactory<IAIT2LagerortLightServiceCommand>(binding, endpoint);
                foreach(var op in channelFactory.Endpoint.Contract.Operations)
                {
                    // Behaviours must be added before CreateChannel, since the factory's
                    // description is fixed from then on.
                    op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }
                // A ten-minute OperationTimeout is set on the new channel next; longer calls throw
                // TimeoutException.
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
                    // Faulted channels are aborted because a graceful Close would fail; a failing
                    // Close also ends in Abort.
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
                // Always cleared, so a second Close returns early and the next use rebuilds.
                _remoteService = null;
            }
        }

        /// <summary>
        /// Only closes the channel; RemoteService would build a new one on a later call.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
