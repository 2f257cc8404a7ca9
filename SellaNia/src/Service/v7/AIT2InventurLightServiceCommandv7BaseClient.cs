/*
 * Wraps a WCF channel to the versioned inventur command service and forwards two submit operations
 * that return nothing. Each submit runs the optional StatusHolder check, sends through
 * RemoteService, which rebuilds the channel under a shared lock when the field is null, and maps
 * any failure. Typed server faults for the listed exception types are unwrapped and their detail
 * rethrown with the channel kept. All other failures close and rebuild the channel first, then
 * throw the original fault or a local offline, lost-connection or configuration exception. Channel
 * setup, closing and disposal follow the same pattern as the article query client.
 */
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using BDS.WCF.Serialization;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using VelviTix.Service.v7;
using SellaNia.Helper;

namespace SellaNia.Service.v7
{
    /// <summary>
    /// Implements the command contract so it can be used wherever that interface is expected.
    /// </summary>
    public class AIT2InventurLightServiceCommandv7BaseClient :IAIT2InventurLightServiceCommand, IDisposable
    {
        /// <summary>
        /// Null between Close and the next InitServiceClient; accessed only under _lock.
        /// </summary>
        private IAIT2InventurLightServiceCommand _remoteService;
        /// <summary>
        /// Appended to _uri with no separator to form the endpoint address.
        /// </summary>
        private readonly String _serviceAddress;
        private readonly String _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler after the channel is rebuilt.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// Optional; when null, no connection check runs before a submit.
        /// </summary>
        internal IStatusHolder StatusHolder { private get; set; }

        /// <summary>
        /// Submits a perminventur list. Nothing is returned, so success is known only when no
        /// exception is thrown.
        /// </summary>
        public void SubmitPermInventurliste(PermInventurLightPocoV2 liste)
        {
            try
            {
                if (StatusHolder != null)
                    StatusHolder.EnsureConnected();

                RemoteService.SubmitPermInventurliste(liste);
            }
            catch (FaultException<AIT2ElementNotFoundException> e)
            {
                // Typed faults for these four exception types are unwrapped so callers receive the
                // server's exception object; these paths keep the current channel, unlike the
                // handlers further down.
                throw e.Detail;
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> e)
            {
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
            catch (FaultException f)
            {
                // Faults not matched by the typed catches arrive here; only
                // FaultException<ExceptionDetail> yields a server type name.
                String ExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (ExceptionType != null && ExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    // Close and then InitServiceClient replace the channel before the offline
                    // exception is thrown.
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
                // Unrecognised faults, including typed faults of other types, are rethrown after
                // the channel reset.
                throw f;

            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                // A busy server is reported as a configuration error, without calling the
                // lost-connection handler.
                throw new AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                // Runs after the new channel exists; if it throws, its exception replaces the
                // AIT2LostWCFRemoteException.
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
        /// Submits a stichtagsinventur with the same handling as SubmitPermInventurliste, except
        /// that AIT2ElementNotFoundException has no typed catch here, so such a fault reaches the
        /// general FaultException handler and resets the channel.
        /// </summary>
        public void SubmitStichtagsinventurliste(InventurLightPocoV1 inventur)
        {
            try
            {
                if (StatusHolder != null)
                    StatusHolder.EnsureConnected();

                RemoteService.SubmitStichtagsinventurliste(inventur);
            }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> e)
            {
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
        /// Default v7 command address, with both handler flags set to true.
        /// </summary>
        public AIT2InventurLightServiceCommandv7BaseClient(String uri) : this(uri, true, true, "v7/IAIT2InventurLightServiceCommand") { }

        /// <summary>
        /// Same default address, with both flags chosen by the caller.
        /// </summary>
        public AIT2InventurLightServiceCommandv7BaseClient(String uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/IAIT2InventurLightServiceCommand") { }

        /// <summary>
        /// Assigned by its initializer before any constructor body runs, so the constructor's
        /// InitServiceClient call can lock on it.
        /// </summary>
        private readonly object _lock = new object();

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
                    // The re-entrant Monitor lets InitServiceClient take _lock again here without
                    // deadlocking.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }

        // Special Constructor to support not standard Servicename. (e.g. Versioniert)
        protected AIT2InventurLightServiceCommandv7BaseClient(String uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            // Builds the channel eagerly, so channel-creation exceptions surface from the
            // constructor.
            InitServiceClient();
        }

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Does nothing while a channel exists; only a preceding Close makes it build
                // again.
                if (_remoteService != null)
                    return;

                EndpointAddress address = new EndpointAddress(_uri + _serviceAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                // 20 × 1024 × 1024 = 20971520, a 20 MiB limit on received messages, matched by the
                // reader quotas.
                binding.MaxReceivedMessageSize = 20971520L;

                System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas();
                quotas.MaxStringContentLength = 20971520;
                quotas.MaxArrayLength = 20971520;
                quotas.MaxBytesPerRead = 20971520;
                quotas.MaxDepth = 20971520;
                quotas.MaxNameTableCharCount = 20971520;
                // Set through reflection, which still invokes the ReaderQuotas setter.
                binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);

                ChannelFactory<IAIT2InventurLightServiceCommand> factory = new ChannelFactory<IAIT2InventurLightServiceCommand>(binding, address);
                foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
                {
                    // Added before CreateChannel, since the factory opens when the first channel
                    // is created and ignores later description changes.
                    operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                }

                // The channel then gets a ten-minute OperationTimeout for every call.
                _remoteService = factory.CreateChannel();
                ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
            }
        }

        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                    return;

                ICommunicationObject channel = (ICommunicationObject)_remoteService;
                try
                {
                    // A faulted channel would throw on Close, so it is aborted; if Close throws
                    // anyway, the catch aborts it.
                    if (channel.State == CommunicationState.Faulted)
                        channel.Abort();
                    else
                        channel.Close();
                }
                catch (Exception)
                {
                    channel.Abort();
                }
                // Cleared regardless of how closing went, so the next use builds a fresh channel.
                _remoteService = null;
            }
        }

        public void Dispose()
        {
            // A later call through RemoteService after Dispose still builds a new channel.
            Close();
        }
    }
}
