/*
 * Forwards the two command operations to a remote service over a WCF channel and turns every
 * failure it catches into one of the program's own exception types. Each operation first lets the
 * optional status holder check the connection, then reaches the channel through RemoteService,
 * which rebuilds it under a lock when it is missing. On untyped faults and on transport errors the
 * channel is closed and rebuilt before the translated exception is thrown, so the next call starts
 * on a fresh channel. Typed faults are rethrown as their carried exception object, and the channel
 * is kept. Dispose closes the channel.
 */
using VelviTix.Service.v6;
using System;
using System.ServiceModel;
using System.Xml;
using VelviTix.Data;
using System.Net;
using AIT2.Poco.Light;
using SellaNia.Services;
using SellaNia.Exceptions;
using VelviTix.Exceptions;
using SellaNia.Helper;

// ReSharper disable once CheckNamespace
namespace SellaNia.Service.v6
{
    /// <summary>
    /// Implements the same contract as the remote channel it wraps, so callers can use it in place
    /// of a raw proxy.
    /// </summary>
    public class AIT2ArtikelLightServiceCommandv6BaseClient : IAIT2ArtikelLightServiceCommand, IDisposable
    {
        #region Service Client

        /// <summary>
        /// Current channel, or null after Close until InitServiceClient builds a new one; reads and
        /// writes happen under _lock.
        /// </summary>
        private IAIT2ArtikelLightServiceCommand _remoteService;

        private readonly string _serviceAddress;
        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapping exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        private IStatusHolder _statusHolder;

        /// <summary>
        /// Write-only hook; while it stays null the operations skip the connection check.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

        #endregion

        #region Proxy Operations

        /// <summary>
        /// The typed fault catches must stay above catch (FaultException), because C# rejects a
        /// catch for a derived type placed after its base.
        /// </summary>
        public void ExecuteLagerkorrektur(AIT2LagerstaendeLightPocoV1 neueLagerstaende, LagerkorrekturGrundLightPocoV1 grund, UserLightPocoV1 user)
        {
            // ReSharper disable RedundantNameQualifier
            try
            {
                // This runs inside the try, so anything it throws goes through the same
                // translation as a failed remote call.
                if (_statusHolder != null) _statusHolder.EnsureConnected();

                RemoteService.ExecuteLagerkorrektur(neueLagerstaende, grund, user);
            }
            catch (FaultException<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> aIT2CouldNotWriteToDataStoreException)
            {
                // The server declared this exception as a fault; rethrowing Detail gives the
                // caller the deserialized exception object itself, and the channel is not reset.
                throw aIT2CouldNotWriteToDataStoreException.Detail;
            }
            catch (FaultException<VelviTix.Exceptions.AIT2NotSupportedInDSModeException> aIT2NotSupportedInDSModeException)
            {
                throw aIT2NotSupportedInDSModeException.Detail;
            }
            catch (FaultException faultException)
            {
                // The as-cast gives null for faults with any other detail type; the ?. chain then
                // leaves type null, so only the final close-and-rethrow path runs.
                var faultExceptionWithException = faultException as FaultException<ExceptionDetail>;

                var type = faultExceptionWithException?.Detail?.Type;
                // Detail.Type carries the full name of the server-side exception type, so it is
                // matched against FullName and not against a Type object.
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", faultException);
                }
                if ((type != null) && (type.Equals(typeof (VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }
                // Any other fault: the channel is reset and the same fault object is thrown again.
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException serverTooBusyException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, serverTooBusyException);
            }
            catch (CommunicationException communicationException)
            {
                // The channel is reset before the handler runs, so a handler that calls back into
                // this client already finds a fresh channel.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(communicationException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, communicationException);
            }
            catch (WebException webException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, webException);
            }
            catch (TimeoutException timeoutException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(timeoutException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, timeoutException);
            }
            catch (XmlException xmlException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, xmlException);
            }
            // ReSharper restore RedundantNameQualifier
        }

