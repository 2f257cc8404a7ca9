/*
 * Wraps a WCF channel to the versioned article query service and exposes that same query contract
 * to callers. Each public query runs the optional StatusHolder check, then forwards through
 * RemoteService, which rebuilds the channel under a shared lock whenever the field is null. On any
 * failure the method closes the channel and builds a fresh one. It then rethrows the original
 * fault or a local exception chosen by failure kind: server offline or lost-remote faults by type
 * name, transport and timeout failures as lost-connection errors, and busy-server and XML errors
 * as configuration errors. Dispose closes the channel, but a later call would build a new one.
 */
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using AIT2.Poco.Light;
using BDS.WCF.Serialization;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using VelviTix.Service.v7;
using SellaNia.Helper;

namespace SellaNia.Service.v7
{
    /// <summary>
    /// Implements the remote contract itself, so it can be used wherever that interface is
    /// expected; every contract method is a forwarding call wrapped in the same reset-and-translate
    /// error handling.
    /// </summary>
    public class AIT2ArtikelLightServiceQueryv7BaseClient : IAIT2ArtikelLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Current channel, or null between a Close and the next InitServiceClient; it is read and
        /// replaced only under _lock.
        /// </summary>
        private IAIT2ArtikelLightServiceQuery _remoteService;
        /// <summary>
        /// Joined to _uri with no separator added when the endpoint address is built, so _uri needs
        /// its own trailing separator.
        /// </summary>
        private readonly String _serviceAddress;
        private readonly String _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler after the channel is rebuilt and before the
        /// wrapping exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// Optional hook set from within the assembly; when null, the connection check before each
        /// call is skipped, and only this class can read it.
        /// </summary>
        internal IStatusHolder StatusHolder { private get; set; }

