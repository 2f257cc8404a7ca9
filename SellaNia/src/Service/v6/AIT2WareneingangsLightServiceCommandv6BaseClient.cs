/*
 * Forwards CreateWareneingang to a remote WCF command endpoint through one channel that is rebuilt
 * on demand, and declares the v6 to v3 command interfaces. Three typed faults are unwrapped and
 * their detail is thrown directly, leaving the channel in place. Every other caught failure closes
 * and rebuilds the channel before throwing, so later calls start on a fresh channel. Transport
 * failures can notify ServiceClientConfig.LostConnectionHandler, and all access to the channel
 * goes through _lock.
 */
using System;
using System.ServiceModel;
using BDS.WCF.Serialization;
using VelviTix.Exceptions;
using SellaNia.Helper;
using SellaNia.Exceptions;
using Data=VelviTix.Data;
using SellaNia.Services;

namespace SellaNia.Service.v6
{
	public class AIT2WareneingangsLightServiceCommandv6BaseClient : VelviTix.Service.v6.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand, VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand, IDisposable
	{
		private VelviTix.Service.v6.IAIT2WareneingangsLightServiceCommand _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// A client built by the AIT2DataServiceClients container receives the shared singleton
        /// here; one constructed directly leaves it null and skips the check.
        /// </summary>
        private IStatusHolder _statusHolder;

		/// <summary>
		/// InjectionProperty("StatusHolder") in AIT2DataServiceClients targets this setter by name,
		/// so renaming it breaks that registration.
		/// </summary>
		internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
		public void CreateWareneingang(AIT2.Poco.Light.AIT2WareneingangLightPoco wareneingang)
		{
		// Checks the connection, then sends through the v3 interface cast from the v6 channel. The
		// three typed fault clauses throw the server's exception object from the detail unchanged
		// and keep the channel; they must stay above the general FaultException clause.
		try
		{
			// Check status
			if (_statusHolder != null) { _statusHolder.EnsureConnected(); }
			// Invoke operation
			((VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand)RemoteService).CreateWareneingang(wareneingang);
		}
		catch (FaultException<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> e) { throw e.Detail;}
			catch (FaultException<ArgumentException> e) { throw e.Detail;}
			catch (FaultException<FormatException> e) { throw e.Detail;}
			catch (FaultException e) {
				// Without ExceptionDetail the type name is null, and the fault goes to the rethrow
				// after both checks.
				var detailType = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
				// An offline fault becomes a local AIT2OfflineModusException wrapping the original
				// fault.
				if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName)) {
                        this.Close();
                        this.InitServiceClient();
                        throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
				// A lost connection reported by the server becomes
				// AIT2RemoteLostWCFRemoteException, distinct from the local
				// AIT2LostWCFRemoteException thrown below.
				if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName)) {
					this.Close();
					this.InitServiceClient();
					throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
				}
				// Close must come before InitServiceClient, because InitServiceClient alone keeps
				// the existing, possibly faulted, channel.
				this.Close();
				this.InitServiceClient();
				throw e;
			}
			catch(ServerTooBusyException e) {
                // Checked before CommunicationException, its base class; no lost-connection
                // handler is called here.
                this.Close();
                this.InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);            
            } 
			catch (CommunicationException e) {
                // Catches every remaining CommunicationException; the handler is called only when
                // enabled.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                    {ServiceClientConfig.LostConnectionHandler(e);}
                throw new AIT2LostWCFRemoteException("", e);            
            } 
			catch (System.Net.WebException e) {
                // WebException and TimeoutException are not CommunicationExceptions, hence
                // separate but identical clauses.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                    {ServiceClientConfig.LostConnectionHandler(e);}
                throw new AIT2LostWCFRemoteException("", e);            
            } 
			catch(TimeoutException e) {
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                    {ServiceClientConfig.LostConnectionHandler(e);}
                throw new AIT2LostWCFRemoteException("", e);            
            }
			catch(System.Xml.XmlException e) {
				// Failures parsing the reply count as configuration errors.
				this.Close();
                this.InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);            
            } 
		}
	/// <summary>
	/// Defaults both handler flags to true; the relative path is appended to uri as is.
	/// </summary>
	public AIT2WareneingangsLightServiceCommandv6BaseClient( string uri) : this(uri, true, true, @"v6/IAIT2WareneingangsLightServiceCommand") {} 
	/// <summary>
	/// This overload lets callers switch the handlers off; _lock at the end of this line guards the
	/// channel field.
	/// </summary>
	public AIT2WareneingangsLightServiceCommandv6BaseClient( string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, @"v6/IAIT2WareneingangsLightServiceCommand") {} 	private readonly object _lock = new object();

	/// <summary>
	/// The channel, read under the lock and rebuilt first when a failed call on another thread
	/// has just closed it.
	/// </summary>
	private VelviTix.Service.v6.IAIT2WareneingangsLightServiceCommand RemoteService
	{
		get
		{
			lock (_lock)
			{
				// Re-entrant: InitServiceClient locks _lock again on the same thread.
				InitServiceClient();
				return _remoteService;
			}
		}
	}
	protected AIT2WareneingangsLightServiceCommandv6BaseClient( string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			// The channel exists once the constructor returns, before StatusHolder is injected.
			this.InitServiceClient();
		}
		
		internal void InitServiceClient()
		{
			lock (_lock) 
			{
				// Null only before the first build or after Close.
				if (_remoteService is null) 
				{
					string addr = _uri + _serviceAddress.ToString();
					EndpointAddress endpointAddress = new EndpointAddress(addr);
					var binding = new BasicHttpBinding();
					// 20971520, which is 20 × 1024 × 1024, is applied to the message size and to
					// every reader quota, including MaxDepth.
					binding.MaxReceivedMessageSize = 20971520;
					var quotas = new System.Xml.XmlDictionaryReaderQuotas();
					quotas.MaxStringContentLength = 20971520;
					quotas.MaxArrayLength = 20971520;
					quotas.MaxBytesPerRead = 20971520;
					quotas.MaxDepth = 20971520;
					quotas.MaxNameTableCharCount = 20971520;
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);
					// The formatter behaviour must be on each operation before CreateChannel opens
					// the factory.
					var factory = new ChannelFactory<VelviTix.Service.v6.IAIT2WareneingangsLightServiceCommand> (binding, endpointAddress);
					foreach (var op in factory.Endpoint.Contract.Operations) 
					{
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}
					// Each call on this channel then gets a 10-minute OperationTimeout.
					_remoteService = factory.CreateChannel();
					((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}


		internal void Close()
		{
			lock (this._lock) {
				if (this._remoteService != null) {
					try {
						// Faulted channels are aborted; a graceful Close that throws falls back to
						// Abort.
						if (((IContextChannel)this._remoteService).State == System.ServiceModel.CommunicationState.Faulted){
							((IContextChannel)this._remoteService).Abort();}
						else{
							((IContextChannel)this._remoteService).Close();}
						}
					catch (Exception ) {
						((IContextChannel)this._remoteService).Abort();
						}
						// Always cleared, so the field never points at a closed channel.
						this._remoteService = null;
				}	
			}
		}

		/// <summary>
		/// Dispose is just Close: the object stays usable and rebuilds its channel on the next
		/// call.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

	}
}
