/*
 * Keeps one WCF channel to a remote command endpoint and exposes two submit calls that return
 * nothing, so success shows only as the absence of an exception. SubmitPermInventurliste calls the
 * v4 channel directly. SubmitStichtagsinventurliste goes through the v3 interface and also unwraps
 * three typed faults without resetting the channel. InitServiceClient builds the channel under
 * _lock when the field is null, and Close tears it down and clears it. Every other handled failure
 * runs Close then InitServiceClient before throwing, so the next submit uses a fresh channel.
 */
using SellaNia.Configuration;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v4;
using BDS.WCF.Serialization;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace SellaNia.Service.v4
{
    public class AIT2InventurLightServiceCommandv4BaseClient : VelviTix.Service.v4.IAIT2InventurLightServiceCommand, VelviTix.Service.v3.IAIT2InventurLightServiceCommand, IDisposable
    {
        /// <summary>
        /// Null before InitServiceClient and after Close. It is assigned and cleared only while
        /// _lock is held.
        /// </summary>
        private VelviTix.Service.v4.IAIT2InventurLightServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Switches the call to ServiceClientConfig.LostConnectionHandler on the communication, web
        /// and timeout paths.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional. When set, EnsureConnected runs before each submit.
        /// </summary>
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Sends the list over the v4 channel. It has no typed-fault catches, so a
        /// FaultException&lt;ArgumentException&gt; here has no ExceptionDetail and ends in the
        /// generic reset and rethrow.
        /// </summary>
        public void SubmitPermInventurliste(PermInventurLightPocoV1 liste)
        {
            try
            {
                if (_statusHolder != null)
                {
                    // An exception of a caught type thrown here is mapped exactly like a channel
                    // failure.
                    _statusHolder.EnsureConnected();
                }
                RemoteService.SubmitPermInventurliste(liste);
            }
            catch (FaultException f)
            {
                // For example, a FaultException<ExceptionDetail> whose Type is the full name of
                // AIT2OfflineModusException resets the channel and throws a new
                // AIT2OfflineModusException with the fault as inner exception.
                string FaultExceptionType = ((f as FaultException<ExceptionDetail>)?.Detail)?.Type;
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                // A lost connection reported by the server becomes
                // AIT2RemoteLostWCFRemoteException, while local failures below become
                // AIT2LostWCFRemoteException.
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }

                // Unmatched faults discard the channel, and the same fault object is then
                // rethrown.
                Close();
                InitServiceClient();
                throw f;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException is a CommunicationException, so this catch must stay
                // above the next one.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // Close comes first because InitServiceClient builds only when the field is null.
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
                // WebException and TimeoutException are not CommunicationExceptions, so each needs
                // its own handler.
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
                // Unparsable reply XML is reported as a configuration problem.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }
        /// <summary>
        /// Sends the inventur through the v3 view of the channel. Three typed faults are turned
        /// back into the exceptions they carry; every other failure follows the same mapping as
        /// SubmitPermInventurliste.
        /// </summary>
        public void SubmitStichtagsinventurliste(InventurLightPocoV1 inventur)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                ((VelviTix.Service.v3.IAIT2InventurLightServiceCommand)RemoteService).SubmitStichtagsinventurliste(inventur);
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> de)
            {
                // Throws the exception object carried in the fault detail. The channel is left as
                // it is on this path.
                throw de.Detail;
            }
            catch (FaultException<ArgumentException> de)
            {
                throw de.Detail;
            }
            catch (FaultException<FormatException> de)
            {
                // These typed catches must come before the plain FaultException catch, because
                // FaultException<T> derives from it and C# rejects a derived catch after its base.
                throw de.Detail;
            }
            catch (FaultException f)
            {
                // Faults typed with anything other than ExceptionDetail reach this point with a
                // null type name and fall through to the reset and rethrow.
                string FaultExceptionType = ((f as FaultException<ExceptionDetail>)?.Detail)?.Type;
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }

                Close();
                InitServiceClient();
                throw f;
            }
            catch (ServerTooBusyException ex)
            {
                // The too-busy case is reported as a configuration exception rather than a lost
                // connection.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // The handler is called only after the new channel exists. If it throws, its
                // exception replaces the one below.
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
                // A submit running past the 10-minute OperationTimeout lands here.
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
        #region Constructors

        /// <summary>
        /// basic constructor
        /// </summary>
        /// <param name="uri">host address. use the <see cref="AIT2RemoteDataServicesConfigurator"/> class.</param>
        public AIT2InventurLightServiceCommandv4BaseClient(string uri) : this(uri, true, true, "v4/IAIT2InventurLightServiceCommand") { }

        /// <summary>
        /// Constructor that is able to change beahviour of client regarding to errorhandling.
        /// </summary>
        /// <param name="uri">host address. use the <see cref="AIT2RemoteDataServicesConfigurator"/> class.</param>
        /// <param name="useClientCreationErrorHandler">Use own error handler on client creation</param>
        /// <param name="useLostConnectionHandler">Use own error handler if connection to service was lost.</param>
        public AIT2InventurLightServiceCommandv4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IAIT2InventurLightServiceCommand") { }
        #endregion

        /// <summary>
        /// Guards _remoteService. The getter below keeps it while InitServiceClient locks it again,
        /// which the same thread may do.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v4.IAIT2InventurLightServiceCommand RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // Rebuilds the channel when a failed call on any thread has cleared it, then
                    // returns it.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        #region basic

        /// <summary>
        /// Stores the flags and path, then builds the first channel at once. The public
        /// constructors pass "v4/IAIT2InventurLightServiceCommand".
        /// </summary>
        protected AIT2InventurLightServiceCommandv4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }
        #endregion
        /// <summary>
        /// Write-only. Null disables the pre-call check.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }
        /// <summary>
        /// Does nothing when a channel already exists, so calling it after every failure, following
        /// Close, is what actually builds the replacement.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The two strings are concatenated directly, so the uri must end in "/" for
                    // the path to form its own segment.
                    var remoteAddress = new EndpointAddress(_uri + _serviceAddress);
                    var basic = new BasicHttpBinding();
                    // 20971520 equals 20 × 1024 × 1024. It caps the reply size in bytes, and the
                    // same number is used for each reader quota below.
                    basic.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas NewQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // Quotas are set by reflection, which throws NullReferenceException if the
                    // property lookup returns null.
                    basic.GetType().GetProperty("ReaderQuotas").SetValue(basic, NewQuotas, null);
                    var factory = new ChannelFactory<VelviTix.Service.v4.IAIT2InventurLightServiceCommand>(basic, remoteAddress);
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        // The behavior is added to every operation before CreateChannel opens the
                        // factory.
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // Each call on the stored channel may run up to 10 minutes before timing out.
                    _remoteService = factory.CreateChannel();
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
                        // A faulted channel is aborted. Otherwise Close is attempted, and if it
                        // throws, Abort follows.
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
                    // Cleared in every case so that InitServiceClient will build again.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only closes the channel. A later submit rebuilds it through RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

    }
}
