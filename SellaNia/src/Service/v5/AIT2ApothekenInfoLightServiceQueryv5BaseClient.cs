/*
 * Wraps one WCF channel to a query endpoint, built from a base URI plus a fixed relative path, and
 * exposes the remote GetGeneralInfo operation through the v5, v4 and v3 query interfaces. The
 * constructor builds the channel at once, and RemoteService rebuilds it on demand after Close has
 * set it to null. Each call first asks the optional status holder to ensure a connection, then
 * invokes the channel. On any caught failure the channel is closed and rebuilt before a translated
 * or the original exception is thrown, so the next call starts on a fresh channel; _lock
 * serializes every read, creation and teardown of _remoteService.
 */
using System;
using System.ServiceModel;
using BDS.WCF.Serialization;
using VelviTix.Exceptions;
using SellaNia.Helper;
using SellaNia.Exceptions;
using Data=VelviTix.Data;
using SellaNia.Services;

namespace SellaNia.Service.v5
{
	public class AIT2ApothekenInfoLightServiceQueryv5BaseClient : VelviTix.Service.v5.IAIT2ApothekenInfoLightServiceQuery, VelviTix.Service.v4.IAIT2ApothekenInfoLightServiceQuery, VelviTix.Service.v3.IAIT2ApothekenInfoLightServiceQuery, IDisposable
	{
		private VelviTix.Service.v5.IAIT2ApothekenInfoLightServiceQuery _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional: while null, calls skip the EnsureConnected check.
        /// </summary>
        private IStatusHolder _statusHolder;

		internal IStatusHolder StatusHolder { set { _statusHolder = value; } }
		public Data.AIT2ApothekenInfoLightPocoV1 GetGeneralInfo()
		{
		// The connection check runs before the channel is touched, and the call goes through the
		// v3 interface cast from the v5 channel; a failure in either step can land in the catch
		// clauses below.
		try
		{
			// Check status
			if (_statusHolder != null) { _statusHolder.EnsureConnected(); }
			// Invoke operation
			return ((VelviTix.Service.v3.IAIT2ApothekenInfoLightServiceQuery)RemoteService).GetGeneralInfo();
		}
		catch (FaultException e) {
				// Only a FaultException<ExceptionDetail> yields a type name; any other fault
				// leaves null and reaches the plain rethrow. This clause must come before
				// CommunicationException, from which FaultException derives.
				var detailType = (e as FaultException<ExceptionDetail>)?.Detail?.Type;
				// The server's exception is recognised only by its full type name, which is what
				// the fault detail carries.
				if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName)) {
                        this.Close();
                        this.InitServiceClient();
                        throw new AIT2OfflineModusException("Operation is Offline.", e);
                }
				if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName)) {
					this.Close();
					this.InitServiceClient();
					throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", e);
				}
				// Unrecognised faults still get a fresh channel before the original is rethrown.
				this.Close();
				this.InitServiceClient();
				throw e;
			}
			catch(ServerTooBusyException e) {
                // ServerTooBusyException also derives from CommunicationException, so it must be
                // caught first; it becomes a configuration error and skips the lost-connection
                // handler.
                this.Close();
                this.InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);            
            } 
			catch (CommunicationException e) {
                this.Close();
                this.InitServiceClient();
                // The handler runs only if enabled at construction; the caller gets
                // AIT2LostWCFRemoteException either way.
                if (_useLostConnectionHandler)
                    {ServiceClientConfig.LostConnectionHandler(e);}
                throw new AIT2LostWCFRemoteException("", e);            
            } 
			catch (System.Net.WebException e) {
                // WebException and TimeoutException are not CommunicationExceptions, so they need
                // their own clauses, handled like a lost connection.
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
				// An XmlException while reading the reply is reported like ServerTooBusyException,
				// as a configuration error.
				this.Close();
                this.InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", e);            
            } 
		}
	/// <summary>
	/// Enables both handlers and joins the v5 path to uri by plain concatenation, so uri must end
	/// with its own '/' for the path to form a separate segment.
	/// </summary>
	public AIT2ApothekenInfoLightServiceQueryv5BaseClient( string uri) : this(uri, true, true, @"v5/IAIT2ApothekenInfoLightServiceQuery") {} 
	/// <summary>
	/// _lock, declared at the end of this line, guards _remoteService in RemoteService,
	/// InitServiceClient and Close.
	/// </summary>
	public AIT2ApothekenInfoLightServiceQueryv5BaseClient( string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, @"v5/IAIT2ApothekenInfoLightServiceQuery") {} 	private readonly object _lock = new object();

	/// <summary>
	/// The channel, read under the lock and rebuilt first when a failed call on another thread
	/// has just closed it.
	/// </summary>
	private VelviTix.Service.v5.IAIT2ApothekenInfoLightServiceQuery RemoteService
	{
		get
		{
			lock (_lock)
			{
				// InitServiceClient takes _lock again; Monitor locks are re-entrant, so the nested
				// acquire does not block.
				InitServiceClient();
				return _remoteService;
			}
		}
	}
	protected AIT2ApothekenInfoLightServiceQueryv5BaseClient( string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			// Built eagerly, so a malformed address throws from the constructor rather than on the
			// first call.
			this.InitServiceClient();
		}
		
		internal void InitServiceClient()
		{
			lock (_lock) 
			{
				// This is a no-op while a channel exists, so the rebuild after Close in each catch
				// and every RemoteService read cost little.
				if (_remoteService is null) 
				{
					string addr = _uri + _serviceAddress.ToString();
					EndpointAddress endpointAddress = new EndpointAddress(addr);
					var binding = new BasicHttpBinding();
					// All limits below use 20971520, which is 20 × 1024 × 1024; ReaderQuotas is
					// then assigned through reflection.
					binding.MaxReceivedMessageSize = 20971520;
					var quotas = new System.Xml.XmlDictionaryReaderQuotas();
					quotas.MaxStringContentLength = 20971520;
					quotas.MaxArrayLength = 20971520;
					quotas.MaxBytesPerRead = 20971520;
					quotas.MaxDepth = 20971520;
					quotas.MaxNameTableCharCount = 20971520;
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);
					// Each rebuild creates a new factory; the formatter behaviour is added to
					// every operation before CreateChannel, while the factory is still unopened.
					var factory = new ChannelFactory<VelviTix.Service.v5.IAIT2ApothekenInfoLightServiceQuery> (binding, endpointAddress);
					foreach (var op in factory.Endpoint.Contract.Operations) 
					{
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}
					// The timeout set next allows each call 10 minutes before a TimeoutException.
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
						// A faulted channel is aborted because it cannot close gracefully; if
						// Close throws, the catch aborts instead.
						if (((IContextChannel)this._remoteService).State == System.ServiceModel.CommunicationState.Faulted){
							((IContextChannel)this._remoteService).Abort();}
						else{
							((IContextChannel)this._remoteService).Close();}
						}
					catch (Exception ) {
						((IContextChannel)this._remoteService).Abort();
						}
						// Nulled in every case so the next RemoteService read builds a fresh
						// channel.
						this._remoteService = null;
				}	
			}
		}

		/// <summary>
		/// This only closes the channel; a later call would build a new one through RemoteService.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

	}
}
