/*
 * Sends one inventory command to a remote WCF service behind a facade that hides channel handling
 * from callers. SubmitStichtagsinventurliste checks the connection through the optional status
 * holder, takes the shared channel from the locked RemoteService getter and sends the inventur
 * object. Three declared fault types are unwrapped and their carried exception is thrown as is,
 * without touching the channel. Every other failure closes or aborts the channel, builds a new one
 * and throws a module exception. One lock field guards the channel across the getter,
 * InitServiceClient and Close.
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
    public class AIT2InventurLightServiceCommandv3BaseClient : IAIT2InventurLightServiceCommand, IDisposable
    {
        /// <summary>
        /// Optional. Without it, the submit goes straight to the channel with no connection check.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        /// <summary>
        /// Returns nothing; success is the absence of an exception.
        /// </summary>
        public void SubmitStichtagsinventurliste(InventurLightPocoV1 inventur)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                RemoteService.SubmitStichtagsinventurliste(inventur);
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> detailException)
            {
                // Typed fault catches must precede the plain FaultException catch, which would
                // otherwise take them. Detail is itself an exception object and is thrown in place
                // of the fault, leaving the channel as it is.
                throw detailException.Detail;
            }
            catch (FaultException<ArgumentException> exception)
            {
                // The server's ArgumentException is rethrown as the caller's own exception, with
                // no rebuild.
                throw exception.Detail;
            }
            catch (FaultException<FormatException> exception)
            {
                throw exception.Detail;
            }
            catch (FaultException faultException)
            {
                // Only faults not matched by the typed catches above reach this block, and all of
                // them rebuild the channel.
                var exceptionDetail = faultException as FaultException<ExceptionDetail>;
                var type = exceptionDetail?.Detail?.Type;

                if (type != null && type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", faultException);
                }

                // A server-side lost connection is thrown as AIT2RemoteLostWCFRemoteException, so
                // callers can tell it apart from local transport loss.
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
                // ServerTooBusyException is a CommunicationException subtype, so this catch must
                // come before the general one.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(busyException.Message, busyException);
            }
            catch (CommunicationException exception)
            {
                Close();
                InitServiceClient();

                // The handler is called only when the constructor flag was true, and after the new
                // channel exists.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(exception);
                }

                throw new AIT2LostWCFRemoteException(exception.Message, exception);
            }
            catch (WebException exception)
            {
                // WebException sits outside the CommunicationException hierarchy and is mapped the
                // same way as a transport failure.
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
                // Malformed XML is reported as a configuration problem, and the lost-connection
                // handler is not invoked.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(xmlException.Message, xmlException);
            }
        }

        /// <summary>
        /// Default service path with both handler flags enabled.
        /// </summary>
        public AIT2InventurLightServiceCommandv3BaseClient(string uri)
            : this(uri, true, true, "v3/IAIT2InventurLightServiceCommand")
        {
        }

        public AIT2InventurLightServiceCommandv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IAIT2InventurLightServiceCommand")
        {
        }

        /// <summary>
        /// Shared by the getter, InitServiceClient and Close. Monitor re-entrancy lets the getter
        /// call InitServiceClient while holding it.
        /// </summary>
        readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2InventurLightServiceCommand RemoteService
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
        /// Builds the first channel during construction, so address problems surface before any
        /// submit.
        /// </summary>
        protected AIT2InventurLightServiceCommandv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // uri and serviceAddress are joined without a separator.
                    var endpointAddress = new EndpointAddress(_uri + _serviceAddress);

                    // 20971520 is 20 × 1024 × 1024. The same figure is used for every reader quota
                    // below.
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

                    var channelFactory = new ChannelFactory<IAIT2InventurLightServiceCommand>(binding, endpointAddress);

                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        // Added before CreateChannel, since a factory opened by CreateChannel
                        // ignores later description changes.
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Operation timeout of ten minutes, after which the submit fails with
                    // TimeoutException.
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
                        // A faulted channel is aborted because closing it would throw. A failing
                        // graceful Close also falls back to Abort.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                            ((IContextChannel)_remoteService).Abort();
                        else
                            ((IContextChannel)_remoteService).Close();
                    }
                    catch (Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }

                    // With the field cleared, the next RemoteService read builds a fresh channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Releases the current channel only. The instance can still be used, because the next call
        /// rebuilds the channel.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        private IAIT2InventurLightServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
    }

}
