/*
 * Forwards GetBestaetigteBestellungen over a WCF channel to the
 * IAIT2WareneingangsLightServiceQuery contract and maps failures to application exceptions. The
 * call checks the optional status holder, reads the channel through RemoteService, which builds a
 * new one if it is missing, and returns the reply. On failure it closes the current channel,
 * builds a new one at once and then throws a mapped exception or rethrows the fault. The channel
 * sits in one field guarded by a single lock, and Dispose closes it.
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
	
	/// <summary>
	/// Declared for the v4, v3 and v2 contracts; GetBestaetigteBestellungen is forwarded through
	/// the v4 contract type without a cast.
	/// </summary>
	public class AIT2WareneingangsLightServiceQueryv4BaseClient : VelviTix.Service.v4.IAIT2WareneingangsLightServiceQuery, VelviTix.Service.v3.IAIT2WareneingangsLightServiceQuery, VelviTix.Service.v2.IAIT2WareneingangsLightServiceQuery, IDisposable
	{
	    private VelviTix.Service.v4.IAIT2WareneingangsLightServiceQuery _remoteService;

        private readonly String _serviceAddress;
	    private readonly String _uri;
        private readonly Boolean _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Stays null unless set through StatusHolder, and then no EnsureConnected check is made.
        /// </summary>
        private IStatusHolder _statusHolder;

        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

	    public VelviTix.Data.BestaetigteBestellungenV2 GetBestaetigteBestellungen()
	    {
	        try
            {
                if (this._statusHolder != null)
                {
                    this._statusHolder.EnsureConnected();
                }
                // RemoteService returns the stored channel, or a newly built one if an earlier
                // failure cleared it.
                return RemoteService.GetBestaetigteBestellungen();
            }
            catch (FaultException fe)
            {
                // ExceptionDetail.Type carries the full type name of the server exception;
                // matching it against FullName selects the offline and lost-remote cases.
                String detailType = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
                {
                    // Close clears the channel that is current now, and InitServiceClient replaces
                    // it before the throw, so the next call does not wait for the rebuild.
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
                // Faults with any other detail type, or with none, are rethrown unchanged once the
                // channel is replaced.
                throw fe;
            }
            catch (ServerTooBusyException e)
            {
                Close();
                InitServiceClient();
                // A busy server is reported as a configuration exception with an empty message and
                // the original exception as inner exception.
                throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                Close();
                InitServiceClient();
                // The handler runs only when it is enabled, which is the default of the
                // one-argument constructor, and it runs before the lost-connection exception is
                // thrown.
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
                // Calls that exceed the ten-minute OperationTimeout end here.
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
                Close();
                InitServiceClient();
                throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", e);
            }
        }

	    public AIT2WareneingangsLightServiceQueryv4BaseClient(String uri) : this(uri, true, true, "v4/IAIT2WareneingangsLightServiceQuery")
	    {
	    }

	    public AIT2WareneingangsLightServiceQueryv4BaseClient(String uri, Boolean useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IAIT2WareneingangsLightServiceQuery")
	    {
	    }
	    private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v4.IAIT2WareneingangsLightServiceQuery RemoteService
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
	    /// The settings are stored before InitServiceClient, which reads _uri and _serviceAddress
	    /// to build the channel in this constructor.
	    /// </summary>
	    protected AIT2WareneingangsLightServiceQueryv4BaseClient(String uri, Boolean useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
		{
		    _useClientCreationErrorHandler = useClientCreationErrorHandler;
		    _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
	        _serviceAddress = serviceAddress;
            this.InitServiceClient();
		}

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (this._remoteService == null)
                {
           		    EndpointAddress ea = new EndpointAddress(_uri + _serviceAddress.ToString());

		            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
		            basicHttpBinding.MaxReceivedMessageSize = 20971520; // 20MB
                    //You can also set the ReaderQuotas properties to similar large values as follows.
                    System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas();
                    // All reader quotas get 20971520, that is 20 × 1024 × 1024, alongside
                    // MaxReceivedMessageSize above.
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;


                    // Set through reflection by property name; a missing name would make
                    // GetProperty return null and this line throw.
                    basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, quotas, null);
                
                    ChannelFactory<VelviTix.Service.v4.IAIT2WareneingangsLightServiceQuery> cf = new ChannelFactory<VelviTix.Service.v4.IAIT2WareneingangsLightServiceQuery>(basicHttpBinding, ea);
			
				    foreach (OperationDescription od in cf.Endpoint.Contract.Operations)
				    {
					     // Added to each operation before CreateChannel, which is when the factory
					     // applies the behaviours.
					     od.Behaviors.Add(new HyperionFormatterOperationBehavior());
				    }
				
				    // The channel is stored only after it is fully configured; each call on it
				    // times out after the 10 minutes set on the next line.
				    this._remoteService = cf.CreateChannel();
                    ((IContextChannel)this._remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
			    }
            }
        }

        /// <summary>
        /// After Close, _remoteService is null whether the channel closed, was aborted or threw, so
        /// the next read builds a new one.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (this._remoteService != null)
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
            // Only closes the current channel; the object stays usable, since RemoteService builds
            // a new one on demand.
            Close();
        }
    }
}
#pragma warning restore 1591
