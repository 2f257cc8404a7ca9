/*
 * Wraps one remote WCF query so callers get either its result or one of the module's own exception
 * types. Each call first lets an optional status holder check the connection, then takes the
 * shared channel through a locked getter that builds it again when it is null. Every caught
 * failure closes or aborts that channel, clears it and builds a new one before the mapped
 * exception is thrown, so the next call starts on a fresh channel. The constructor builds the
 * first channel, and Dispose ends the current one.
 */
using System;
using System.ServiceModel;
using System.Xml;
using BDS.WCF.Serialization;
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v3;
using SellaNia.Helper;
using VelviTix.Data;
using System.Net;

namespace SellaNia.Service.v3
{//Soll als Fassade für den Connector dienen
    public class AIT2ApothekenInfoLightServiceQueryv3BaseClient : IAIT2ApothekenInfoLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Write-only. While it is unset, GetGeneralInfo skips the connection check and calls the
        /// channel directly.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        public AIT2ApothekenInfoLightPocoV1 GetGeneralInfo()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                // The lock is held only while the channel is fetched. The remote call itself runs
                // outside it, so concurrent callers share one channel.
                return RemoteService.GetGeneralInfo();
            }
            catch (FaultException faultException)
            {
                // Only a fault that carries an ExceptionDetail yields a server-side type name. For
                // any other fault, type is null and both checks below fall through to the generic
                // path.
                var exceptionDetail = faultException as FaultException<ExceptionDetail>;
                var type = exceptionDetail?.Detail?.Type;

                // The server names its exception by full type name, so comparing with the local
                // type's FullName recognizes it without deserializing it.
                if (type != null && type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", faultException);
                }

                // A lost connection reported by the server becomes
                // AIT2RemoteLostWCFRemoteException. That keeps it apart from
                // AIT2LostWCFRemoteException, which the catches below throw when this client's own
                // transport fails.
                if (type != null && type.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }

                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException busyException)
            {
                // ServerTooBusyException, like FaultException, derives from
                // CommunicationException. The compiler requires both catches to stay above the
                // CommunicationException catch.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(busyException.Message, busyException);
            }
            catch (CommunicationException exception)
            {
                Close();
                InitServiceClient();

                // The handler runs after the channel has been rebuilt and before the exception
                // leaves. The exception is thrown whether or not the handler is used.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(exception);
                }

                throw new AIT2LostWCFRemoteException(exception.Message, exception);
            }
            catch (WebException exception)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(exception);
                }

                throw new AIT2LostWCFRemoteException(exception.Message, exception);
            }
            catch (TimeoutException exception)
            {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(exception);
                }

                throw new AIT2LostWCFRemoteException(exception.Message, exception);
            }
            catch (XmlException xmlException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(xmlException.Message, xmlException);
            }
        }

        /// <summary>
        /// Uses the default service path and turns both handler flags on.
        /// </summary>
        public AIT2ApothekenInfoLightServiceQueryv3BaseClient(string uri)
            : this(uri, true, true, "v3/IAIT2ApothekenInfoLightServiceQuery")
        {
        }

        public AIT2ApothekenInfoLightServiceQueryv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IAIT2ApothekenInfoLightServiceQuery")
        {
        }

        readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2ApothekenInfoLightServiceQuery RemoteService
        {
            get
            {
                // Monitor locks are re-entrant, so InitServiceClient can take this same lock
                // inside it without deadlocking.
                lock (_lock)
                {
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        /// <summary>
        /// Stores the settings and builds the first channel right away, so an unusable address or
        /// binding fails here rather than on the first call.
        /// </summary>
        protected AIT2ApothekenInfoLightServiceQueryv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // Plain concatenation with no separator inserted, so uri must end exactly
                    // where the service path may follow.
                    var endpointAddress = new EndpointAddress(_uri + _serviceAddress);

                    // 20971520 is 20 × 1024 × 1024, so replies of up to 20 MiB are accepted. Every
                    // reader quota below gets the same figure.
                    var binding = new BasicHttpBinding
                    {
                        MaxReceivedMessageSize = 20971520
                    };

                    var readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;

                    //HACK: Für .NET Standrt workaround notwendig.
                    binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);

                    var channelFactory = new ChannelFactory<IAIT2ApothekenInfoLightServiceQuery>(binding, endpointAddress);

                    // Behaviors must be added before CreateChannel, because CreateChannel opens
                    // the factory and later changes to the description are not applied.
                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Ten minutes per operation. A longer call ends in TimeoutException, which the
                    // callers' catch blocks handle.
                    _remoteService = channelFactory.CreateChannel();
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
                        // A faulted channel cannot be closed gracefully, so it is aborted. A
                        // graceful Close that throws also falls back to Abort.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                            ((IContextChannel)_remoteService).Abort();
                        else
                            ((IContextChannel)_remoteService).Close();
                    }
                    catch (Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }

                    // Clearing the field is what makes the next InitServiceClient or RemoteService
                    // read build a new channel. A second Close finds null and does nothing.
                    _remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }

        private IAIT2ApothekenInfoLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
    }

}
