/*
 * Keeps one WCF channel to a remote query endpoint and exposes one call, GetGeneralInfo, which
 * forwards to that channel and turns failures into the application's own exception types.
 * InitServiceClient builds the channel from the base uri plus a fixed service path and stores it
 * in _remoteService. The RemoteService getter, InitServiceClient and Close all lock _lock. Every
 * handled failure closes the channel and builds a new one before throwing, so the next call starts
 * on a fresh channel. Dispose only closes the channel, and a later call would rebuild it through
 * RemoteService.
 */
using AIT2.Poco.Light;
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
    public class AIT2ApothekenInfoLightServiceQueryv4BaseClient : VelviTix.Service.v4.IAIT2ApothekenInfoLightServiceQuery, VelviTix.Service.v3.IAIT2ApothekenInfoLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Null before InitServiceClient runs and again after Close. It is read and replaced only
        /// under _lock.
        /// </summary>
        private VelviTix.Service.v4.IAIT2ApothekenInfoLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional and set only through the internal StatusHolder setter. While it is null, calls
        /// go straight to the channel.
        /// </summary>
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Sends the request over the channel viewed as the v3 contract. On any handled failure it
        /// resets the channel and throws a mapped exception instead of returning.
        /// </summary>
        public VelviTix.Data.AIT2ApothekenInfoLightPocoV1 GetGeneralInfo()
        {
            try
            {
                // This check sits inside the try, so if EnsureConnected throws one of the caught
                // types, that exception is mapped like a channel failure.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                return ((VelviTix.Service.v3.IAIT2ApothekenInfoLightServiceQuery)RemoteService).GetGeneralInfo();
            }
            catch (FaultException f)
            {
                // Only FaultException<ExceptionDetail> carries the server exception's type name.
                // For any other fault, or a null detail, this stays null and neither check below
                // matches. For example, a detail Type equal to the full name of
                // AIT2OfflineModusException takes the first branch.
                string FaultExceptionType = ((f as FaultException<ExceptionDetail>)?.Detail)?.Type;
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                // A lost connection reported by the server is rethrown as
                // AIT2RemoteLostWCFRemoteException. Local connection failures below throw
                // AIT2LostWCFRemoteException instead, so callers can tell the two apart.
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }

                // An unrecognised fault still resets the channel, and then the same fault object
                // is rethrown.
                Close();
                InitServiceClient();
                throw f;
            }
            catch (ServerTooBusyException ex)
            {
                // ServerTooBusyException derives from CommunicationException, so this handler must
                // stay above that one. FaultException above is ordered first for the same reason.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // Close runs before InitServiceClient because InitServiceClient only builds when
                // the field is null. Without Close, the failed channel would be kept.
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
                // Unparsable XML in a reply is reported as a configuration problem rather than a
                // lost connection.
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
        public AIT2ApothekenInfoLightServiceQueryv4BaseClient(string uri) : this(uri, true, true, "v4/IAIT2ApothekenInfoLightServiceQuery") { }

        /// <summary>
        /// Constructor that is able to change beahviour of client regarding to errorhandling.
        /// </summary>
        /// <param name="uri">host address. use the <see cref="AIT2RemoteDataServicesConfigurator"/> class.</param>
        /// <param name="useClientCreationErrorHandler">Use own error handler on client creation</param>
        /// <param name="useLostConnectionHandler">Use own error handler if connection to service was lost.</param>
        public AIT2ApothekenInfoLightServiceQueryv4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IAIT2ApothekenInfoLightServiceQuery") { }
        #endregion

        /// <summary>
        /// The getter below re-enters this lock through InitServiceClient on the same thread, which
        /// a C# lock allows.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v4.IAIT2ApothekenInfoLightServiceQuery RemoteService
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
        #region basic

        /// <summary>
        /// Builds the channel at once, so an unusable uri surfaces from the constructor rather than
        /// from the first call.
        /// </summary>
        protected AIT2ApothekenInfoLightServiceQueryv4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }
        #endregion
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // Plain string concatenation, so the uri needs a trailing slash for
                    // "v4/IAIT2ApothekenInfoLightServiceQuery" to form its own path segment.
                    var remoteAddress = new EndpointAddress(_uri + _serviceAddress);
                    var basic = new BasicHttpBinding();
                    // 20971520 is 20 × 1024 × 1024. It is the largest accepted reply in bytes
                    // here, and the same figure is used below for every reader quota.
                    basic.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas NewQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // The quotas are assigned by reflection. If the binding type had no
                    // ReaderQuotas property, GetProperty would return null and this line would
                    // throw NullReferenceException.
                    basic.GetType().GetProperty("ReaderQuotas").SetValue(basic, NewQuotas, null);
                    var factory = new ChannelFactory<VelviTix.Service.v4.IAIT2ApothekenInfoLightServiceQuery>(basic, remoteAddress);
                    // The formatter behavior is attached to every contract operation before
                    // CreateChannel, which opens the factory and fixes its description.
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // The OperationTimeout of 10 minutes set next bounds each call. Exceeding it
                    // surfaces as the TimeoutException handled in GetGeneralInfo.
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
                        // A faulted channel can only be aborted. A graceful Close that itself
                        // throws is also ended with Abort.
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
                    // The field is cleared in every case so that the next InitServiceClient builds
                    // a new channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Repeated calls do nothing further, since Close skips work when no channel exists.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

    }
}
