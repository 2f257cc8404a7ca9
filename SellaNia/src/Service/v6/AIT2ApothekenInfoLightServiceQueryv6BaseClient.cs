/*
 * Wraps one remote query operation, GetGeneralInfo, behind a WCF channel built by
 * InitServiceClient over BasicHttpBinding at the uri plus a "v6/…" service path. Every call first
 * asks the optional status holder to ensure a connection, then goes through RemoteService, which
 * rebuilds the channel under the lock if it is missing. Each failure is turned into one of the
 * program's own exceptions. Before rethrowing, the channel is closed and rebuilt so the next call
 * starts on a fresh one. The lock object is shared by RemoteService, InitServiceClient and Close,
 * so a reset on one thread and a call on another do not interleave while the field is swapped.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using SellaNia.Helper;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v6
{
    using VelviTix.Service.v6;
    /// <summary>
    ///  AIT2ApothekenInfoLightServiceQuery v6
    /// </summary>
    public class AIT2ApothekenInfoLightServiceQueryv6BaseClient: IAIT2ApothekenInfoLightServiceQuery, IDisposable
    {	
		/// <summary>
		/// Current channel proxy; Close sets it to null and InitServiceClient only builds a new one
		/// while it is null, so null means "needs rebuilding".
		/// </summary>
		private IAIT2ApothekenInfoLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// Write-only hook for an optional status holder; while it stays null, calls skip the
        /// connection check and go straight to the channel.
        /// </summary>
        internal IStatusHolder? StatusHolder { set => _statusHolder = value; }

        /// <summary>
        /// Runs the connection check, then the remote call; on each caught failure the channel is
        /// reset before an exception leaves this method, so one bad call does not leave a faulted
        /// channel behind.
        /// </summary>
        public AIT2ApothekenInfoLightPocoV2 GetGeneralInfo()
        {
            string? excType = null;
            try
            {
                if (_statusHolder != null)
                    _statusHolder.EnsureConnected();
                return RemoteService.GetGeneralInfo();
            }
            catch (FaultException exc)
            {
                // Only faults of type FaultException<ExceptionDetail> carry a server-side type
                // name in Detail.Type; any other fault leaves excType null and falls through to
                // the generic rethrow below.
                excType=((exc as FaultException<ExceptionDetail>)?.Detail)?.Type;
                // The server's type name is compared with the full name of the local exception
                // type, so both sides must use the same namespace and class name for this match to
                // hit.
                if (excType != null && excType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exc);
                }
                else if (excType != null && excType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exc);
                }
                // Any other fault, including a typed one whose detail names some other exception,
                // resets the channel and rethrows the same fault object.
                Close();
                InitServiceClient();
                throw exc;
            }
            catch (ServerTooBusyException exc)
            {
                // ServerTooBusyException derives from CommunicationException, so this handler must
                // stay above the general CommunicationException one or it would never be reached.
                Close();
                InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", exc); 
            }
            catch (CommunicationException exc)
            {
                // FaultException and ServerTooBusyException are also CommunicationExceptions but
                // were caught above, so this branch sees the remaining transport failures.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exc);
                throw new AIT2LostWCFRemoteException("", exc); 
            }
            catch (WebException exc)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exc);
                throw new AIT2LostWCFRemoteException("", exc);
            }
            catch (TimeoutException exc)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exc);
                throw new AIT2LostWCFRemoteException("", exc);
            }
            catch (XmlException exc)
            {
                Close();
                InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", exc); 
            }
        }

        /// <summary>
        /// Both public constructors fix the service path to
        /// "v6/IAIT2ApothekenInfoLightServiceQuery"; this one also turns both handler flags on.
        /// </summary>
        public AIT2ApothekenInfoLightServiceQueryv6BaseClient(string uri)
            : this(uri, true, true, "v6/" + "IAIT2ApothekenInfoLightServiceQuery")
        {            
        }
        public AIT2ApothekenInfoLightServiceQueryv6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v6/" + "IAIT2ApothekenInfoLightServiceQuery")
        {
        }

        /// <summary>
        /// Field initializers run before any constructor body, so the lock exists by the time the
        /// constructor calls InitServiceClient even though it is declared further down.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2ApothekenInfoLightServiceQuery RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // C# lock is reentrant, so InitServiceClient taking the same lock again on
                    // this thread does not block.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        /// <summary>
        /// Stores the settings and builds the first channel at once, so a bad uri fails here rather
        /// than on the first call.
        /// </summary>
        protected AIT2ApothekenInfoLightServiceQueryv6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // No separator is added between the two parts, so the uri must end with its
                    // own slash for the path to land under it.
                    var remoteAddress = new EndpointAddress(_uri + _serviceAddress.ToString());
                    BasicHttpBinding remoteBinding = new BasicHttpBinding();
                    // 20971520 is 20 × 1024 × 1024, i.e. a 20 MiB limit on a single received
                    // message.
                    remoteBinding.MaxReceivedMessageSize = 20971520;

                    var lReaderQuotas = new XmlDictionaryReaderQuotas();
                    lReaderQuotas.MaxStringContentLength = 20971520;
                    lReaderQuotas.MaxArrayLength = 20971520;
                    lReaderQuotas.MaxBytesPerRead = 20971520;
                    // The same number is applied to every reader quota, including nesting depth
                    // and name-table size, which are counts rather than bytes.
                    lReaderQuotas.MaxDepth = 20971520;
                    lReaderQuotas.MaxNameTableCharCount = 20971520;
                    // The quotas object is assigned through reflection, looking the property up by
                    // name; nameof keeps that name in step with the property.
                    remoteBinding.GetType().GetProperty(nameof(remoteBinding.ReaderQuotas)).SetValue(remoteBinding, lReaderQuotas, null);

                    var factory = new ChannelFactory<IAIT2ApothekenInfoLightServiceQuery>(remoteBinding, remoteAddress);
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        // Behaviors must be on the contract description before CreateChannel opens
                        // the factory, so this loop has to run first.
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // The operation timeout set just below is TimeSpan(0, 10, 0), i.e. ten minutes
                    // per call.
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
                        // Close on a faulted channel throws, so a faulted channel is aborted
                        // instead; any exception from a normal Close also falls back to Abort.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                            ((IContextChannel)_remoteService).Abort();
                        else
                            ((IContextChannel)_remoteService).Close();
                    }
                    catch (System.Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }

                    // Cleared in every case so the next InitServiceClient or RemoteService read
                    // builds a new channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only closes the channel; a later call through RemoteService would build a new one.
        /// </summary>
        public void Dispose() => Close();
    }
}
