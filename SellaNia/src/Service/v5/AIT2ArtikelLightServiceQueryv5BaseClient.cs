using AIT2.Poco.Light;
using VelviTix.Exceptions;
using VelviTix.Service.v5;
using SellaNia.Helper;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using BDS.WCF.Serialization;
using SellaNia.Services;
using SellaNia.Exceptions;
using System.Linq;

namespace SellaNia.Service.v5
{
	/// <summary>
	/// Wraps the remote article query channel. Every call rebuilds the channel on a failure and
	/// maps WCF and transport errors to the library's own exceptions.
	/// </summary>
	public class AIT2ArtikelLightServiceQueryv5BaseClient : IAIT2ArtikelLightServiceQuery,IDisposable
	{
		/// <summary>
		/// Internal WCF client that accesses external service methods. Methods of this interface should
        /// be called by an instance of this class and exceptions should be handled properly.
		/// </summary>
		private IAIT2ArtikelLightServiceQuery _remoteService;

		private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        private readonly bool _useLostConnectionHandler;
        private SellaNia.Helper.IStatusHolder _statusHolder; 

        /// <summary>
        /// Write-only and internal. Leaving it unset keeps the pre-call connectivity check off.
        /// </summary>
        internal SellaNia.Helper.IStatusHolder  StatusHolder 
	    {
	        set { _statusHolder = value; }
	    }

