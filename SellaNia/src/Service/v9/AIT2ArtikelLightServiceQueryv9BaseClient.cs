/*
 * Wraps a WCF channel to a remote article and stock query service and exposes its queries as
 * ordinary methods. Each public query optionally asks the status holder to ensure a connection,
 * then forwards the call over the shared channel. On a caught failure it closes the channel,
 * builds a new one and throws a mapped exception. The channel field is shared state guarded by one
 * lock: InitServiceClient creates it only while it is null, Close tears it down and nulls it, and
 * the RemoteService getter rebuilds it on demand. The constructor builds the first channel, and
 * Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using SellaNia.Services;
using AIT2.Poco.Light;
using SellaNia.Exceptions;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v9
{
	/// <summary>
	/// One set of methods serves the v9, v8 and current interface contracts, so callers typed
	/// against any of them reach the same channel and error handling.
	/// </summary>
	public class AIT2ArtikelLightServiceQueryv9BaseClient : VelviTix.Service.v9.IAIT2ArtikelLightServiceQuery, VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery, IDisposable, VelviTix.Service.current.IAIT2ArtikelLightServiceQuery
	{	
		/// <summary>
		/// The live channel proxy. It is null only between a Close and the next InitServiceClient,
		/// and it is read and replaced under _lock.
		/// </summary>
		private VelviTix.Service.v9.IAIT2ArtikelLightServiceQuery _remoteService;
		private readonly string _serviceAddress;
		private readonly string _uri;
		private readonly bool _useClientCreationErrorHandler;
		/// <summary>
		/// When true, communication, web and timeout failures are also passed to
		/// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
		/// </summary>
		private readonly bool _useLostConnectionHandler;
		/// <summary>
		/// Optional. While it is null, the query methods skip the EnsureConnected pre-check.
		/// </summary>
		private SellaNia.Helper.IStatusHolder _statusHolder;
		/// <summary>
		/// Guards every read and replacement of _remoteService. C# lock is reentrant, so the
		/// RemoteService getter can call InitServiceClient, which takes the same lock again,
		/// without deadlocking.
		/// </summary>
		private readonly Object _lock = new Object();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private VelviTix.Service.v9.IAIT2ArtikelLightServiceQuery RemoteService
		{
			get
			{
				lock (_lock)
				{
					// Does nothing when a channel already exists, so usually the current proxy is
					// returned unchanged.
					InitServiceClient();
					return _remoteService;
				}
			}
		}
		
		
		/// <summary>
		/// Write-only and internal, so only assembly code can attach the connection pre-check.
		/// </summary>
		internal SellaNia.Helper.IStatusHolder StatusHolder
		{
			set
			{
				_statusHolder = value;
			}
		}
	
		/// <summary>
		/// Sets the pattern every query method here repeats: pre-check, forwarded call, then
		/// failure handling that always replaces the channel before throwing, so the next call
		/// starts on a fresh one.
		/// </summary>
		public System.Collections.Generic.List<VelviTix.Data.AIT2ArtikelLightPocoV3> GetSortiment()
		{
			try
			{
				// Runs before the channel is touched. Any exception it throws passes through the
				// same catch clauses below and also causes the channel to be replaced.
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				// The call goes through the channel typed as the v8 contract, and the result is
				// returned unchanged.
				return ((VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery) RemoteService).GetSortiment();
			}
			catch (FaultException fe)
			{
				string t;
				var exceptionDetail = fe as FaultException<System.ServiceModel.ExceptionDetail>;
				// Only faults that carry an ExceptionDetail are inspected. The server-side
				// exception's full type name is compared as a string against two known types. For
				// example, a detail Type equal to AIT2OfflineModusException's full name becomes a
				// new local AIT2OfflineModusException with the fault as its inner exception.
				if (exceptionDetail != null && (t = exceptionDetail.Detail?.Type) != null)
				{
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
					{
						// Close must come first: it nulls the field, and that is what lets
						// InitServiceClient build a new channel instead of keeping the old one.
						Close();
						InitServiceClient();
						throw new VelviTix.Exceptions.AIT2OfflineModusException ("Operation is Offline.", fe);
					}
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
					{
						Close();
						InitServiceClient();
						throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException ("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
					}
				}
				{
					// Any other fault, including one with no detail type, still replaces the
					// channel. The bare throw then rethrows the original fault with its stack
					// trace.
					Close();
					InitServiceClient();
					throw;
				}
			}
			catch (ServerTooBusyException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
			catch (CommunicationException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					// Runs after the new channel exists and before the wrapped lost-connection
					// exception is thrown.
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Net.WebException x)
			{
				// WebException and TimeoutException are not CommunicationExceptions, so each needs
				// its own clause to get the same lost-connection treatment.
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (TimeoutException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Xml.XmlException x)
			{
				// Handled like a busy server: the channel is replaced, no lost-connection handler
				// runs, and a configuration exception is thrown.
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
		}    						
		/// <summary>
		/// Same flow as GetSortiment. The stock number can come back null, and the caller receives
		/// that null as is.
		/// </summary>
		public System.Nullable<int> GetLagerstand(int artikelTypNr)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				return ((VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery) RemoteService).GetLagerstand(artikelTypNr);
			}
			catch (FaultException fe)
			{
				string t;
				var exceptionDetail = fe as FaultException<System.ServiceModel.ExceptionDetail>;
				if (exceptionDetail != null && (t = exceptionDetail.Detail?.Type) != null)
				{
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
					{
						Close();
						InitServiceClient();
						throw new VelviTix.Exceptions.AIT2OfflineModusException ("Operation is Offline.", fe);
					}
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
					{
						Close();
						InitServiceClient();
						throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException ("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
					}
				}
				{
					Close();
					InitServiceClient();
					throw;
				}
			}
			catch (ServerTooBusyException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
			catch (CommunicationException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Net.WebException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (TimeoutException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Xml.XmlException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
		}    						
		/// <summary>
		/// Same flow as GetSortiment. The barcode object is forwarded without a null check here.
		/// </summary>
		public System.Collections.Generic.List<VelviTix.Data.AIT2ArtikelLightPocoV3> FindByStrichcode(AIT2.Poco.Light.AIT2StrichcodeLightPoco strichcode)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				return ((VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery) RemoteService).FindByStrichcode(strichcode);
			}
			catch (FaultException fe)
			{
				string t;
				var exceptionDetail = fe as FaultException<System.ServiceModel.ExceptionDetail>;
				if (exceptionDetail != null && (t = exceptionDetail.Detail?.Type) != null)
				{
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
					{
						Close();
						InitServiceClient();
						throw new VelviTix.Exceptions.AIT2OfflineModusException ("Operation is Offline.", fe);
					}
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
					{
						Close();
						InitServiceClient();
						throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException ("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
					}
				}
				{
					Close();
					InitServiceClient();
					throw;
				}
			}
			catch (ServerTooBusyException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
			catch (CommunicationException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Net.WebException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (TimeoutException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Xml.XmlException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
		}    						
		/// <summary>
		/// Same flow as GetSortiment, returning the detailed stock object for one article type
		/// number.
		/// </summary>
		public VelviTix.Data.AIT2LagerstaendeLightPocoV2 GetDetailedLagerstand(int artikelTypNr)
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				return ((VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery) RemoteService).GetDetailedLagerstand(artikelTypNr);
			}
			catch (FaultException fe)
			{
				string t;
				var exceptionDetail = fe as FaultException<System.ServiceModel.ExceptionDetail>;
				if (exceptionDetail != null && (t = exceptionDetail.Detail?.Type) != null)
				{
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
					{
						Close();
						InitServiceClient();
						throw new VelviTix.Exceptions.AIT2OfflineModusException ("Operation is Offline.", fe);
					}
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
					{
						Close();
						InitServiceClient();
						throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException ("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
					}
				}
				{
					Close();
					InitServiceClient();
					throw;
				}
			}
			catch (ServerTooBusyException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
			catch (CommunicationException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Net.WebException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (TimeoutException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Xml.XmlException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
		}    						
		/// <summary>
		/// Same flow as GetSortiment, returning the full assortment with detailed stock levels in
		/// one call.
		/// </summary>
		public System.Collections.Generic.List<VelviTix.Data.AIT2LagerstaendeLightPocoV2> GetSortimentWithDetailedLagerstand()
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				return ((VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery) RemoteService).GetSortimentWithDetailedLagerstand();
			}
			catch (FaultException fe)
			{
				string t;
				var exceptionDetail = fe as FaultException<System.ServiceModel.ExceptionDetail>;
				if (exceptionDetail != null && (t = exceptionDetail.Detail?.Type) != null)
				{
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
					{
						Close();
						InitServiceClient();
						throw new VelviTix.Exceptions.AIT2OfflineModusException ("Operation is Offline.", fe);
					}
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
					{
						Close();
						InitServiceClient();
						throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException ("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
					}
				}
				{
					Close();
					InitServiceClient();
					throw;
				}
			}
			catch (ServerTooBusyException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
			catch (CommunicationException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Net.WebException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (TimeoutException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Xml.XmlException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
		}    						
		/// <summary>
		/// Same flow as GetSortiment, plus one extra fault clause ahead of the general one.
		/// </summary>
		public System.Collections.Generic.List<VelviTix.Data.LagerkorrekturGrundLightPocoV1> GetLagerkorrekturGruende()
		{
			try
			{
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
				return ((VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery) RemoteService).GetLagerkorrekturGruende();
			}
			catch (FaultException<VelviTix.Exceptions.AIT2NotSupportedInDSModeException> ex)
			{
				// The fault's detail is itself an exception and is thrown directly. Unlike every
				// other path, this leaves the channel open and unchanged. Because the generic
				// fault type derives from FaultException, this clause must stay above the general
				// one.
				throw ex.Detail;
			}
			catch (FaultException fe)
			{
				string t;
				var exceptionDetail = fe as FaultException<System.ServiceModel.ExceptionDetail>;
				if (exceptionDetail != null && (t = exceptionDetail.Detail?.Type) != null)
				{
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName))
					{
						Close();
						InitServiceClient();
						throw new VelviTix.Exceptions.AIT2OfflineModusException ("Operation is Offline.", fe);
					}
					if (t.Equals (typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
					{
						Close();
						InitServiceClient();
						throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException ("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", fe);
					}
				}
				{
					Close();
					InitServiceClient();
					throw;
				}
			}
			catch (ServerTooBusyException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
			catch (CommunicationException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Net.WebException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (TimeoutException x)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(x);
				}
				throw new VelviTix.Exceptions.AIT2LostWCFRemoteException ("", x);
			}
			catch (System.Xml.XmlException x)
			{
				Close();
				InitServiceClient();
				throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException ("", x);
			}
		}
		
		
		
		/// <summary>
		/// Enables both handlers and uses the v9 service path.
		/// </summary>
		public AIT2ArtikelLightServiceQueryv9BaseClient(string uri)
            : this(uri, true, true, "v9/IAIT2ArtikelLightServiceQuery")
		{
		}
		
		public AIT2ArtikelLightServiceQueryv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2ArtikelLightServiceQuery")
		{
		}
		
		/// <summary>
		/// Protected so derived clients can point the same logic at a different service path.
		/// </summary>
		protected AIT2ArtikelLightServiceQueryv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			
			// Builds the channel immediately, so an endpoint or binding error surfaces at
			// construction time.
			InitServiceClient();
		}
		
		
		/// <summary>
		/// Method to create a fresh service client, just in case if the client is in failed state
		/// </summary>
		internal void InitServiceClient()
		{
			lock (_lock)
			{
				// Makes repeated calls cheap and idempotent: a new channel is built only after
				// Close has nulled the field.
				if (_remoteService == null)
				{
					// The two strings are joined with no separator, so uri must end with a slash
					// for a path like "v9/IAIT2ArtikelLightServiceQuery" to resolve correctly.
					System.ServiceModel.EndpointAddress endpointAddress = new System.ServiceModel.EndpointAddress(_uri + _serviceAddress.ToString());
					BasicHttpBinding binding = new BasicHttpBinding();
					
					// 20971520 is 20 × 1024 × 1024, a 20 MiB ceiling on received messages. The
					// reader quotas below use the same number, so large assortment lists are not
					// rejected by the default limits.
					binding.MaxReceivedMessageSize = 20971520;
					System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas();
					quotas.MaxStringContentLength = 20971520;
					quotas.MaxArrayLength = 20971520;
					quotas.MaxBytesPerRead = 20971520;
					quotas.MaxDepth = 20971520;
					quotas.MaxNameTableCharCount = 20971520;
					// Assigns the quotas through reflection on the ReaderQuotas property, which
					// has the same effect as setting binding.ReaderQuotas directly.
					binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas, null);
					
					// A new factory is created on every rebuild, and the channel below is taken
					// from it.
					ChannelFactory<VelviTix.Service.v9.IAIT2ArtikelLightServiceQuery> channelFactory = new ChannelFactory<VelviTix.Service.v9.IAIT2ArtikelLightServiceQuery>(binding,endpointAddress);
					
					foreach (OperationDescription op in channelFactory.Endpoint.Contract.Operations)
					{
						// Each contract operation gets a HyperionFormatterOperationBehavior before
						// any channel is created, because behaviors added after CreateChannel
						// would not apply to that channel.
						op.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}
					
					// The following statement gives each call up to ten minutes (TimeSpan 0 h, 10
					// min, 0 s) before a TimeoutException is raised.
					_remoteService = channelFactory.CreateChannel();
					((IContextChannel) _remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
				}
			}
		}
		
		/// <summary>
		/// Closes the service client, aborting it if it is in faulted state
		/// </summary>
		internal void Close()
		{
			lock (_lock)
			{
				if (_remoteService != null)
				{
					try
					{
						// Calling Close on a faulted channel throws, so a faulted channel is
						// aborted instead. If a graceful Close fails for any other reason, the
						// catch below aborts it.
						if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
						{
							((IContextChannel)_remoteService).Abort();
						}
						else
						{
							((IContextChannel)_remoteService).Close();
						}
					}
					catch (Exception)
					{
						((IContextChannel)_remoteService).Abort();  
					}
					// Nulling the field is what allows the next InitServiceClient or RemoteService
					// read to build a replacement. A second Close does nothing.
					_remoteService = null;
				}
			}
		}

		/// <summary>
		/// Only closes the channel. A later RemoteService read, done by every query method, would
		/// build a new one.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
		
	}
}