        /// <summary>
        /// Fetches the full sortiment list. C# requires FaultException and ServerTooBusyException
        /// to be caught before CommunicationException, from which both derive, so the catch order
        /// below cannot be rearranged freely.
        /// </summary>
        public List<AIT2ArtikelLightPocoV2> GetSortiment()
        {
            try
            {
                // Runs inside the try, so any exception it throws of a type caught below is
                // handled exactly like a failed remote call, including the channel reset.
                if (StatusHolder != null)
                    StatusHolder.EnsureConnected();

                // RemoteService holds the lock only while fetching or rebuilding the channel; the
                // remote call itself runs outside it, so concurrent calls can share one channel.
                return RemoteService.GetSortiment();
            }
            catch (FaultException f)
            {
                // The as-cast yields null for faults that are not FaultException<ExceptionDetail>,
                // and Detail.Type then holds the full name of the exception type raised on the
                // server, which is compared against local type names below.
                String ExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // Close followed by InitServiceClient leaves a fresh channel in place, so the
                    // next call does not reuse one that may be faulted.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    // The server-side lost-remote fault becomes AIT2RemoteLostWCFRemoteException,
                    // a different type from the AIT2LostWCFRemoteException this client throws for
                    // its own transport failures.
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }
                Close();
                InitServiceClient();
                // Any other fault, including one with no ExceptionDetail, leaves unchanged after
                // the channel reset.
                throw f;

            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                // A busy server is reported as a configuration error rather than a lost
                // connection, so LostConnectionHandler is not invoked here.
                throw new AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                // The handler runs after the new channel exists; if it throws, that exception
                // replaces the AIT2LostWCFRemoteException below.
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                // WebException does not derive from CommunicationException, so it needs its own
                // handler, but it is treated the same way.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.TimeoutException e)
            {
                // TimeoutException is likewise separate from CommunicationException; a call
                // exceeding the ten-minute OperationTimeout set in InitServiceClient lands here.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.Xml.XmlException e)
            {
                // An XML parse failure is reported as a configuration error, without calling the
                // lost-connection handler.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
        }

        /// <summary>
        /// Returns the lagerstand for one artikelTypNr as a nullable Int32, passed through from the
        /// service as is; errors are handled as in GetSortiment.
        /// </summary>
        public Int32? GetLagerstand(Int32 artikelTypNr)
        {
            try
            {
                if (StatusHolder != null)
                    StatusHolder.EnsureConnected();

                return RemoteService.GetLagerstand(artikelTypNr);
            }
            catch (FaultException f)
            {
                // Same type-name match as in GetSortiment: only FaultException<ExceptionDetail>
                // carries a server type name.
                String ExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    // Reported as the remote-side lost-connection type, not as a local transport
                    // failure.
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }
                Close();
                InitServiceClient();
                throw f;

            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.Xml.XmlException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
        }

        /// <summary>
        /// Forwards the strichcode poco unchanged and returns whatever list the service sends;
        /// errors are handled as in GetSortiment.
        /// </summary>
        public List<AIT2ArtikelLightPocoV2> FindByStrichcode(AIT2StrichcodeLightPoco strichcode)
        {
            try
            {
                if (StatusHolder != null)
                    StatusHolder.EnsureConnected();

                return RemoteService.FindByStrichcode(strichcode);
            }
            catch (FaultException f)
            {
                String ExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }
                Close();
                InitServiceClient();
                throw f;

            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                // Configuration error, as for every busy-server case in this class.
                throw new AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.Xml.XmlException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
        }

        /// <summary>
        /// Returns the detailed lagerstand poco for one artikelTypNr; errors are handled as in
        /// GetSortiment.
        /// </summary>
        public AIT2LagerstaendeLightPocoV2 GetDetailedLagerstand(Int32 artikelTypNr)
        {
            try
            {
                if (StatusHolder != null)
                    StatusHolder.EnsureConnected();

                return RemoteService.GetDetailedLagerstand(artikelTypNr);
            }
            catch (FaultException f)
            {
                String ExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }
                Close();
                InitServiceClient();
                throw f;

            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.Xml.XmlException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
        }

        /// <summary>
        /// Returns a list of AIT2LagerstaendeLightPocoV2 for the sortiment in a single call; errors
        /// are handled as in GetSortiment.
        /// </summary>
        public List<AIT2LagerstaendeLightPocoV2> GetSortimentWithDetailedLagerstand()
        {
            try
            {
                if (StatusHolder != null)
                    StatusHolder.EnsureConnected();

                return RemoteService.GetSortimentWithDetailedLagerstand();
            }
            catch (FaultException f)
            {
                String ExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }
                Close();
                InitServiceClient();
                throw f;

            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.Xml.XmlException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
        }

        /// <summary>
        /// Unlike the other queries, this one also has a typed fault handler, placed ahead of the
        /// general FaultException catch.
        /// </summary>
        public List<LagerkorrekturGrundLightPocoV1> GetLagerkorrekturGruende()
        {
            try
            {
                if (StatusHolder != null)
                    StatusHolder.EnsureConnected();

                return RemoteService.GetLagerkorrekturGruende();
            }
            catch(FaultException<AIT2NotSupportedInDSModeException> e)
            {
                // The server's AIT2NotSupportedInDSModeException is unwrapped and thrown directly,
                // and the channel is kept. This catch must precede the general FaultException
                // catch because FaultException<T> derives from FaultException.
                throw e.Detail;
            }
            catch (FaultException f)
            {
                String ExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }
                Close();
                InitServiceClient();
                throw f;

            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.TimeoutException e)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(e);

                throw new AIT2LostWCFRemoteException("", e);
            }
            catch (System.Xml.XmlException e)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);
            }
        }

        /// <summary>
        /// Targets the default v7 contract address with both handler flags set to true.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv7BaseClient(String uri) : this(uri, true, true, "v7/IAIT2ArtikelLightServiceQuery") { }

        /// <summary>
        /// Same default address, with both flags chosen by the caller.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv7BaseClient(String uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IAIT2ArtikelLightServiceQuery") { }

        /// <summary>
        /// Declared after the methods, but as an instance field initializer it is assigned before
        /// any constructor body runs, so the constructor's InitServiceClient call can lock on it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2ArtikelLightServiceQuery RemoteService
        {
            get
            {
                // Monitor locks are re-entrant, so InitServiceClient taking _lock again from
                // inside this block does not deadlock.
                lock (_lock)
                {
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }

        // Special Constructor to support not standard Servicename. (e.g. Versioniert)
        protected AIT2ArtikelLightServiceQueryv7BaseClient(String uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            // Builds the channel eagerly, so an exception while creating the factory or channel
            // surfaces from the constructor rather than from the first call.
            InitServiceClient();
        }

        /// <summary>
        /// Does nothing when a channel already exists, so the getter and every error path can call
        /// it repeatedly; only a preceding Close makes it build again.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                    return;

                // Plain concatenation: a uri ending in a slash followed by the default address
                // gives a path ending in v7/IAIT2ArtikelLightServiceQuery.
                EndpointAddress address = new EndpointAddress(_uri + _serviceAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                // 20971520 is 20 × 1024 × 1024, so response messages up to 20 MiB are accepted;
                // the reader quotas below use the same figure.
                binding.MaxReceivedMessageSize = 20971520L;

                System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas();
                quotas.MaxStringContentLength = 20971520;
                quotas.MaxArrayLength = 20971520;
                quotas.MaxBytesPerRead = 20971520;
                quotas.MaxDepth = 20971520;
                quotas.MaxNameTableCharCount = 20971520;
                // Assigned through reflection on the ReaderQuotas property; this still invokes
                // that property's setter on the binding.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                ChannelFactory<IAIT2ArtikelLightServiceQuery> factory = new ChannelFactory<IAIT2ArtikelLightServiceQuery>(binding, address);
                foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
                {
                    // Behaviors are added before CreateChannel, because the factory opens when the
                    // first channel is created and later changes to its contract description are
                    // not applied.
                    operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }

                // The new channel then gets an OperationTimeout of ten minutes (0 h, 10 min, 0 s),
                // which applies to every call made on it.
                _remoteService = factory.CreateChannel();
                ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
            }
        }

        /// <summary>
        /// Tears down the current channel and clears the field, so the next RemoteService read or
        /// InitServiceClient call builds a new one; with no channel it returns at once.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                    return;

                ICommunicationObject channel = (ICommunicationObject)_remoteService;
                try
                {
                    // Calling Close on a faulted channel would throw, so a faulted channel is
                    // aborted instead.
                    if (channel.State == CommunicationState.Faulted)
                        channel.Abort();
                    else
                        channel.Close();
                }
                catch (Exception)
                {
                    // If a graceful Close throws, for instance because the channel faulted
                    // meanwhile or closing timed out, Abort releases it without further exchange.
                    channel.Abort();
                }
                // Cleared even when closing failed, so a broken channel is never handed out again.
                _remoteService = null;
            }
        }

        public void Dispose()
        {
            // Disposal does not block reuse: a later call through RemoteService creates a new
            // channel.
            Close();
        }
    }
}
