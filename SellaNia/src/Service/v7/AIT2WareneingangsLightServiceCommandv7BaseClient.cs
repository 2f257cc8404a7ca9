/*
 * Client for the v7 goods-receipt command service, exposing one write operation,
 * CreateWareneingang, to callers of the v3 to v7 command interfaces. The method runs the optional
 * status-holder check, then sends the call over a channel that RemoteService fetches and rebuilds
 * under the shared lock when needed. Three typed server faults are unwrapped and their detail
 * rethrown as is. Every other failure resets the channel through Close and InitServiceClient
 * before one of the program's own exceptions, or the original fault, is thrown. Channel setup,
 * with 20 MiB quotas, the custom operation behavior and a ten-minute timeout, is done only while
 * no channel exists.
 */
using AIT2.Poco.Light;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Exceptions;
using BDS.WCF.Serialization;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

namespace SellaNia.Service.v7
{
    using VelviTix.Service.v7;
    /// <summary>
    ///  AIT2WareneingangsLightServiceCommand v7
    /// </summary>
    public class AIT2WareneingangsLightServiceCommandv7BaseClient: IAIT2WareneingangsLightServiceCommand,
        VelviTix.Service.v6.IAIT2WareneingangsLightServiceCommand,
        VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand,
        VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand,
        VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand,
        IDisposable
    {	
		/// <summary>
		/// Null after Close until InitServiceClient runs again; holds the channel built for the v7
		/// contract.
		/// </summary>
		private IAIT2WareneingangsLightServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// Filled from the container in the v7 registration; left null, the connection check is
        /// skipped.
        /// </summary>
        internal IStatusHolder? StatusHolder { set => _statusHolder = value; }

        /// <summary>
        /// A single method that serves the v3, v4, v5, v6 and v7 interfaces at once; the remote
        /// call goes through the v3 interface's declaration of CreateWareneingang on the v7
        /// channel.
        /// </summary>
        public void CreateWareneingang(AIT2WareneingangLightPoco wareneingang)
        {
            string? excType = null;
            try
            {
                if (_statusHolder != null)
                    _statusHolder.EnsureConnected();
                ((VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand)RemoteService).CreateWareneingang(wareneingang);
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> exc) { throw exc.Detail; }
            catch (FaultException<ArgumentException> exc) { throw exc.Detail; }
            catch (FaultException<FormatException> exc) { throw exc.Detail; }
            catch (FaultException exc)
            {
                // Reached only by faults that the three typed catches above did not match; those
                // rethrow the server exception carried in Detail and leave the channel in place.
                excType=((exc as FaultException<ExceptionDetail>)?.Detail)?.Type;
                if (excType != null && excType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // The channel is reset before rethrowing so the next call does not reuse the
                    // channel that produced the fault.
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
                // A fault naming no known type is rethrown unchanged after the reset.
                Close();
                InitServiceClient();
                throw exc;
            }
            catch (ServerTooBusyException exc)
            {
                // Kept above the CommunicationException handler because ServerTooBusyException
                // derives from it.
                Close();
                InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", exc); 
            }
            catch (CommunicationException exc)
            {
                // Handles the transport failures left after the fault and busy cases; the
                // lost-connection handler runs only when that flag was set in the constructor.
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
        /// The public constructors fix the service path to
        /// "v7/IAIT2WareneingangsLightServiceCommand"; the container's InjectionConstructor(uri)
        /// resolves to this one.
        /// </summary>
        public AIT2WareneingangsLightServiceCommandv7BaseClient(string uri)
            : this(uri, true, true, "v7/" + "IAIT2WareneingangsLightServiceCommand")
        {            
        }
        public AIT2WareneingangsLightServiceCommandv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/" + "IAIT2WareneingangsLightServiceCommand")
        {
        }

        /// <summary>
        /// Initialized before any constructor body runs, so the lock in InitServiceClient is ready
        /// during construction.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2WareneingangsLightServiceCommand RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // The same thread can enter the lock again, so this nested call does not
                    // deadlock; it rebuilds the channel only if Close has cleared it.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        /// <summary>
        /// Builds the first channel right away, so errors in the uri or binding surface at
        /// construction.
        /// </summary>
        protected AIT2WareneingangsLightServiceCommandv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
                    // Plain string concatenation, so the uri needs a trailing slash for the
                    // service path to land under it.
                    var remoteAddress = new EndpointAddress(_uri + _serviceAddress.ToString());
                    BasicHttpBinding remoteBinding = new BasicHttpBinding();
                    // 20 × 1024 × 1024 = 20971520, a 20 MiB cap that is reused below for every
                    // reader quota.
                    remoteBinding.MaxReceivedMessageSize = 20971520;

                    var lReaderQuotas = new XmlDictionaryReaderQuotas();
                    lReaderQuotas.MaxStringContentLength = 20971520;
                    lReaderQuotas.MaxArrayLength = 20971520;
                    lReaderQuotas.MaxBytesPerRead = 20971520;
                    lReaderQuotas.MaxDepth = 20971520;
                    lReaderQuotas.MaxNameTableCharCount = 20971520;
                    // The reader quotas are set by a reflective property lookup by name rather
                    // than by direct assignment.
                    remoteBinding.GetType().GetProperty(nameof(remoteBinding.ReaderQuotas)).SetValue(remoteBinding, lReaderQuotas, null);

                    var factory = new ChannelFactory<IAIT2WareneingangsLightServiceCommand>(remoteBinding, remoteAddress);
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        // Must run before CreateChannel, which opens the factory and fixes the
                        // contract description.
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // A ten-minute operation timeout, TimeSpan(0, 10, 0), is put on the new
                    // channel right after creation.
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
                        // A faulted channel cannot be closed cleanly, so it is aborted; a Close
                        // that throws is also answered with Abort.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                            ((IContextChannel)_remoteService).Abort();
                        else
                            ((IContextChannel)_remoteService).Close();
                    }
                    catch (System.Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }

                    // Clearing the field is what makes the next InitServiceClient build a new
                    // channel.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Disposal only closes the channel; the object can still build a new one if it is called
        /// again.
        /// </summary>
        public void Dispose() => Close();
    }
}
