/*
 * Fetches a Data.BestaetigteBestellungenV3 result from a remote v6 WCF query endpoint through one
 * channel that is rebuilt on demand. It implements only the v6 interface and calls the channel
 * without a cast. Before each call the optional status holder checks the connection. After any
 * caught failure, Close and InitServiceClient replace the channel, and the failure is translated
 * or rethrown; channel creation and teardown share _lock.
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
	public class AIT2WareneingangsLightServiceQueryv6BaseClient : VelviTix.Service.v6.IAIT2WareneingangsLightServiceQuery, IDisposable
	{
		private VelviTix.Service.v6.IAIT2WareneingangsLightServiceQuery _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Left null unless injected; null means no check before the call.
        /// </summary>
        private IStatusHolder _statusHolder;

		internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
		public Data.BestaetigteBestellungenV3 GetBestaetigteBestellungen()
		{
		// The result comes straight from the channel; an exception from EnsureConnected is also
		// handled below if it matches a clause.
		try
		{
			// Check status
			if (_statusHolder != null) { _statusHolder.EnsureConnected(); }
			// Invoke operation
			return RemoteService.GetBestaetigteBestellungen();
		}
		catch (FaultException e) {
				// The type name is read from ExceptionDetail; other fault shapes give null.
				var detailType = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
				if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName)) {
                        this.Close();
                        this.InitServiceClient();
                        throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
				// Both checks compare against the full .NET type name sent by the server.
				if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName)) {
					this.Close();
					this.InitServiceClient();
					throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
				}
				// Any fault, recognised or not, ends with a rebuilt channel.
				this.Close();
				this.InitServiceClient();
				throw e;
			}
			catch(ServerTooBusyException e) {
                // Server overload is surfaced as a configuration error and, being a
                // CommunicationException subtype, must be caught before the next clause.
                this.Close();
                this.InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);            
            } 
			catch (CommunicationException e) {
                this.Close();
                this.InitServiceClient();
                // LostConnectionHandler is optional; the thrown AIT2LostWCFRemoteException is not.
                if (_useLostConnectionHandler)
                    {ServiceClientConfig.LostConnectionHandler(e);}
                throw new AIT2LostWCFRemoteException("", e);            
            } 
			catch (System.Net.WebException e) {
                // Same handling as CommunicationException, which WebException does not derive
                // from.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                    {ServiceClientConfig.LostConnectionHandler(e);}
                throw new AIT2LostWCFRemoteException("", e);            
            } 
			catch(TimeoutException e) {
                // A TimeoutException, such as one raised after the 10-minute OperationTimeout,
                // also counts as a lost connection.
                this.Close();
                this.InitServiceClient();
                if (_useLostConnectionHandler)
                    {ServiceClientConfig.LostConnectionHandler(e);}
                throw new AIT2LostWCFRemoteException("", e);            
            }
			catch(System.Xml.XmlException e) {
				// XML read failures on the reply map to a configuration error.
				this.Close();
                this.InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);            
            } 
		}
	/// <summary>
	/// Turns both handlers on; the path is joined to uri without an added separator, so uri needs a
	/// trailing slash.
	/// </summary>
	public AIT2WareneingangsLightServiceQueryv6BaseClient( string uri) : this(uri, true, true, @"v6/IAIT2WareneingangsLightServiceQuery") {} 
	public AIT2WareneingangsLightServiceQueryv6BaseClient( string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, @"v6/IAIT2WareneingangsLightServiceQuery") {} 	private readonly object _lock = new object();

	/// <summary>
	/// The channel, read under the lock and rebuilt first when a failed call on another thread
	/// has just closed it.
	/// </summary>
	private VelviTix.Service.v6.IAIT2WareneingangsLightServiceQuery RemoteService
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
	/// Stores the settings, then builds the first channel.
	/// </summary>
	protected AIT2WareneingangsLightServiceQueryv6BaseClient( string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			this.InitServiceClient();
		}
		
		/// <summary>
		/// Concurrent callers are serialized by _lock, so two threads never build two channels.
		/// </summary>
		internal void InitServiceClient()
		{
			lock (_lock) 
			{
				if (_remoteService is null) 
				{
					string addr = _uri + _serviceAddress.ToString();
					EndpointAddress endpointAddress = new EndpointAddress(addr);
					var binding = new BasicHttpBinding();
					// 20971520 is 20 × 1024 × 1024; the same figure caps the message size and all
					// reader quotas.
					binding.MaxReceivedMessageSize = 20971520;
					var quotas = new System.Xml.XmlDictionaryReaderQuotas();
					quotas.MaxStringContentLength = 20971520;
					quotas.MaxArrayLength = 20971520;
					quotas.MaxBytesPerRead = 20971520;
					quotas.MaxDepth = 20971520;
					quotas.MaxNameTableCharCount = 20971520;
					// Reader quotas are set via reflection on the binding's ReaderQuotas property.
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);
					var factory = new ChannelFactory<VelviTix.Service.v6.IAIT2WareneingangsLightServiceQuery> (binding, endpointAddress);
					foreach (var op in factory.Endpoint.Contract.Operations) 
					{
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}
					// The channel comes from a fresh factory each time and gets a 10-minute
					// timeout per call.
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
						// Aborts faulted channels; otherwise it tries Close and falls back to
						// Abort if that throws.
						if (((IContextChannel)this._remoteService).State == System.ServiceModel.CommunicationState.Faulted){
							((IContextChannel)this._remoteService).Abort();}
						else{
							((IContextChannel)this._remoteService).Close();}
						}
					catch (Exception ) {
						((IContextChannel)this._remoteService).Abort();
						}
						// Reset so RemoteService rebuilds the channel.
						this._remoteService = null;
				}	
			}
		}

		/// <summary>
		/// Closing releases the channel only; this object can still be used.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

	}
}
