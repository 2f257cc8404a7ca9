/*
 * Wraps a WCF channel to the v8 WareneingangsLight command service and exposes it under the v8 to
 * v3 command interfaces through CreateWareneingang. The method checks the optional status holder,
 * then sends the poco over the channel obtained from RemoteService. It translates failures in two
 * ways. Declared faults are unwrapped to the exception they carry. Other faults and transport
 * errors close and rebuild the channel and then throw an application exception. The channel is
 * created in the constructor, cleared by Close and recreated by InitServiceClient, all under one
 * lock.
 */
using System.Diagnostics.CodeAnalysis;
using SellaNia.Exceptions;
using VelviTix.Exceptions;
using System;
using System.ServiceModel;
using System.Xml;

namespace SellaNia.Service.v8
{
    using VelviTix.Data;
    using VelviTix.Extensions;
    using VelviTix.Service.v8;
    using AIT2.Poco.Light;
    using Helper;
    using Services;
    using v6;

    /// <summary>
    /// BaseClientImplementation für DataService WareneingangsLightService.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SellaNiaBaseTypeFlag(SellaNiaBaseType.NotAccessible)]
    [SellaNiaInterfaceVersion("v8\\IAIT2WareneingangsLightServiceCommand.V8")]
    public class AIT2WareneingangsLightServiceCommandv8BaseClient : VelviTix.Service.v8.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v7.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v6.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand, IDisposable
    {
        /// <summary>
        /// Null after Close until the next InitServiceClient, so calls go through RemoteService.
        /// </summary>
        private VelviTix.Service.v8.IAIT2WareneingangsLightServiceCommand _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        /// <summary>
        /// Enables the extra ServiceClientConfig.LostConnectionHandler call on connection loss. It
        /// is true when the one-string constructor is used.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        private IStatusHolder _statusHolder;

        /// <summary>
        /// Supplied only from outside. While it is null, no connection check precedes the call.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        /// <summary>
        /// Returns nothing, so success only means the call came back without a fault. There is no
        /// retry, and each failure path throws after at most one channel rebuild.
        /// </summary>
        public void CreateWareneingang(AIT2WareneingangLightPoco wareneingang)
        {
            try
            {
                // The status check sits inside the try, so any exception of a caught type that it
                // throws is translated like one from the remote call.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                ((VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand)RemoteService).CreateWareneingang(wareneingang);
            }
            catch (FaultException<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> e)
            {
                // A declared fault carries the server exception as Detail, and throwing it gives
                // callers that exception type. These clauses must come before FaultException,
                // their base, and they leave the channel as it is.
                throw e.Detail;
            }
            catch (FaultException<ArgumentException> e)
            {
                throw e.Detail;
            }
            catch (FaultException<FormatException> e)
            {
                throw e.Detail;
            }
            catch (FaultException e)
            {
                // Undeclared server exceptions arrive as FaultException<ExceptionDetail>, and
                // Detail.Type is compared with the local types' FullName. For example, a Type
                // equal to typeof(AIT2OfflineModusException).FullName yields a new
                // AIT2OfflineModusException wrapping the fault.
                var detailType = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    // Separate from the AIT2LostWCFRemoteException thrown below for a local loss,
                    // so callers can tell a loss inside the service from their own.
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
                }
                Close();
                InitServiceClient();
                // Any other fault is rethrown as the same object once the channel has been
                // replaced.
                throw e;
            }
            catch (ServerTooBusyException e)
            {
                // Caught before CommunicationException, its base class, and reported as a
                // configuration error.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
            catch (CommunicationException e)
            {
                // Close followed by InitServiceClient swaps a possibly faulted channel for a new
                // one, because a faulted WCF channel cannot carry further calls.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new AIT2LostWCFRemoteException(string.Empty, e);
            }
            catch (System.Net.WebException e)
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
                // Reached when a call exceeds the ten-minute OperationTimeout set in
                // InitServiceClient.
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
                // A reply that cannot be read as XML is reported as a configuration error.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, e);
            }
        }

        /// <summary>
        /// Uses the default relative address and enables both handler flags. This is the
        /// constructor the container registration selects.
        /// </summary>
        public AIT2WareneingangsLightServiceCommandv8BaseClient(string uri) : this(uri, true, true, "v8/IAIT2WareneingangsLightServiceCommand")
        {
        }

        public AIT2WareneingangsLightServiceCommandv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2WareneingangsLightServiceCommand")
        {
        }

        /// <summary>
        /// Initialized before any constructor body runs, so the constructor's call to
        /// InitServiceClient can lock on it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2WareneingangsLightServiceCommand RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // The nested lock in InitServiceClient uses the same monitor and is reentrant
                    // for this thread.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }

        protected AIT2WareneingangsLightServiceCommandv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Does nothing while a channel exists. After Close it builds a new factory and channel.
        /// The address joins _uri and _serviceAddress directly, so a base "x/" gives
        /// "x/v8/IAIT2WareneingangsLightServiceCommand".
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    var address = new EndpointAddress(_uri + _serviceAddress.ToString());
                    var myBinding = new BasicHttpBinding();
                    myBinding.MaxReceivedMessageSize = 20971520;
                    var readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    // ReaderQuotas is assigned by reflection. Every quota, and the message size
                    // above, uses the same limit.
                    myBinding.GetType().GetProperty("ReaderQuotas").SetValue(myBinding, readerQuotas, null);
                    var factory = new ChannelFactory<VelviTix.Service.v8.IAIT2WareneingangsLightServiceCommand>(myBinding, address);
                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        // Added before CreateChannel, so each contract operation uses this
                        // formatter for its messages.
                        operation.Behaviors.Add(new BDS.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Aborts a faulted channel, which cannot be closed. Otherwise it tries a graceful Close
        /// and falls back to Abort if Close throws. In every case the field is cleared.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                        {
                            ((IContextChannel)_remoteService).Abort();
                        }
                        else
                        {
                            ((IContextChannel)_remoteService).Close();
                        }
                    }
                    catch (System.Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only closes the channel. A later call would rebuild it through RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
