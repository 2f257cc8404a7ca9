/*
 * Forwards CreateWareneingang over a WCF channel that is rebuilt after failures, and maps those
 * failures to application exceptions. The call first asks the optional status holder to ensure a
 * connection, then invokes the channel through the v3 contract. Three typed server faults are
 * unwrapped and thrown as their detail exceptions with the channel kept. Every other failure
 * closes the current channel, builds a new one right away and throws a mapped exception. Channel
 * creation and teardown share one lock, and Dispose closes the current channel.
 */
#pragma warning disable 1591

namespace SellaNia.Service.v4
{
	using System;
	using VelviTix.Service.v4;
	using SellaNia.Helper;
	using System.Net;
	using System.ServiceModel;
	using System.ServiceModel.Description;
	using BDS.WCF.Serialization;
	using System.Xml;
	using SellaNia.Exceptions;
	using SellaNia.Services;
	
	public class AIT2WareneingangsLightServiceCommandv4BaseClient : VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand, IDisposable
	{
	    /// <summary>
	    /// Null between Close and the next InitServiceClient; accessed only under _lock.
	    /// </summary>
	    private VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand _remoteService;

        private readonly String _serviceAddress;
	    private readonly String _uri;
        private readonly Boolean _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Setter only; if it is never set, CreateWareneingang calls the channel without
        /// EnsureConnected.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

	    public void CreateWareneingang(AIT2.Poco.Light.AIT2WareneingangLightPoco wareneingang)
	    {
	        try
            {
                // Here the status check runs before the channel is read through RemoteService, and
                // its failures go through the same catch blocks.
                if (this._statusHolder != null)
                {
                    this._statusHolder.EnsureConnected();
                }
                ((VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand)RemoteService).CreateWareneingang(wareneingang);
            }
            catch (FaultException <VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> ex)
            {
                // FaultException<T> derives from FaultException, so these typed catches must
                // precede the general one or C# rejects them as unreachable. Detail is the
                // exception carried by the fault and is thrown here with its own type; the channel
                // is neither closed nor replaced on this path.
                throw ex.Detail;
            }
            catch (FaultException <System.ArgumentException> ex)
            {
                throw ex.Detail;
            }
            catch (FaultException <System.FormatException> format)
            {
                throw format.Detail;
            }
            catch (FaultException fe)
            {
                // Only FaultException<ExceptionDetail> carries a Type name to compare; for other
                // faults detailType is null and the fault is rethrown after the channel is
                // replaced.
                String detailType = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
                {
                    // Close discards whatever channel is current at this moment, not specifically
                    // the one this call used; InitServiceClient then builds its replacement.
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", fe);
                }
                if (detailType != null && detailType.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
                }
                Close();
                InitServiceClient();
                throw fe;
            }
            catch (ServerTooBusyException e)
            {
                // ServerTooBusyException and FaultException both derive from
                // CommunicationException, which is why both are caught before it.
                Close();
                InitServiceClient();
                throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                // The shared handler is notified before the throw only when
                // useLostConnectionHandler is true, the default of the one-argument constructor.
                if (this._useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                Close();
                InitServiceClient();
                if (this._useLostConnectionHandler)
                { 
                     ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (TimeoutException e)
            {
                // This includes calls that run past the ten-minute OperationTimeout set when the
                // channel was built.
                Close();
                InitServiceClient();
                if (this._useLostConnectionHandler)
                { 
                     ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (XmlException e)
            {
                // XML problems in a reply are reported as a configuration exception, not as a lost
                // connection.
                Close();
                InitServiceClient();
                throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", e);
            }
        }

	    public AIT2WareneingangsLightServiceCommandv4BaseClient(String uri) : this(uri, true, true, "v4/IAIT2WareneingangsLightServiceCommand")
	    {
	    }

	    public AIT2WareneingangsLightServiceCommandv4BaseClient(String uri, Boolean useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IAIT2WareneingangsLightServiceCommand")
	    {
	    }
	    /// <summary>
	    /// Re-entrant Monitor lock: RemoteService calls InitServiceClient while holding it, and
	    /// Close takes it again inside.
	    /// </summary>
	    private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand RemoteService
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

	    protected AIT2WareneingangsLightServiceCommandv4BaseClient(String uri, Boolean useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
		{
		    _useClientCreationErrorHandler = useClientCreationErrorHandler;
		    _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
	        _serviceAddress = serviceAddress;
            // Creating the channel in the constructor makes a malformed uri fail here.
            this.InitServiceClient();
		}

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Builds only when no channel is stored, so RemoteService can call it on every
                // read.
                if (this._remoteService == null)
                {
           		    EndpointAddress ea = new EndpointAddress(_uri + _serviceAddress.ToString());

		            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
		            basicHttpBinding.MaxReceivedMessageSize = 20971520; // 20MB
                    //You can also set the ReaderQuotas properties to similar large values as follows.
                    System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas();
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;


                    // ReaderQuotas is assigned by reflection; if the property name were not found,
                    // GetProperty would return null and this line would throw.
                    basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, quotas, null);
                
                    ChannelFactory<VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand> cf = new ChannelFactory<VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand>(basicHttpBinding, ea);
			
				    foreach (OperationDescription od in cf.Endpoint.Contract.Operations)
				    {
					     // Behaviours go in before CreateChannel, which is when the factory
					     // applies them.
					     od.Behaviors.Add(new HyperionFormatterOperationBehavior());
				    }
				
				    this._remoteService = cf.CreateChannel();
                    ((IContextChannel)this._remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
			    }
            }
        }

        internal void Close()
        {
            lock (_lock)
            {
                if (this._remoteService != null)
                {
                    try
                    {
                        // Faulted channels are aborted; a graceful Close that throws is also
                        // followed by Abort, and _remoteService is cleared either way.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                        {
                            ((IContextChannel)_remoteService).Abort();
                        }
                        else
                        {
                            ((IContextChannel)_remoteService).Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }
                    this._remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            // Closes only the current channel; a later call builds a new one through
            // RemoteService.
            Close();
        }
    }
}
#pragma warning restore 1591