        /// <summary>
        /// Same guard and translation as ExecuteLagerkorrektur, with an extra typed fault for
        /// AIT2ElementNotFoundException.
        /// </summary>
        public void CreateInventurvormerkung(int artikelTypNr)
        {
            // ReSharper disable RedundantNameQualifier
            try
            {
                if (_statusHolder != null) _statusHolder.EnsureConnected();

                RemoteService.CreateInventurvormerkung(artikelTypNr);
            }
            catch (FaultException<VelviTix.Exceptions.AIT2ElementNotFoundException> aIT2ElementNotFoundException)
            {
                throw aIT2ElementNotFoundException.Detail;
            }
            catch (FaultException<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> aIT2CouldNotWriteToDataStoreException)
            {
                throw aIT2CouldNotWriteToDataStoreException.Detail;
            }
            catch (FaultException<VelviTix.Exceptions.AIT2NotSupportedInDSModeException> aIT2NotSupportedInDsModeException)
            {
                throw aIT2NotSupportedInDsModeException.Detail;
            }
            catch (FaultException faultException)
            {
                var faultExceptionWithException = faultException as FaultException<ExceptionDetail>;

                var type = faultExceptionWithException?.Detail?.Type;
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", faultException);
                }
                if ((type != null) && (type.Equals(typeof (VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException serverTooBusyException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, serverTooBusyException);
            }
            catch (CommunicationException communicationException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(communicationException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, communicationException);
            }
            catch (WebException webException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, webException);
            }
            catch (TimeoutException timeoutException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(timeoutException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, timeoutException);
            }
            catch (XmlException xmlException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, xmlException);
            }
            // ReSharper restore RedundantNameQualifier
        }

        /// <summary>
        /// Turns both the client creation and the lost connection handling on and appends the
        /// default service path to uri.
        /// </summary>
        public AIT2ArtikelLightServiceCommandv6BaseClient(string uri)
            : this(uri, true, true, "v6/IAIT2ArtikelLightServiceCommand")
        {
        }

        public AIT2ArtikelLightServiceCommandv6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v6/IAIT2ArtikelLightServiceCommand")
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Guards _remoteService. Monitor locks are reentrant, so RemoteService can call
        /// InitServiceClient while already holding this lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2ArtikelLightServiceCommand RemoteService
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
        /// Builds the channel straight away, so an invalid uri makes the constructor throw rather
        /// than the first call.
        /// </summary>
        protected AIT2ArtikelLightServiceCommandv6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Does nothing while a channel exists; it only builds one when the field is null, either
        /// at construction or after Close.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Service Client initialisieren
                if (_remoteService == null)
                {
                    // The two parts are joined with no separator, so _uri has to end with the path
                    // separator that serviceAddress expects.
                    var adress = new EndpointAddress(_uri + _serviceAddress.ToString());
                    // 20971520 bytes is 20 × 1024 × 1024.
                    var bind = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 }; //20 Meg
                    var readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    // Replaces the binding's reader quota object with the one filled in above, so
                    // the larger limits apply to deserialization.
                    bind.GetType().GetProperty("ReaderQuotas").SetValue(bind, readerQuotas, null); //http://social.msdn.microsoft.com/Forums/en-US/wcf/thread/106dc281-bac8-42ae-ba88-7cc6ca78b488

                    var cf = new ChannelFactory<IAIT2ArtikelLightServiceCommand>(bind, adress);
                    // The behavior has to be attached before CreateChannel, which opens the
                    // factory and fixes its description.
                    foreach (var op in cf.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new BDS.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }

                    _remoteService = cf.CreateChannel();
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
                        // Calling Close on a faulted channel throws, so a faulted channel is
                        // aborted instead.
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
                    // Cleared even when Abort was needed, so the next RemoteService access builds
                    // a new channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// After Dispose the client is still usable: the next operation rebuilds the channel
        /// through RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion
    }

}
