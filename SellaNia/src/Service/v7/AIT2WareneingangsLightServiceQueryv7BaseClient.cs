/*
 * Client for the v7 goods-receipt query service, returning confirmed orders through
 * GetBestaetigteBestellungen. A call runs the optional status-holder check, then fetches the
 * channel through RemoteService, which rebuilds it under the lock if a reset cleared it. Failures
 * are sorted by exception type. Each path closes and rebuilds the channel, then throws an offline,
 * lost-connection or configuration exception, or the original fault. The class answers both the v6
 * and v7 query interfaces with one implementation.
 */
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using SellaNia.Helper;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v7
{
    using VelviTix.Service.v7;
    /// <summary>
    ///  AIT2WareneingangsLightServiceQuery v7
    /// </summary>
    public class AIT2WareneingangsLightServiceQueryv7BaseClient: IAIT2WareneingangsLightServiceQuery,
        VelviTix.Service.v6.IAIT2WareneingangsLightServiceQuery,
        IDisposable
    {	
		/// <summary>
		/// The v7 channel, or null after Close; InitServiceClient fills it only while it is null.
		/// </summary>
		private IAIT2WareneingangsLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;
        /// <summary>
        /// Set by the container through InjectionProperty("StatusHolder"); when null, no connection
        /// check is made before the call.
        /// </summary>
        internal IStatusHolder? StatusHolder { set => _statusHolder = value; }

        /// <summary>
        /// Returns the remote result as is; nothing is cached, so every call is a round trip.
        /// </summary>
        public BestaetigteBestellungenV3 GetBestaetigteBestellungen()
        {
            string? excType = null;
            try
            {
                if (_statusHolder != null)
                    _statusHolder.EnsureConnected();
                // The call is made through the v6 interface's declaration of
                // GetBestaetigteBestellungen on the v7 channel.
                return ((VelviTix.Service.v6.IAIT2WareneingangsLightServiceQuery)RemoteService).GetBestaetigteBestellungen();
            }
            catch (FaultException exc)
            {
                // Detail.Type is read only from FaultException<ExceptionDetail>; for any other
                // fault excType stays null and only the final reset and rethrow apply.
                excType=((exc as FaultException<ExceptionDetail>)?.Detail)?.Type;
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
                Close();
                InitServiceClient();
                // After the reset, a fault with an unrecognized or missing type name is rethrown
                // as the same object.
                throw exc;
            }
            catch (ServerTooBusyException exc)
            {
                // Must stay above the CommunicationException handler, which would otherwise catch
                // this subtype first.
                Close();
                InitServiceClient();
				throw new AIT2DataServiceConfigurationException("", exc); 
            }
            catch (CommunicationException exc)
            {
                Close();
                InitServiceClient();
                // The optional lost-connection handler is called after the channel has already
                // been rebuilt.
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
        /// Defaults both handler flags to true and fixes the path to
        /// "v7/IAIT2WareneingangsLightServiceQuery".
        /// </summary>
        public AIT2WareneingangsLightServiceQueryv7BaseClient(string uri)
            : this(uri, true, true, "v7/" + "IAIT2WareneingangsLightServiceQuery")
        {            
        }
        public AIT2WareneingangsLightServiceQueryv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v7/" + "IAIT2WareneingangsLightServiceQuery")
        {
        }

        /// <summary>
        /// Runs as a field initializer before the constructor body, so InitServiceClient can lock
        /// on it during construction.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2WareneingangsLightServiceQuery RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // Reentrant lock, so this nested InitServiceClient call proceeds on the same
                    // thread; it does nothing if a channel already exists.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        protected AIT2WareneingangsLightServiceQueryv7BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;

            // The first channel is built here, so an invalid uri fails during construction.
            InitServiceClient();
        }

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The two strings are joined directly, so the uri must end in a slash.
                    var remoteAddress = new EndpointAddress(_uri + _serviceAddress.ToString());
                    BasicHttpBinding remoteBinding = new BasicHttpBinding();
                    // 20971520 = 20 × 1024 × 1024, i.e. a 20 MiB cap on received messages, with
                    // the same number used for all reader quotas.
                    remoteBinding.MaxReceivedMessageSize = 20971520;

                    var lReaderQuotas = new XmlDictionaryReaderQuotas();
                    lReaderQuotas.MaxStringContentLength = 20971520;
                    lReaderQuotas.MaxArrayLength = 20971520;
                    lReaderQuotas.MaxBytesPerRead = 20971520;
                    lReaderQuotas.MaxDepth = 20971520;
                    lReaderQuotas.MaxNameTableCharCount = 20971520;
                    remoteBinding.GetType().GetProperty(nameof(remoteBinding.ReaderQuotas)).SetValue(remoteBinding, lReaderQuotas, null);

                    var factory = new ChannelFactory<IAIT2WareneingangsLightServiceQuery>(remoteBinding, remoteAddress);
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // Behaviors were added to every operation before this call, as CreateChannel
                    // opens the factory; a ten-minute per-call timeout is then set on the channel.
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
                        // Aborts a faulted channel directly, and falls back to Abort if a normal
                        // Close throws.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                            ((IContextChannel)_remoteService).Abort();
                        else
                            ((IContextChannel)_remoteService).Close();
                    }
                    catch (System.Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }

                    // Cleared either way, so RemoteService will build a new channel on the next
                    // call.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Dispose only closes the channel; a later call would build a new one.
        /// </summary>
        public void Dispose() => Close();
    }
}
