/*
 * Calls the remote article query service over a WCF basic HTTP channel, with one wrapper for
 * GetSortiment and one for GetLagerstand. Each wrapper first runs the optional readiness check and
 * then calls the channel it gets through RemoteService. On every caught failure the wrapper closes
 * the channel and builds a new one at once, so the next call on the same instance starts fresh. It
 * then throws the failure again, most of the time wrapped in one of the data-service exception
 * types. InitServiceClient, Close and RemoteService share _lock and the _remoteService field, and
 * Dispose releases the channel.
 */
using AIT2.Poco.Light;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v1;
using BDS.WCF.Serialization;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SellaNia.Service.v1
{
    public class AIT2ArtikelLightServiceQueryv1BaseClient : IAIT2ArtikelLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Null between Close and the next InitServiceClient; RemoteService fills it again on
        /// demand.
        /// </summary>
        private IAIT2ArtikelLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, connection failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// Optional: while it is null, the calls skip the readiness check.
        /// </summary>
        private IStatusHolder _statusHolder;
        /// <summary>
        /// Write-only; the v1 SetupContainer asks Unity to inject it by name after construction.
        /// </summary>
        internal IStatusHolder StatusHolder { set => _statusHolder = value; }

        #region Service
        public List<AIT2ArtikelLightPoco> GetSortiment()
        {

            try
            {
                // The readiness check runs before the channel is touched, and its exceptions match
                // none of the catches below, so they reach the caller unchanged and leave the
                // channel alone.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                return RemoteService.GetSortiment();
            }
            catch (FaultException ex)
            {
                // A fault carries an ExceptionDetail only when the service sends one; any other
                // fault gives null here and takes the generic path at the end of this block.
                var detailType = (ex as FaultException<ExceptionDetail>)?.Detail?.Type;
                // The match compares the server-side type name with the local type's full name, so
                // a rename or namespace change on either side breaks it.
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
                    // This wrapper type differs from the one thrown for local connection failures
                    // below, so callers can tell a loss reported by the remote service from losing
                    // the connection to it.
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                }
                // Any other fault: the channel is reset and the same fault object is thrown again.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException and FaultException both derive from
                // CommunicationException, so their catches must stay above the
                // CommunicationException one, or they would fall into the lost-connection path.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // Also takes the other CommunicationException subtypes, such as
                // EndpointNotFoundException. The channel is already rebuilt when the handler runs,
                // and an exception thrown by the handler replaces the one below.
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
                // WebException and TimeoutException are not CommunicationExceptions, hence their
                // own catches with the same handling.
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
                // An XML error, such as a reply that cannot be parsed, counts as a configuration
                // error, not as a lost connection.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Same sequence as GetSortiment; a null count from the service is returned as null.
        /// </summary>
        public int? GetLagerstand(int artikelTypNr)
        {

            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                // artikelTypNr is forwarded without any check here.
                return RemoteService.GetLagerstand(artikelTypNr);
            }
            catch (FaultException ex)
            {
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
                Close();
                InitServiceClient();
                throw ex;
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
        /// The v1 SetupContainer selects this constructor through its single uri argument: both
        /// handler flags on, and the v1 address of this contract appended to uri.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv1BaseClient(string uri) : this(uri, true, true, @"v1/IAIT2ArtikelLightServiceQuery")
        {
        }

        public AIT2ArtikelLightServiceQueryv1BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, @"v1/IAIT2ArtikelLightServiceQuery")
        {
        }

        /// <summary>
        /// This lock guards _remoteService between InitServiceClient and Close. The service calls
        /// read the field through RemoteService, under the lock.
        /// </summary>
        readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2ArtikelLightServiceQuery RemoteService
        {
            get
            {
                // Monitor locks are reentrant, so InitServiceClient can take _lock again while
                // this getter already holds it.
                lock (_lock)
                {
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        /// <summary>
        /// Protected so a derived client can pass another service address. The channel is built at
        /// once, so a uri that does not form a valid address throws here, not on the first call.
        /// </summary>
        protected AIT2ArtikelLightServiceQueryv1BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // uri and the service address are joined by plain concatenation, so uri must
                    // end in '/'; otherwise the host path and 'v1/...' run together.
                    EndpointAddress address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    var binding = new BasicHttpBinding();
                    // 20971520 is 20 × 1024 × 1024; the reader quotas below use the same number.
                    binding.MaxReceivedMessageSize = 20971520;

                    var quotas = new System.Xml.XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };

                    // Replaces the binding's reader quotas with the ones above, finding the
                    // property by name at run time.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var channelFactory = new ChannelFactory<IAIT2ArtikelLightServiceQuery>(binding, address);
                    // Behaviors go onto each operation before CreateChannel, because the channel
                    // is built from the factory's description at that point.
                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // WCF channel proxies implement IContextChannel, so the next line can cast and
                    // give each call up to TimeSpan(0, 10, 0), ten minutes, before a
                    // TimeoutException.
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
                        // A faulted channel can only be aborted, not closed gracefully; a graceful
                        // Close that throws, for example on timeout, is also followed by Abort.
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
                    // The field is cleared on every path, so InitServiceClient or RemoteService
                    // builds a new channel next time.
                    _remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            // Calling Dispose twice is harmless, since the second Close finds the field null.
            Close();
        }
        #endregion
    }
}
