/*
 * Puts three article queries of a remote WCF service behind one facade that answers the v1, v2 and
 * v3 forms of the query interface. Every method follows the same sequence: an optional connection
 * check through the status holder, then the channel from the locked RemoteService getter, then the
 * remote call. On failure the method tears the channel down, rebuilds it and throws a module
 * exception. The channel is created in the constructor, replaced after each failure and released
 * by Dispose, all under one lock. Only channel access is serialized, not the remote calls, so
 * threads sharing an instance run their calls concurrently on the same channel.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using AIT2.Poco.Light;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Service.v3;
using System.Xml;
using BDS.WCF.Serialization;
using SellaNia.Exceptions;
using VelviTix.Exceptions;
using System.Net;

namespace SellaNia.Service.v3
{//Soll als Fassade für den Connector dienen
    /// <summary>
    /// Each public method has one body, and that body satisfies the same-signature member in
    /// whichever of the three interfaces declares it.
    /// </summary>
    public class AIT2ArtikelLightServiceQueryv3BaseClient : IAIT2ArtikelLightServiceQuery, VelviTix.Service.v2.IAIT2ArtikelLightServiceQuery, VelviTix.Service.v1.IAIT2ArtikelLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Optional. While it is unset, no method performs the connection check before calling out.
        /// </summary>
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        /// <summary>
        /// Passes the strichcode object through unchanged and returns the remote list as received.
        /// Nothing here checks it for null or emptiness.
        /// </summary>
        public List<AIT2ArtikelLightPoco> FindByStrichcode(AIT2StrichcodeLightPoco strichcode)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                // The channel is typed as the v3 contract, and this cast picks the v2 declaration
                // of FindByStrichcode. The cast relies on the channel proxy implementing that
                // interface.
                return ((VelviTix.Service.v2.IAIT2ArtikelLightServiceQuery) RemoteService).FindByStrichcode(strichcode);
            }
            catch (FaultException faultException)
            {
                // Faults without an ExceptionDetail leave type null and reach the generic rethrow
                // below.
                var exceptionDetail = faultException as FaultException<ExceptionDetail>;
                var type = exceptionDetail?.Detail?.Type;

                // Matched by full type name because the server sends only the name of its
                // exception, not the exception object.
                if (type != null && type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", faultException);
                }

                // This server-reported loss is thrown as AIT2RemoteLostWCFRemoteException,
                // distinct from the AIT2LostWCFRemoteException thrown for this client's own
                // transport failures further down.
                if (type != null && type.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }

                // Every fault path rebuilds the channel, including faults whose type matched
                // nothing.
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException busyException)
            {
                // A busy server is reported as a configuration exception, not a lost connection,
                // so the lost-connection handler is not called here. This catch must precede the
                // CommunicationException catch because it is a subtype.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(busyException.Message, busyException);
            }
            catch (CommunicationException exception)
            {
                Close();
                InitServiceClient();

                // The handler is invoked only when the flag given to the constructor is true. The
                // exception is thrown in either case.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(exception);
                }

                throw new AIT2LostWCFRemoteException(exception.Message, exception);
            }
            catch (WebException exception)
            {
                // WebException does not derive from CommunicationException, so it needs its own
                // catch. It gets the same rebuild-handler-throw treatment as a transport failure.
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
                // TimeoutException is also outside the CommunicationException hierarchy. It
                // arises, for example, when the ten-minute operation timeout runs out.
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
                // Unreadable XML in the reply is treated as a configuration problem rather than a
                // lost connection, so the handler is skipped.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(xmlException.Message, xmlException);
            }
        }

        /// <summary>
        /// Failure mapping is identical to FindByStrichcode; only the remote operation differs.
        /// </summary>
        public List<AIT2ArtikelLightPoco> GetSortiment()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                // Cast to the v1 interface, where GetSortiment is declared, before the call.
                return ((VelviTix.Service.v1.IAIT2ArtikelLightServiceQuery) RemoteService).GetSortiment();
            }
            catch (FaultException faultException)
            {
                var exceptionDetail = faultException as FaultException<ExceptionDetail>;
                var type = exceptionDetail?.Detail?.Type;

                if (type != null && type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", faultException);
                }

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
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(busyException.Message, busyException);
            }
            catch (CommunicationException exception)
            {
                Close();
                InitServiceClient();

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
        /// The remote nullable count is returned unchanged, so a null from the service reaches the
        /// caller as null.
        /// </summary>
        public int? GetLagerstand(int artikelTypNr)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                // Like GetSortiment, this reaches the operation through the v1 interface cast.
                return ((VelviTix.Service.v1.IAIT2ArtikelLightServiceQuery) RemoteService).GetLagerstand(artikelTypNr);
            }
            catch (FaultException faultException)
            {
                var exceptionDetail = faultException as FaultException<ExceptionDetail>;
                var type = exceptionDetail?.Detail?.Type;

                if (type != null && type.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", faultException);
                }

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
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(busyException.Message, busyException);
            }
            catch (CommunicationException exception)
            {
                Close();
                InitServiceClient();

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
        /// Uses the default v3 service path and enables both handler flags.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv3BaseClient(string uri)
            : this(uri, true, true, "v3/IAIT2ArtikelLightServiceQuery")
        {
        }

        public AIT2ArtikelLightServiceQueryv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IAIT2ArtikelLightServiceQuery")
        {
        }

        /// <summary>
        /// Guards _remoteService. InitServiceClient, Close and the RemoteService getter all lock on
        /// this object, so a rebuild and a read never interleave.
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
                // InitServiceClient re-enters this same lock, which Monitor allows, and does
                // nothing when a channel already exists.
                lock (_lock)
                {
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        /// <summary>
        /// Builds the first channel immediately. Subclasses can pass a different serviceAddress to
        /// point the same logic at another path.
        /// </summary>
        protected AIT2ArtikelLightServiceQueryv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // Address is uri followed directly by serviceAddress, with no separator added.
                    var endpointAddress = new EndpointAddress(_uri + _serviceAddress);

                    // Allows messages of 20 × 1024 × 1024 bytes. The reader quotas below use the
                    // same value for every limit.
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

                    // Each rebuild creates a new factory from a freshly built binding and address.
                    var channelFactory = new ChannelFactory<IAIT2ArtikelLightServiceQuery>(binding, endpointAddress);

                    foreach (var op in channelFactory.Endpoint.Contract.Operations)
                    {
                        // Added per operation before CreateChannel opens the factory, so every
                        // contract operation carries the behavior.
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The operation timeout is set per channel, so each rebuilt channel gets its
                    // own ten minutes.
                    _remoteService = channelFactory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Called from every failure path and from Dispose. It tolerates a channel that is already
        /// faulted or already null.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // Close on a faulted channel would throw, so that case goes straight to
                        // Abort. Any exception from a graceful Close also ends in Abort.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                            ((IContextChannel)_remoteService).Abort();
                        else
                            ((IContextChannel)_remoteService).Close();
                    }
                    catch (Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }

                    // A null field tells InitServiceClient to build a new channel on its next
                    // call.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only ends the current channel. A later method call would build a new one through
        /// RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        private IAIT2ArtikelLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
    }

}
