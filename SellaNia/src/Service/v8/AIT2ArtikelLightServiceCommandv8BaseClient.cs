/*
 * Forwards three stock and article command operations to a remote WCF service and turns its faults
 * and transport errors into the application's own exception types. Each public method runs the
 * optional connection check and then makes the call on the channel from RemoteService. On most
 * failures it closes the channel and rebuilds it at once before rethrowing, so the next call
 * starts on a fresh channel. Typed faults instead have their detail rethrown and leave the channel
 * alone. The fields _remoteService and _lock are shared by InitServiceClient, Close and
 * RemoteService, which all run under the lock.
 */
using BDS.WCF.Serialization;
using System;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using VelviTix.Data;
using VelviTix.Exceptions;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;

namespace SellaNia.Service.v8
{
    /// <summary>
    /// One channel, built for the v8 contract, serves all three interfaces. Each method casts it to
    /// the v7 or v6 interface before calling the operation.
    /// </summary>
    public class AIT2ArtikelLightServiceCommandv8BaseClient : VelviTix.Service.v8.IAIT2ArtikelLightServiceCommand,
        VelviTix.Service.v7.IAIT2ArtikelLightServiceCommand,
        VelviTix.Service.v6.IAIT2ArtikelLightServiceCommand,
        IDisposable
    {
        /// <summary>
        /// Null after Close until InitServiceClient builds a new channel. It is read and written
        /// only under _lock.
        /// </summary>
        private VelviTix.Service.v8.IAIT2ArtikelLightServiceCommand _remoteService;
        /// <summary>
        /// Appended to _uri as-is to form the endpoint, so _uri must carry its own trailing
        /// separator.
        /// </summary>
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, transport failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional; when it is null, the connection check before each call is skipped.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

        public void UpdateVerkaufsLagerKapazitaet(ArtikelVerkaufsLagerLightKapazitaetPoco capacity)
        {
            try
            {
                // The check sits inside the try, so exceptions thrown by EnsureConnected go
                // through the same catch chain as exceptions from the remote call.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                ((VelviTix.Service.v7.IAIT2ArtikelLightServiceCommand)RemoteService).UpdateVerkaufsLagerKapazitaet(capacity);
            }
            catch (FaultException<AIT2ElementNotFoundException> ex)
            {
                // The fault detail is the exception raised on the server side, and it is rethrown
                // unchanged. Unlike the branches below, this one does not reset the channel.
                throw ex.Detail;
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                // Untyped faults carry only the server exception's type name, so the name is
                // compared with the full names of the local exception types. A fault without an
                // ExceptionDetail gets a null type and falls through to the generic reset and
                // rethrow.
                var fex = ex as FaultException<ExceptionDetail>;
                var type = fex?.Detail?.Type;
                if (type != null && type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                }
                if (type != null && type.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                }
                // Any other fault still resets the channel, and the original FaultException
                // reaches the caller.
                Close();
                InitServiceClient();
                throw ex;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException derives from CommunicationException, so this catch must
                // stay above the next one. Otherwise a busy server would be reported as a lost
                // connection instead of a configuration error. FaultException likewise derives
                // from CommunicationException, which is why its catches come first.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // Close runs before the handler is called, so the handler never sees the broken
                // channel still stored in the field.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                // WebException is not a CommunicationException, so it needs its own catch. It is
                // mapped to the same lost-remote exception.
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
                // Raised when a call exceeds the 10-minute OperationTimeout set in
                // InitServiceClient.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                // An XML error while reading the message is reported as a configuration problem,
                // not as a lost connection.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Same pattern as UpdateVerkaufsLagerKapazitaet, but the typed faults handled are write
        /// failure and not-supported-in-DS-mode. An element-not-found fault here falls into the
        /// generic FaultException branch, which resets the channel.
        /// </summary>
        public void ExecuteLagerkorrektur(AIT2LagerstaendeLightPocoV1 neueLagerstaende,
            LagerkorrekturGrundLightPocoV1 grund, UserLightPocoV1 user)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                ((VelviTix.Service.v6.IAIT2ArtikelLightServiceCommand)RemoteService).ExecuteLagerkorrektur(neueLagerstaende, grund, user);
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<AIT2NotSupportedInDSModeException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                var fex = ex as FaultException<ExceptionDetail>;
                var type = fex?.Detail?.Type;
                if (type != null && type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                }
                if (type != null && type.Equals(typeof(AIT2LostWCFRemoteException).FullName))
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
            catch (WebException ex)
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
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Handles all three typed faults: element not found, write failure and not supported in DS
        /// mode. Each has its detail rethrown without a channel reset.
        /// </summary>
        public void CreateInventurvormerkung(int artikelTypNr)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                ((VelviTix.Service.v6.IAIT2ArtikelLightServiceCommand)RemoteService).CreateInventurvormerkung(artikelTypNr);
            }
            catch (FaultException<AIT2ElementNotFoundException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException<AIT2NotSupportedInDSModeException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException ex)
            {
                var fex = ex as FaultException<ExceptionDetail>;
                var type = fex?.Detail?.Type;
                if (type != null && type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                }
                if (type != null && type.Equals(typeof(AIT2LostWCFRemoteException).FullName))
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
            catch (WebException ex)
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
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }

        /// <summary>
        /// Turns both handler flags on and targets the v8 service address.
        /// </summary>
        public AIT2ArtikelLightServiceCommandv8BaseClient(string uri)
            : this(uri, true, true, "v8/IAIT2ArtikelLightServiceCommand")
        {
        }

        public AIT2ArtikelLightServiceCommandv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2ArtikelLightServiceCommand")
        {
        }

        /// <summary>
        /// Guards every read, creation and teardown of _remoteService. One thread's Close and
        /// another thread's rebuild therefore cannot interleave on the field.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2ArtikelLightServiceCommand RemoteService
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
        /// Derived clients can pass a different serviceAddress to reach another endpoint under the
        /// same base uri.
        /// </summary>
        protected AIT2ArtikelLightServiceCommandv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            // The channel is created eagerly in the constructor; each method takes it through
            // RemoteService, which rebuilds it if another thread has just closed it.
            InitServiceClient();
        }

        /// <summary>
        /// Does nothing when a channel already exists, so calling it after each Close and on every
        /// RemoteService read is cheap. Each rebuild creates a new ChannelFactory from scratch.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The endpoint is _uri followed directly by _serviceAddress. For example, a
                    // base ending in a slash plus "v8/IAIT2ArtikelLightServiceCommand" gives the
                    // full service path.
                    var savedService = new EndpointAddress(_uri + _serviceAddress);
                    // 20971520 is 20 × 1,048,576 bytes, which is 20 MiB. The same figure is used
                    // for the message size and all the reader quotas below.
                    var binding = new BasicHttpBinding
                    {
                        MaxReceivedMessageSize = 20971520
                    };
                    var quotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // The quotas are assigned through reflection on the property named
                    // ReaderQuotas. If that property were missing, GetProperty would return null
                    // and this line would throw at runtime.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                    // The formatter behavior must be added to every operation before CreateChannel
                    // opens the factory. The description cannot be changed once the factory is
                    // open.
                    var factory = new ChannelFactory<VelviTix.Service.v8.IAIT2ArtikelLightServiceCommand>(binding, savedService);
                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // The channel proxy implements IContextChannel, which is what allows the cast
                    // used to set a per-call timeout of 0 hours, 10 minutes and 0 seconds.
                    _remoteService =
                        factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Tears down the current channel so that the next InitServiceClient builds a new one. A
        /// second call, or a call with no channel, does nothing.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it is aborted instead.
                        // If a graceful close throws, the catch below aborts the channel as a
                        // fallback.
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
                    // Cleared whether the close succeeded or the channel was aborted. A
                    // half-closed channel is never handed out again.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only closes the channel. Any later call would rebuild one through RemoteService, because
        /// its getter calls InitServiceClient.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
