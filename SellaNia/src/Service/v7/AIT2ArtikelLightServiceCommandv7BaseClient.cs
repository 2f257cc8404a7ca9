/*
 * Wraps a WCF channel to a remote command service and exposes three operations through it. Each
 * call first asks the optional status holder to ensure a connection, then goes through
 * RemoteService, which rebuilds the channel under a shared lock if an earlier failure closed it.
 * Declared faults are unwrapped to their detail exception. Other fault, transport, timeout and XML
 * errors close and rebuild the channel, then are rethrown as this library's exceptions.
 * InitServiceClient and Close are the only places that create or discard the channel, and both
 * hold the same lock.
 */
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using System;
using System.Net;
using System.ServiceModel;
using System.Xml;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v7
{
    /// <summary>
    /// One set of public methods satisfies both the v7 and v6 interfaces, so callers of either
    /// version reach the same v7 channel.
    /// </summary>
    public class AIT2ArtikelLightServiceCommandv7BaseClient : VelviTix.Service.v7.IAIT2ArtikelLightServiceCommand, VelviTix.Service.v6.IAIT2ArtikelLightServiceCommand, IDisposable
    {
        /// <summary>
        /// Null between a Close and the next InitServiceClient; it is only read or written under
        /// _lock, either directly or through RemoteService.
        /// </summary>
        private VelviTix.Service.v7.IAIT2ArtikelLightServiceCommand _remoteService;
        /// <summary>
        /// Joined to _uri by plain concatenation with no separator, so with the default relative
        /// address the uri must end in a slash, e.g. a base ending in '/' followed by
        /// 'v7/IAIT2ArtikelLightServiceCommand'.
        /// </summary>
        private readonly string _serviceAddress;

        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapping exception is thrown;
        /// ServerTooBusy and XML failures are not.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder = null;
        /// <summary>
        /// Write-only; while it stays null, calls skip the EnsureConnected check and go straight to
        /// the channel.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        public void UpdateVerkaufsLagerKapazitaet(ArtikelVerkaufsLagerLightKapazitaetPoco capacity)
        {
            try
            {
                if (_statusHolder != null)
                    _statusHolder.EnsureConnected();

                RemoteService.UpdateVerkaufsLagerKapazitaet(capacity);
            }
            catch (FaultException<AIT2ElementNotFoundException> e)
            {
                // A declared fault carries the service's own exception as Detail, which is
                // rethrown as is; the channel is not reset here, so the next call reuses it.
                throw e.Detail;
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> e)
            {
                throw e.Detail;
            }
            catch (FaultException e)
            {
                // An undeclared server exception arrives as FaultException<ExceptionDetail> whose
                // Type is that exception's full type name; any other fault, or a missing detail,
                // gives null and falls through to the generic branch.
                var typ = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (typ != null && typ.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // Closing and then reinitialising leaves a fresh channel in place before the
                    // error propagates, so a caller that retries gets a new connection.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
                if (typ != null && typ.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
                }
                // Any other fault also resets the channel and rethrows the same FaultException.
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                // ServerTooBusyException and FaultException both derive from
                // CommunicationException, so their catch blocks must stay above the
                // CommunicationException one or they would never be reached.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (XmlException e)
            {
                // A malformed or over-quota message is reported as a configuration problem rather
                // than as a lost connection.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
        }

        /// <summary>
        /// Follows the same call and error pattern as UpdateVerkaufsLagerKapazitaet but declares
        /// only CouldNotWriteToDataStore and NotSupportedInDSMode faults.
        /// </summary>
        public void ExecuteLagerkorrektur(AIT2LagerstaendeLightPocoV1 neueLagerstaende, LagerkorrekturGrundLightPocoV1 grund, UserLightPocoV1 user)
        {
            try
            {
                if (_statusHolder != null)
                    _statusHolder.EnsureConnected();

                RemoteService.ExecuteLagerkorrektur(neueLagerstaende, grund, user);
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> e)
            {
                throw e.Detail;
            }
            catch (FaultException<AIT2NotSupportedInDSModeException> e)
            {
                throw e.Detail;
            }
            catch (FaultException e)
            {
                // A declared fault not listed above, such as an ElementNotFound fault here, is not
                // a FaultException<ExceptionDetail>, so typ is null and it ends in the generic
                // branch with a channel reset.
                var typ = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (typ != null && typ.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
                if (typ != null && typ.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
                }
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (XmlException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
        }

        /// <summary>
        /// Unwraps all three declared fault types; everything else follows the same reset-and-wrap
        /// pattern as the other two methods.
        /// </summary>
        public void CreateInventurvormerkung(int artikelTypNr)
        {
            try
            {
                if (_statusHolder != null)
                    _statusHolder.EnsureConnected();

                RemoteService.CreateInventurvormerkung(artikelTypNr);
            }
            catch (FaultException<AIT2ElementNotFoundException> e)
            {
                throw e.Detail;
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> e)
            {
                throw e.Detail;
            }
            catch (FaultException<AIT2NotSupportedInDSModeException> e)
            {
                throw e.Detail;
            }
            catch (FaultException e)
            {
                var typ = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (typ != null && typ.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
                if (typ != null && typ.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
                }
                Close();
                InitServiceClient();
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (XmlException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
        }


        /// <summary>
        /// Defaults: the creation-error and lost-connection flags are both true, and the v7
        /// relative service address is used.
        /// </summary>
        public AIT2ArtikelLightServiceCommandv7BaseClient(string uri) : this(uri, true, true, "v7/IAIT2ArtikelLightServiceCommand") { }

        public AIT2ArtikelLightServiceCommandv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IAIT2ArtikelLightServiceCommand")
        {
        }

        /// <summary>
        /// Guards _remoteService across InitServiceClient, Close and RemoteService. Monitor locks
        /// are reentrant, so RemoteService can call InitServiceClient while it already holds this
        /// lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v7.IAIT2ArtikelLightServiceCommand RemoteService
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
        /// The channel is built in the constructor, so a new instance can be called at once;
        /// subclasses can pass a different relative address.
        /// </summary>
        protected AIT2ArtikelLightServiceCommandv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                // A channel is built only when none exists, so the call RemoteService makes before
                // every operation does nothing while a channel is in place.
                if (_remoteService == null)
                {
                    var address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    // 20971520 bytes is 20 × 1024 × 1024, i.e. 20 MiB, used for the message size
                    // limit and for every reader quota.
                    var binding = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 };

                    var quotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };

                    // Sets binding.ReaderQuotas through reflection, which has the same effect as
                    // assigning the property directly.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    var factory = new ChannelFactory<VelviTix.Service.v7.IAIT2ArtikelLightServiceCommand>(binding, address);

                    // The behavior is added to every contract operation before CreateChannel, so
                    // each call made on this channel uses it.
                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The ten-minute OperationTimeout bounds each call; exceeding it raises the
                    // TimeoutException that the public methods turn into
                    // AIT2LostWCFRemoteException.
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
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
                        // A faulted channel cannot be closed gracefully, so it is aborted; if a
                        // graceful Close throws, the catch aborts it instead.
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
                    // Clearing the field makes the next InitServiceClient call, or the next
                    // RemoteService access, build a new channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Dispose only closes the channel. A later call on the same instance rebuilds it through
        /// RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