		/// <summary>
		/// Consumes method FindByStrichcode(AIT2StrichcodeLightPoco) with enhanced error- and
		/// exception-handling.
		/// </summary>
		/// <param name="strichcode">AIT2StrichcodeLightPoco (see VelviTix.dll) from system state Offline/Error.</param>
		/// <returns>
		/// Matching List of AIT2ArtikelLightPoco or an empty List of no matches exist.
		/// </returns>
		/// <exception cref="AIT2OfflineModusException">
		/// Is thrown if the system is in state offline/error.
        /// Handle this exception in client application to catch offline modus calls.
		/// </exception>
		/// <exception cref="AIT2RemoteLostWCFRemoteException">
        /// Is thrown if exception within called service has occured. 
		/// Handle this exception in client application to catch service-method exceptions.
		/// </exception>
		public List<AIT2ArtikelLightPoco> FindByStrichcode(AIT2StrichcodeLightPoco strichcode)
		{
			// FaultException also derives from CommunicationException. Its catch must come first,
			// or every service fault would be treated as a lost connection.
			try
			{
			    // Without a status holder, no connectivity check runs and the call goes straight
			    // to the channel.
			    if (_statusHolder != null)
			        _statusHolder.EnsureConnected();

				return RemoteService.FindByStrichcode(strichcode);
			}
			catch (FaultException exception)
			{
                // Only FaultException<ExceptionDetail> carries the server-side type name. Any
                // other fault leaves detailType null and goes to the generic path below.
                string detailType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;

                // This matches the full type name as text, so the server must report exactly this
                // namespace and class name. Renaming either side makes this branch fall through to
                // the rethrow.
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
				{
                    // Close nulls the channel, and InitServiceClient only builds a channel when it
                    // is null. Both calls are needed in this order to get a fresh channel for the
                    // next call.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
				}
				
				if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
				{
				    Close();
				    InitServiceClient();
				    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
				}
				
                Close();
				InitServiceClient();
				// The channel is rebuilt before rethrowing. The caller gets the original fault
				// with its stack intact.
				throw;
			}
			catch (ServerTooBusyException exception)
			{
				Close();
				InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
			}
			catch (CommunicationException exception)
			{
				Close();
				InitServiceClient();
                // The handler runs after the new channel exists and before the exception leaves.
                // It is skipped when the constructor disabled it.
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (WebException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (TimeoutException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
            catch (System.Xml.XmlException exception)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
		}

		/// <summary>
		/// Consumes method GetSortiment() with enhanced error- and
		/// exception-handling.
		/// </summary>
		/// <returns>
		/// List of AIT2ArtikelLightPoco or an empty List of no matches exist.
		/// </returns>
		/// <exception cref="AIT2OfflineModusException">
		/// Is thrown if the system is in state offline/error.
        /// Handle this exception in client application to catch offline modus calls.
		/// </exception>
		/// <exception cref="AIT2RemoteLostWCFRemoteException">
        /// Is thrown if exception within called service has occured. 
		/// Handle this exception in client application to catch service-method exceptions.
		/// </exception>
        public List<AIT2ArtikelLightPoco> GetSortiment()
		{
			try
			{
			    if (_statusHolder != null)
			        _statusHolder.EnsureConnected();

				return RemoteService.GetSortiment();
			}
            catch (FaultException exception)
            {
                string detailType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;
                
                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
                }
                
                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
                }
                
                Close();
                InitServiceClient();
                throw;
            }
			catch (ServerTooBusyException exception)
			{
				Close();
				InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
			}
			catch (CommunicationException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (WebException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (TimeoutException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
            catch (System.Xml.XmlException exception)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
		}

		/// <summary>
		/// Consumes method GetLagerstand(Int32) with enhanced error- and
		/// exception-handling.
		/// </summary>
		/// <returns>
		/// Matching Nullable Int32 or null.
		/// </returns>
		/// <exception cref="AIT2OfflineModusException">
		/// Is thrown if the system is in state offline/error.
        /// Handle this exception in client application to catch offline modus calls.
		/// </exception>
		/// <exception cref="AIT2RemoteLostWCFRemoteException">
        /// Is thrown if exception within called service has occured. 
		/// Handle this exception in client application to catch service-method exceptions.
		/// </exception>
        public Int32? GetLagerstand(Int32 artikelTypNr)
		{
			try
			{
			    if (_statusHolder != null)
			        _statusHolder.EnsureConnected();

				return RemoteService.GetLagerstand(artikelTypNr);
			}
            catch (FaultException exception)
            {
                string detailType = (exception as FaultException<ExceptionDetail>)?.Detail?.Type;

                if (detailType != null && detailType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", exception);
                }

                if (detailType != null && detailType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", exception);
                }

                Close();
                InitServiceClient();
                throw;
            }
			catch (ServerTooBusyException exception)
			{
				Close();
				InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
			}
			catch (CommunicationException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (WebException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
			catch (TimeoutException exception)
			{
				Close();
				InitServiceClient();
                if (_useLostConnectionHandler)
                    ServiceClientConfig.LostConnectionHandler(exception);
                throw new AIT2LostWCFRemoteException("", exception);
			}
            catch (System.Xml.XmlException exception)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", exception);
            }
		}

        /// <summary>
        /// Lock-Object to prevent concurrent WCFClient-(re)creations.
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
                lock (_lock)
                {
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }

        /// <summary>
        /// Constructor accepting clientremote-uri and -serviceaddress to construct ServiceClient to access remote service.
        /// </summary>
        /// <param name="uri">Uri of the clientremote service.</param>
		public AIT2ArtikelLightServiceQueryv5BaseClient(string uri)
			: this(uri, true, true, "v5/IAIT2ArtikelLightServiceQuery")
		{
		}

        /// <summary>
        /// Constructor accepting clientremote-uri and -serviceaddress to construct ServiceClient to access remote service.
        /// </summary>
        /// <param name="uri">Uri of the clientremote service.</param>
        /// <param name="useClientCreationErrorHandler">Activates/deactivates configured ClientCreationErrorHandler.</param>
        /// <param name="useLostConnectionHandler">Activates/deactivates configured LostConnectionHandler.</param>
        public AIT2ArtikelLightServiceQueryv5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
			: this(uri, useClientCreationErrorHandler, useLostConnectionHandler,  "v5/IAIT2ArtikelLightServiceQuery")
		{
		}

        /// <summary>
        /// Constructor accepting clientremote-uri and -serviceaddress to construct ServiceClient to access remote service.
        /// </summary>
        /// <param name="uri">Uri of the clientremote service.</param>
        /// <param name="useClientCreationErrorHandler">Activates/deactivates configured ClientCreationErrorHandler.</param>
        /// <param name="useLostConnectionHandler">Activates/deactivates configured LostConnectionHandler.</param>
        /// <param name="serviceAddress">Name of the service address.</param>
        protected AIT2ArtikelLightServiceQueryv5BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            // The channel is built eagerly. A bad uri surfaces here rather than on the first call.
            InitServiceClient();
		}

        /// <summary>
        /// Initializes service client to access external service methods.
        /// </summary>
        internal void InitServiceClient()
	    {
            //Only one thread at a time is allowed to (re)create connection. Other threads must wait for (re)creation to end 
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The two strings are joined without a separator, so the uri must end with a
                    // slash for the service address to form a valid path.
                    var remote = new EndpointAddress(_uri + _serviceAddress);

                    // 20971520 = 20 × 1024 × 1024, so the limit is 20 MiB. Large range lists above
                    // this size are rejected on receipt.
                    var m = new BasicHttpBinding()
                    {
                        MaxReceivedMessageSize = 20971520
                    };

                    var quotas = new System.Xml.XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };

                    // Set by property name through reflection. If the property is missing,
                    // GetProperty returns null and this line throws NullReferenceException at
                    // channel creation.
                    m.GetType().GetProperty("ReaderQuotas").SetValue(m, quotas, null);

                    ChannelFactory<IAIT2ArtikelLightServiceQuery> factory =
                    new ChannelFactory<IAIT2ArtikelLightServiceQuery>(m, remote);

                    // The formatter behaviour has to be on every operation before CreateChannel,
                    // because the factory fixes its behaviours when it opens.
                    foreach (var item in factory.Endpoint.Contract.Operations)
                    {
                        item.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    // new TimeSpan(0, 10, 0) is 10 minutes per call. Going past it ends in the
                    // TimeoutException path above.
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
		}

        /// <summary>
        /// Closes service client to access remote/external service.
        /// </summary>
        internal void Close()
		{
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // Close on a faulted channel throws, so a faulted channel is aborted
                        // instead.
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

                    // This is cleared even when Close or Abort failed, so the next
                    // InitServiceClient always builds a new channel.
                    _remoteService = null;
                }
            }
		}

		/// <summary>
		/// Disposes all web-consumer objects of this application.
		/// </summary>
		public void Dispose()
		{
			// Safe to call repeatedly, because Close does nothing once the channel is null.
			Close();
		}
	}
}
