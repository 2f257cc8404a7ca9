/*
 * Wraps a WCF channel to the v7 IAIT2InventurLightServiceQuery contract, so callers make plain
 * method calls and see the application's exception types instead of raw WCF errors. The
 * constructor builds the channel at once through InitServiceClient. Each public call first runs
 * the optional StatusHolder check and then takes the channel from RemoteService. On failure it
 * runs Close then InitServiceClient, so a fresh channel is in place before the error is rethrown
 * or translated. _remoteService is the only state shared between calls, and only its swap is
 * serialized by _lock, not the remote call.
 */
using System;
using System.ServiceModel;
using System.Xml;
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v7;
using System.Net;
using BDS.WCF.Serialization;
using SellaNia.Helper;

namespace SellaNia.Service.v7
{
    /// <summary>
    /// Implements the v7, v6 and v3 query contracts together, so one instance can be handed to code
    /// written against any of them; both operations forward to the same v7 channel.
    /// </summary>
    public class AIT2InventurLightServiceQueryv7BaseClient : IAIT2InventurLightServiceQuery, VelviTix.Service.v6.IAIT2InventurLightServiceQuery, VelviTix.Service.v3.IAIT2InventurLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Null only between Close and the next InitServiceClient; calls reach it through
        /// RemoteService, which rebuilds it first, so a call never runs on null.
        /// </summary>
        private IAIT2InventurLightServiceQuery _remoteService;
        /// <summary>
        /// Joined to _uri by plain string concatenation in InitServiceClient with no separator
        /// added, so _uri has to end with its own separator.
        /// </summary>
        private readonly String _serviceAddress;
        private readonly String _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, transport failures (communication, web, timeout) are also passed to
        /// ServiceClientConfig.LostConnectionHandler; faults, busy-server and XML errors never
        /// reach it.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional; when null the connection check before each call is skipped.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        public PermInventurenLightPocoV3 GetPermanenteInventuren()
        {
            // EnsureConnected runs inside the try, so any WCF, web, timeout or XML exception it
            // raises gets the same reset-and-translate handling as the remote call itself.
            try
            {
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                // Called through the v6 contract view of the channel; the result goes back to the
                // caller unchanged.
                return ((VelviTix.Service.v6.IAIT2InventurLightServiceQuery)RemoteService).GetPermanenteInventuren();
            }
            catch (FaultException fault)
            {
                // FaultException is caught before CommunicationException, which it derives from,
                // so server faults never count as a lost connection. Only
                // FaultException<ExceptionDetail> carries a server type name to match; any other
                // fault leaves ex null and falls through to the plain rethrow.
                var ex = fault as FaultException<ExceptionDetail>;

                // Detail.Type holds the server exception's full type name, compared ordinally with
                // the local AIT2OfflineModusException name; a match becomes a new local
                // AIT2OfflineModusException with the fault as inner exception.
                if (ex != null &&
                    ex.Detail != null &&
                    ex.Detail.Type != null &&
                    ex.Detail.Type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // Every handler drops and rebuilds the channel before throwing, because a
                    // channel that saw an error can be left faulted and unusable for the next
                    // call.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", fault);
                }
                // A server-side AIT2LostWCFRemoteException is reported as
                // AIT2RemoteLostWCFRemoteException, which keeps it apart from the local
                // AIT2LostWCFRemoteException thrown below for transport failures.
                if (ex != null &&
                   ex.Detail != null &&
                   ex.Detail.Type != null &&
                   ex.Detail.Type.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fault);
                }
                Close();
                InitServiceClient();
                // Any other fault is rethrown as the same object once the channel has been reset.
                throw fault;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException also derives from CommunicationException, so it must be
                // caught ahead of that handler to become a configuration error rather than a lost
                // connection.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // Any remaining CommunicationException, EndpointNotFoundException included, is
                // treated as a lost connection.
                Close();
                InitServiceClient();
                // The handler runs after the channel has been rebuilt, and the translated
                // exception is still thrown when the handler returns normally.
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                // WebException and TimeoutException are not CommunicationException subclasses, so
                // each has its own handler with the same lost-connection treatment.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (TimeoutException ex)
            {
                // A call that runs past the ten-minute OperationTimeout set in InitServiceClient
                // ends up here.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                // An XmlException from reading the response is mapped, like the busy-server case,
                // to a configuration error with an empty message.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }

        public int GetInvGebuchtFor(int artikelTypNr, DateTime utcInventurStart)
        {
            try
            {
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                // Same guard and error mapping as GetPermanenteInventuren, but routed through the
                // v3 contract view of the channel; both arguments are passed on unchanged.
                return ((VelviTix.Service.v3.IAIT2InventurLightServiceQuery)RemoteService).GetInvGebuchtFor(artikelTypNr, utcInventurStart);
            }
            catch (FaultException fault)
            {
                var ex = fault as FaultException<ExceptionDetail>;

                if (ex != null &&
                    ex.Detail != null &&
                    ex.Detail.Type != null &&
                    ex.Detail.Type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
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
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fault);
                }
                Close();
                InitServiceClient();
                throw fault;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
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
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }


        /// <summary>
        /// Enables both handlers and uses the fixed v7 contract path as the service address; the
        /// three-argument overload below lets the caller choose the handler flags.
        /// </summary>
        public AIT2InventurLightServiceQueryv7BaseClient(String uri)
            : this(uri, true, true, "v7/IAIT2InventurLightServiceQuery") { }

        public AIT2InventurLightServiceQueryv7BaseClient(String uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IAIT2InventurLightServiceQuery") { }

        /// <summary>
        /// Guards the swap of _remoteService between Close and InitServiceClient, and its read in
        /// RemoteService; the remote call itself runs without the lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2InventurLightServiceQuery RemoteService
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
        /// Stores every setting before InitServiceClient, which reads them, so the channel exists
        /// once construction returns. A subclass can pass its own serviceAddress, and a failure
        /// while building the channel surfaces from the constructor.
        /// </summary>
        protected AIT2InventurLightServiceQueryv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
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
                // With a channel present it returns at once, which lets RemoteService call it on
                // every access. The lock is re-entrant, so entering it again while RemoteService
                // already holds _lock does not deadlock.
                if (_remoteService != null)
                {
                    return;
                }

                var endpoint = new EndpointAddress(_uri + _serviceAddress.ToString());
                var binding = new BasicHttpBinding();
                // The message size limit and every reader quota below share the same 20971520
                // value, so a response is bounded by that one figure instead of the binding's much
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
                // Replaces the binding's ReaderQuotas through reflection with the object built
                // above.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, properties, null);
                // A new factory is built for each channel and is held only by this local.
                var channelFactory = new ChannelFactory<IAIT2InventurLightServiceQuery>(binding, endpoint);
                foreach(var op in channelFactory.Endpoint.Contract.Operations)
                {
                    // Added to every contract operation before CreateChannel, because the
                    // factory's description is fixed once a channel is created from it.
                    op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }
                // The line after this sets a ten-minute per-call timeout; a call running longer
                // throws TimeoutException.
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
                    // A faulted channel cannot be closed gracefully, so it is aborted. Otherwise
                    // Close is tried, and any exception from it falls back to Abort.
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
                // Cleared on every path, so the next RemoteService access builds a new channel; a
                // repeated Close finds null and returns.
                _remoteService = null;
            }
        }

        /// <summary>
        /// Closing is the only cleanup; a later call still works because RemoteService rebuilds the
        /// channel on demand.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
