/*
 * Lets callers use the remote inventory query service through the v8 and v3 contracts as ordinary
 * method calls, over one WCF channel. The constructor builds the channel at once, and the private
 * RemoteService getter rebuilds it whenever Close has cleared it. Each public method first runs
 * the optional status holder's EnsureConnected and then calls the channel. On a WCF, network,
 * timeout or XML failure it closes and rebuilds the channel, then rethrows the failure as an AIT2
 * exception type. _lock guards the single channel reference shared by InitServiceClient, Close and
 * the getter.
 */
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service;
using VelviTix.Service.v3;
using VelviTix.Service.v8;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v8
{
    public class AIT2InventurLightServiceQueryv8BaseClient : VelviTix.Service.v8.IAIT2InventurLightServiceQuery, VelviTix.Service.v3.IAIT2InventurLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Guards _remoteService, because InitServiceClient, Close and the RemoteService getter all
        /// lock on it. Monitor locks are reentrant, so the getter can call InitServiceClient while
        /// it already holds the lock without deadlocking.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2InventurLightServiceQuery RemoteService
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
        /// The channel proxy, which is null between Close and the next InitServiceClient. It is
        /// also cast to IContextChannel to read its state, close or abort it, and set its timeout.
        /// </summary>
        private VelviTix.Service.v8.IAIT2InventurLightServiceQuery _remoteService;
        /// <summary>
        /// Relative path appended to _uri to form the endpoint. The public constructors fix it to
        /// the v8 contract path.
        /// </summary>
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, each lost-connection failure (CommunicationException, WebException,
        /// TimeoutException) is also handed to ServiceClientConfig.LostConnectionHandler, after the
        /// channel is reset and before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;


        /// <summary>
        /// Optional, and set only through the write-only StatusHolder property. While it is null,
        /// the EnsureConnected step before each remote call is skipped.
        /// </summary>
        private IStatusHolder _statusHolder = null;
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        #region GetPermanenteInventuren

        /// <summary>
        /// Returns the channel's result directly. EnsureConnected runs inside the try, so if it
        /// throws one of the caught types, it is translated exactly like a failure of the remote
        /// call.
        /// </summary>
        public PermInventurenLightPocoV4 GetPermanenteInventuren()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                return RemoteService.GetPermanenteInventuren();
            }
            catch (FaultException ex0)
            {
                // A FaultException<ExceptionDetail> carries the server exception's type name in
                // Detail.Type. Any other fault, or one without detail, leaves the name null and
                // falls through to the plain rethrow at the end of this clause.
                string _exceptionTypeName = (ex0 as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (_exceptionTypeName != null
                    && _exceptionTypeName.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // The channel is closed and rebuilt before throwing, so the next call on this
                    // instance starts from a fresh channel instead of the one that carried the
                    // fault.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex0);
                }
                if (_exceptionTypeName != null
                    && _exceptionTypeName.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new Exceptions.AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex0);
                }
                // A fault naming any other server type is rethrown unchanged, but the channel is
                // still replaced first.
                Close();
                InitServiceClient();
                throw ex0;
            }
            catch (ServerTooBusyException ex3)
            {
                // ServerTooBusyException and FaultException both derive from
                // CommunicationException, so their clauses must stay above the
                // CommunicationException clause or they would never be reached. A busy server is
                // reported as a configuration error and does not notify the lost-connection
                // handler.
                Close();
                InitServiceClient();
                throw new Exceptions.AIT2DataServiceConfigurationException("", ex3);
            }
            catch (CommunicationException ex4)
            {
                // Any other CommunicationException counts as a lost connection: the channel is
                // reset, the optional handler is notified, and the failure is rethrown wrapped in
                // AIT2LostWCFRemoteException.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex4);
                }
                throw new AIT2LostWCFRemoteException("", ex4);
            }
            catch (WebException ex6)
            {
                // WebException is not a CommunicationException, so it needs its own clause, which
                // does the same lost-connection handling.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex6);
                }
                throw new AIT2LostWCFRemoteException("", ex6);
            }
            catch (TimeoutException ex7)
            {
                // Includes calls that run longer than the 10-minute OperationTimeout set in
                // InitServiceClient. These are handled as a lost connection.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex7);
                }
                throw new AIT2LostWCFRemoteException("", ex7);
            }
            catch (XmlException ex8)
            {
                // A reply that cannot be parsed as XML is reported as a configuration error rather
                // than a lost connection, so the lost-connection handler is not called here.
                Close();
                InitServiceClient();
                throw new Exceptions.AIT2DataServiceConfigurationException("", ex8);
            }

        }

        #endregion GetPermanenteInventuren

        #region GetInvGebuchtFor

        /// <summary>
        /// Follows the same flow and the same exception mapping as GetPermanenteInventuren, but
        /// calls through the v3 contract's member on the same channel. The arguments are passed on
        /// unchanged; utcInventurStart is not converted here.
        /// </summary>
        public int GetInvGebuchtFor(int artikelTypNr, DateTime utcInventurStart)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                return ((VelviTix.Service.v3.IAIT2InventurLightServiceQuery)RemoteService).GetInvGebuchtFor(artikelTypNr, utcInventurStart);
            }
            catch (FaultException ex0)
            {
                string _exceptionTypeName = (ex0 as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (_exceptionTypeName != null
                    && _exceptionTypeName.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex0);
                }
                if (_exceptionTypeName != null
                    && _exceptionTypeName.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new Exceptions.AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex0);
                }
                Close();
                InitServiceClient();
                throw ex0;
            }
            catch (ServerTooBusyException ex3)
            {
                Close();
                InitServiceClient();
                throw new Exceptions.AIT2DataServiceConfigurationException("", ex3);
            }
            catch (CommunicationException ex4)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex4);
                }
                throw new AIT2LostWCFRemoteException("", ex4);
            }
            catch (WebException ex6)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex6);
                }
                throw new AIT2LostWCFRemoteException("", ex6);
            }
            catch (TimeoutException ex7)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex7);
                }
                throw new AIT2LostWCFRemoteException("", ex7);
            }
            catch (XmlException ex8)
            {
                Close();
                InitServiceClient();
                throw new Exceptions.AIT2DataServiceConfigurationException("", ex8);
            }

        }

        #endregion GetInvGebuchtFor

        /// <summary>
        /// Turns both handlers on and uses the v8 contract path. The endpoint is _uri followed
        /// directly by that path, so a base ending in '/' gives
        /// base/v8/IAIT2InventurLightServiceQuery, while a base without the slash runs the two
        /// segments together.
        /// </summary>
        public AIT2InventurLightServiceQueryv8BaseClient(string uri) : this(uri, true, true, "v8/IAIT2InventurLightServiceQuery")
        {
        }
        public AIT2InventurLightServiceQueryv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2InventurLightServiceQuery")
        {
        }
        /// <summary>
        /// Protected so that a subclass can target another relative path. The channel is built here
        /// immediately, so a malformed URI already fails at construction, when EndpointAddress
        /// rejects it.
        /// </summary>
        protected AIT2InventurLightServiceQueryv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Creates a channel only when none exists, so the getter calls it on every access at the
        /// cost of one null check under the lock.
        /// </summary>
        internal void InitServiceClient()
        {

            lock (_lock)
            {
                if (_remoteService == null)
                {
                    var wcfEndpoint = _uri + _serviceAddress.ToString();
                    var remoteAddress = new EndpointAddress(wcfEndpoint);

                    // 20971520 bytes is 20 × 1,048,576, that is 20 MiB. The reader quotas below
                    // use the same figure for every limit.
                    var basicHttpBinding = new BasicHttpBinding()
                    {
                        MaxReceivedMessageSize = 20971520
                    };
                    var readerQuotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // Not supported in Net Standard, so use by Reflection
                    basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, readerQuotas, null);

                    // Behaviors are added to every operation before CreateChannel, because
                    // creating a channel opens the factory, and after that its description can no
                    // longer change.
                    var factory = new ChannelFactory<VelviTix.Service.v8.IAIT2InventurLightServiceQuery>(basicHttpBinding, remoteAddress);
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // OperationTimeout belongs to this channel only, so it is set again each time
                    // a channel is rebuilt. new TimeSpan(0, 10, 0) is 0 hours, 10 minutes, 0
                    // seconds.
                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }
        /// <summary>
        /// A faulted channel cannot be closed gracefully, so it is aborted. If a normal Close
        /// throws, the channel is aborted instead. In both cases the reference is cleared so the
        /// next read of RemoteService builds a new channel. A second call finds null and does
        /// nothing.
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
                    catch (Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }
                    _remoteService = null;
                }
            }
        }
        #region IDisposable Support

        /// <summary>
        /// Only closes the channel. Because RemoteService rebuilds on demand, a call made after
        /// Dispose opens a new channel instead of failing.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion IDisposable Support
    }
}
