/*
 * Fetches the user list over a WCF channel to the v7 IAIT2UserLightServiceQuery contract and turns
 * failures into the application's exception types. A typed AIT2NotSupportedInDSModeException fault
 * is rethrown as its detail and leaves the channel in place. Every other WCF, web, timeout or XML
 * failure closes the channel and builds a new one before throwing. _remoteService is the only
 * shared state, swapped under _lock by Close and InitServiceClient and read through RemoteService.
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
    /// <summary>
    /// Implements both the v7 and v6 user query contracts; GetUsers serves both through the one v7
    /// channel.
    /// </summary>
    public class AIT2UserLightServiceQueryv7BaseClient : IAIT2UserLightServiceQuery, VelviTix.Service.v6.IAIT2UserLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Null only after Close until the next InitServiceClient; RemoteService rebuilds it before
        /// use.
        /// </summary>
        private IAIT2UserLightServiceQuery _remoteService;
        private readonly String _serviceAddress;
        /// <summary>
        /// Concatenated with _serviceAddress without a separator.
        /// </summary>
        private readonly String _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Gates ServiceClientConfig.LostConnectionHandler for communication, web and timeout
        /// failures only.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional; when null the connection check is skipped.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        public List<UserLightPocoV1> GetUsers()
        {
            try
            {
                if (_statusHolder != null) _statusHolder.EnsureConnected();
                // Called through the v6 contract view of the channel; the list is returned
                // unchanged.
                return ((VelviTix.Service.v6.IAIT2UserLightServiceQuery)RemoteService).GetUsers();
            }
            catch (FaultException<AIT2NotSupportedInDSModeException> detail)
            {
                // The detail object itself is thrown, and unlike every other path the channel is
                // not reset. This catch has to stay ahead of the general FaultException handler,
                // which would otherwise take it first.
                throw detail.Detail;
            }
            catch (FaultException fault)
            {
                // Ahead of CommunicationException, its base, so faults never count as lost
                // connections; only FaultException<ExceptionDetail> names the server type.
                var ex = fault as FaultException<ExceptionDetail>;

                if (ex != null &&
                    ex.Detail != null &&
                    ex.Detail.Type != null &&
                    ex.Detail.Type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // Reset before throwing so the next call does not reuse a possibly faulted
                    // channel.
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
                    // Server-reported losses become AIT2RemoteLostWCFRemoteException, distinct
                    // from the local transport-loss exception.
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fault);
                }
                Close();
                InitServiceClient();
                throw fault;
            }
            catch (ServerTooBusyException ex)
            {
                // Must precede its base CommunicationException to be mapped to a configuration
                // error.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                Close();
                InitServiceClient();
                // Runs on the already rebuilt channel; the lost-connection exception follows
                // regardless.
                if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(ex);
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                // WebException and TimeoutException need their own handlers because they are not
                // CommunicationException subclasses.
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
                // Response reading errors map to a configuration error with an empty message.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }


        /// <summary>
        /// Enables both handlers and uses the fixed v7 user query path.
        /// </summary>
        public AIT2UserLightServiceQueryv7BaseClient(String uri)
            : this(uri, true, true, "v7/IAIT2UserLightServiceQuery") { }

        public AIT2UserLightServiceQueryv7BaseClient(String uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IAIT2UserLightServiceQuery") { }

        /// <summary>
        /// Re-entrant lock shared by Close, InitServiceClient and RemoteService.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2UserLightServiceQuery RemoteService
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
        /// Settings are stored before InitServiceClient reads them.
        /// </summary>
        protected AIT2UserLightServiceQueryv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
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
                // Early return keeps repeated calls to at most one channel.
                if (_remoteService != null)
                {
                    return;
                }

                var endpoint = new EndpointAddress(_uri + _serviceAddress.ToString());
                var binding = new BasicHttpBinding();
                // One shared limit, 20971520, for the message size and all reader quotas.
                binding.MaxReceivedMessageSize = 20971520;
                var properties = new XmlDictionaryReaderQuotas
                {
                    MaxStringContentLength = 20971520,
                    MaxArrayLength = 20971520,
                    MaxBytesPerRead = 20971520,
                    MaxDepth = 20971520,
                    MaxNameTableCharCount = 20971520
                };
                // Sets ReaderQuotas through reflection.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, properties, null);
                var channelFactory = new ChannelFactory<IAIT2UserLightServiceQuery>(binding, endpoint);
                foreach(var op in channelFactory.Endpoint.Contract.Operations)
                {
                    // Added before CreateChannel fixes the description.
                    op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }
                // A ten-minute OperationTimeout is applied next.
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
                    // Faulted channels are aborted; a failing Close also ends in Abort.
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
                // Always cleared, so the next access rebuilds the channel.
                _remoteService = null;
            }
        }

        /// <summary>
        /// Only closes the channel; the instance can still be used afterwards.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
