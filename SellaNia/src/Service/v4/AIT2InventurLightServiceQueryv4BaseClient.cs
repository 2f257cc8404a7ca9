/*
 * Wraps a WCF channel for the inventory query contract behind the same contract interfaces, and
 * turns transport and server failures into the application's own exceptions. Each public operation
 * reads the channel through RemoteService, asks the optional status holder to ensure a connection,
 * and forwards the call. On any caught failure it closes that channel if it is still current,
 * builds a fresh one at once, and throws a mapped exception. All channel creation and teardown run
 * under one lock, and Dispose closes whatever channel is current.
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
	
	public class AIT2InventurLightServiceQueryv4BaseClient : VelviTix.Service.v4.IAIT2InventurLightServiceQuery, VelviTix.Service.v3.IAIT2InventurLightServiceQuery, IDisposable
	{
	    /// <summary>
	    /// Null between a Close and the next InitServiceClient; every read and write of it happens
	    /// under _lock.
	    /// </summary>
	    private VelviTix.Service.v4.IAIT2InventurLightServiceQuery _remoteService;

        private readonly String _serviceAddress;
	    private readonly String _uri;
        private readonly Boolean _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Setter only; when left unset, the operations skip EnsureConnected and call the channel
        /// directly. SetupContainer names this property for injection.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

	    public VelviTix.Data.PermInventurenLightPocoV1 GetPermanenteInventuren()
	    {
	        // Declared outside the try so the catch blocks know which channel failed. It stays
	        // null if reading RemoteService itself threw, and CloseIfCurrent then closes whatever
	        // channel is current.
	        VelviTix.Service.v4.IAIT2InventurLightServiceQuery remoteService = null;
	        try
            {
                remoteService = RemoteService;
                if (this._statusHolder != null)
                {
                    // Runs after the channel has been taken, so a failure here reaches the catch
                    // blocks with remoteService already set.
                    this._statusHolder.EnsureConnected();
                }
                return remoteService.GetPermanenteInventuren();
            }
            catch (FaultException fe)
            {
                // ExceptionDetail.Type holds the full type name of the exception raised on the
                // server, so comparing it with FullName recognises that exception across the wire.
                // For a fault that is not FaultException<ExceptionDetail>, detailType is null.
                String detailType = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
                {
                    // Close and rebuild before throwing, so the next call on this instance starts
                    // with a fresh channel. If rebuilding throws, that exception propagates
                    // instead of the mapped one.
                    CloseIfCurrent(remoteService);
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", fe);
                }
                if (detailType != null && detailType.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
                {
                    CloseIfCurrent(remoteService);
                    InitServiceClient();
                    // A lost-remote fault from the server is rethrown as a different local type
                    // than the transport losses below, which lets callers tell the two apart.
                    throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
                }
                // Any other fault, typed faults included, is rethrown as is after the channel is
                // replaced.
                CloseIfCurrent(remoteService);
                InitServiceClient();
                throw fe;
            }
            catch (ServerTooBusyException e)
            {
                // ServerTooBusyException derives from CommunicationException, so this catch must
                // come before that one to be reached. It is reported as a configuration exception,
                // not as a lost connection.
                CloseIfCurrent(remoteService);
                InitServiceClient();
                throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                // Reached by channel failures other than faults and ServerTooBusyException; both
                // of those also derive from CommunicationException and are caught earlier.
                CloseIfCurrent(remoteService);
                InitServiceClient();
                // The shared handler is called before the throw, and only when the instance was
                // built with useLostConnectionHandler true, which is the default of the
                // one-argument constructor.
                if (this._useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                CloseIfCurrent(remoteService);
                InitServiceClient();
                if (this._useLostConnectionHandler)
                { 
                     ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (TimeoutException e)
            {
                // TimeoutException is not a CommunicationException. With the ten-minute
                // OperationTimeout set in InitServiceClient, a call still waiting after 10 minutes
                // lands here and is reported as a lost connection.
                CloseIfCurrent(remoteService);
                InitServiceClient();
                if (this._useLostConnectionHandler)
                { 
                     ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (XmlException e)
            {
                // XML that cannot be read in a reply is treated as a configuration problem, like
                // ServerTooBusyException.
                CloseIfCurrent(remoteService);
                InitServiceClient();
                throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", e);
            }
        }

	    /// <summary>
	    /// Same flow and the same mapping of each failure as GetPermanenteInventuren.
	    /// </summary>
	    public int GetInvGebuchtFor(int artikelTypNr, DateTime utcInventurStart)
	    {
	        VelviTix.Service.v4.IAIT2InventurLightServiceQuery remoteService = null;
	        try
            {
                remoteService = RemoteService;
                if (this._statusHolder != null)
                {
                    this._statusHolder.EnsureConnected();
                }
                // The operation is reached through the v3 contract type; the cast requires the
                // channel to implement that interface as well.
                return ((VelviTix.Service.v3.IAIT2InventurLightServiceQuery)remoteService).GetInvGebuchtFor(artikelTypNr, utcInventurStart);
            }
            catch (FaultException fe)
            {
                String detailType = (fe as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (detailType != null && detailType.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
                {
                    CloseIfCurrent(remoteService);
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", fe);
                }
                if (detailType != null && detailType.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
                {
                    CloseIfCurrent(remoteService);
                    InitServiceClient();
                    throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
                }
                CloseIfCurrent(remoteService);
                InitServiceClient();
                throw fe;
            }
            catch (ServerTooBusyException e)
            {
                CloseIfCurrent(remoteService);
                InitServiceClient();
                throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", e);
            }
            catch (CommunicationException e)
            {
                CloseIfCurrent(remoteService);
                InitServiceClient();
                if (this._useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (WebException e)
            {
                CloseIfCurrent(remoteService);
                InitServiceClient();
                if (this._useLostConnectionHandler)
                { 
                     ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (TimeoutException e)
            {
                CloseIfCurrent(remoteService);
                InitServiceClient();
                if (this._useLostConnectionHandler)
                { 
                     ServiceClientConfig.LostConnectionHandler(e);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", e);
            }
            catch (XmlException e)
            {
                CloseIfCurrent(remoteService);
                InitServiceClient();
                throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", e);
            }
        }

	    /// <summary>
	    /// Defaults both handler flags to true and uses the fixed v4 path, which InitServiceClient
	    /// appends to uri.
	    /// </summary>
	    public AIT2InventurLightServiceQueryv4BaseClient(String uri) : this(uri, true, true, "v4/IAIT2InventurLightServiceQuery")
	    {
	    }

	    public AIT2InventurLightServiceQueryv4BaseClient(String uri, Boolean useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IAIT2InventurLightServiceQuery")
	    {
	    }
	    /// <summary>
	    /// Monitor locks are re-entrant, so RemoteService and CloseIfCurrent can call
	    /// InitServiceClient and Close while already holding this lock.
	    /// </summary>
	    private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v4.IAIT2InventurLightServiceQuery RemoteService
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
	    /// The channel is built at once, so a malformed uri makes EndpointAddress throw here rather
	    /// than on the first call.
	    /// </summary>
	    protected AIT2InventurLightServiceQueryv4BaseClient(String uri, Boolean useClientCreationErrorHandler, bool useLostConnectionHandler, String serviceAddress)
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
                // Builds only when no channel exists, so the call RemoteService makes on every
                // read keeps the current channel and costs little.
                if (this._remoteService == null)
                {
           		    EndpointAddress ea = new EndpointAddress(_uri + _serviceAddress.ToString());

		            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
		            basicHttpBinding.MaxReceivedMessageSize = 20971520; // 20MB
                    //You can also set the ReaderQuotas properties to similar large values as follows.
                    System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas();
                    // Every quota gets the same value 20971520, that is 20 × 1024 × 1024, the same
                    // as MaxReceivedMessageSize.
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;


                    // Assigns ReaderQuotas by property name through reflection; if that name were
                    // not found, GetProperty would return null and this line would throw
                    // NullReferenceException.
                    basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, quotas, null);
                
                    ChannelFactory<VelviTix.Service.v4.IAIT2InventurLightServiceQuery> cf = new ChannelFactory<VelviTix.Service.v4.IAIT2InventurLightServiceQuery>(basicHttpBinding, ea);
			
				    // Each operation of the contract gets the serializer behaviour before
				    // CreateChannel, because the factory applies its behaviours when it opens to
				    // create the channel.
				    foreach (OperationDescription od in cf.Endpoint.Contract.Operations)
				    {
					     od.Behaviors.Add(new HyperionFormatterOperationBehavior());
				    }
				
				    this._remoteService = cf.CreateChannel();
                    ((IContextChannel)this._remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
			    }
            }
        }

        /// <summary>
        /// Leaves _remoteService null in every outcome, so the next RemoteService read or
        /// InitServiceClient call builds a new channel.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (this._remoteService != null)
                {
                    try
                    {
                        // A faulted channel cannot be closed gracefully, so it is aborted; a
                        // graceful Close that throws also falls back to Abort.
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

        /// <summary>
        /// Closes the channel only if it is still the one that failed, so a channel already
        /// rebuilt by another thread stays open.
        /// </summary>
        private void CloseIfCurrent(VelviTix.Service.v4.IAIT2InventurLightServiceQuery failed)
        {
            lock (_lock)
            {
                // A null argument means the failing call never obtained a channel, and then
                // whatever channel is current is closed.
                if (failed == null || this._remoteService == failed)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Closes only the current channel; the instance stays usable, since the next RemoteService
        /// read builds a new one.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
#pragma warning restore 1591
