/*
 * Wraps a WCF channel to the remote storage-location command service, through which the v7, v8, v9
 * and current contracts are served. A channel is created by InitServiceClient when none exists,
 * and reads go through RemoteService under _lock. UpdateLagerortForArtikelList checks the optional
 * status holder, calls the channel, and on any caught failure closes and rebuilds the channel
 * before throwing a mapped exception. Dispose releases the channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using SellaNia.Exceptions;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v9
{
    /// <summary>
    /// Each listed contract version is implemented by the same instance, and the single v9 channel
    /// backs them all.
    /// </summary>
    public class AIT2LagerortLightServiceCommandv9BaseClient : VelviTix.Service.v9.IAIT2LagerortLightServiceCommand,
        VelviTix.Service.v8.IAIT2LagerortLightServiceCommand,
        VelviTix.Service.v7.IAIT2LagerortLightServiceCommand,
        IDisposable,
        VelviTix.Service.current.IAIT2LagerortLightServiceCommand
    {
        /// <summary>
        /// Null before InitServiceClient runs and after Close; accessed only while _lock is held.
        /// </summary>
        private VelviTix.Service.v9.IAIT2LagerortLightServiceCommand _remoteService; 

        private readonly string _serviceAddress;

        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Enables the call to ServiceClientConfig.LostConnectionHandler for communication, web and
        /// timeout failures.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        private SellaNia.Helper.IStatusHolder _statusHolder;

        /// <summary>
        /// Optional and write-only; when it is null, UpdateLagerortForArtikelList calls the channel
        /// without EnsureConnected.
        /// </summary>
        internal SellaNia.Helper.IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }
        }

        #region helper v9 operations
        /// <summary>
        /// Sends the UmlagerungPocoV1 through the v7 contract view of the channel.
        /// </summary>
        public void UpdateLagerortForArtikelList(UmlagerungPocoV1 umlagerungPoco) 
        {
            // FaultException must be caught before CommunicationException, from which it derives;
            // no typed fault is unwrapped here, so every fault recycles the channel.
            try
            {
				if (_statusHolder != null)
				{
					_statusHolder.EnsureConnected();
				}
                ((VelviTix.Service.v7.IAIT2LagerortLightServiceCommand) RemoteService).UpdateLagerortForArtikelList(umlagerungPoco);
            }
			catch (FaultException faultException)
			{
				// Offline-mode and lost-remote faults are recognised by the type name in
				// ExceptionDetail and turned into local exceptions; any other fault is rethrown
				// unchanged.
				if ((faultException as FaultException<ExceptionDetail>)?.Detail?.Type?.Equals(typeof(AIT2OfflineModusException).FullName) == true)
				{
					Close();
					InitServiceClient();
					throw new AIT2OfflineModusException("Operation is Offline.", faultException);
				}
				if ((faultException as FaultException<ExceptionDetail>)?.Detail?.Type?.Equals(typeof(AIT2LostWCFRemoteException).FullName) == true)
				{
					Close();
					InitServiceClient();
					throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
				}
				Close();
				InitServiceClient();
				throw faultException;
			}
			catch (ServerTooBusyException e)
			{
				// A busy server is reported as a configuration exception; its clause precedes
				// CommunicationException because it derives from it.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException(string.Empty, e);
			}
			catch (CommunicationException ex)
			{
				Close();
				InitServiceClient();
				// Runs after the channel is rebuilt; AIT2LostWCFRemoteException is thrown whether
				// or not the handler is enabled.
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex);
			}
			catch (global::System.Net.WebException ex2)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex2);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex2);
			}
			catch (TimeoutException ex3)
			{
				Close();
				InitServiceClient();
				if (_useLostConnectionHandler)
				{
					ServiceClientConfig.LostConnectionHandler(ex3);
				}
				throw new AIT2LostWCFRemoteException(string.Empty, ex3);
			}
			catch (global::System.Xml.XmlException inner)
			{
				// XML read errors become AIT2DataServiceConfigurationException, keeping the
				// original as the inner exception.
				Close();
				InitServiceClient();
				throw new AIT2DataServiceConfigurationException(string.Empty, inner);
			}
        }
        #endregion helper v9 operations

		/// <summary>
		/// Reentrant lock for _remoteService, created before the constructor calls
		/// InitServiceClient.
		/// </summary>
		private readonly object _lock=new object();

		/// <summary>
		/// The channel, read under the lock and rebuilt first when a failed call on another thread
		/// has just closed it.
		/// </summary>
		private VelviTix.Service.v9.IAIT2LagerortLightServiceCommand RemoteService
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
        /// Constructor
        /// </summary>
		public AIT2LagerortLightServiceCommandv9BaseClient(string uri) : this(uri, true, true, "v9/IAIT2LagerortLightServiceCommand")
		{
		}
		
		public AIT2LagerortLightServiceCommandv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2LagerortLightServiceCommand")
		{
		}
		protected AIT2LagerortLightServiceCommandv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
		{
			_useClientCreationErrorHandler = useClientCreationErrorHandler;
			_useLostConnectionHandler = useLostConnectionHandler;
			_uri = uri;
			_serviceAddress = serviceAddress;
			// The first channel is created during construction.
			InitServiceClient();
		}

		internal void InitServiceClient()
		{
			lock (_lock)
			{
				if (_remoteService == null)
				{
					// _uri and _serviceAddress are joined without a separator, so _uri must supply
					// one.
					var endpoint = new EndpointAddress(_uri + _serviceAddress);
					var myBinding = new BasicHttpBinding
					{
	                    MaxReceivedMessageSize=20971520
                    };
					var quotas = new XmlDictionaryReaderQuotas
					{
	                    MaxStringContentLength = 20971520,
	                    MaxArrayLength = 20971520,
	                    MaxBytesPerRead = 20971520,
	                    MaxDepth = 20971520,
	                    MaxNameTableCharCount = 20971520
                    };
					// Sets the quota object, which uses the MaxReceivedMessageSize limit for every
					// quota, through the ReaderQuotas property found by name.
					myBinding.GetType().GetProperty("ReaderQuotas").SetValue(myBinding, quotas, null);

					ChannelFactory<VelviTix.Service.v9.IAIT2LagerortLightServiceCommand> myChannelFactory =
						new ChannelFactory<VelviTix.Service.v9.IAIT2LagerortLightServiceCommand>(myBinding, endpoint);
					
					// The formatter behavior goes on each operation before CreateChannel opens the
					// factory.
					foreach (var operationDescription in myChannelFactory.Endpoint.Contract.Operations)
					{
						operationDescription.Behaviors.Add(new HyperionFormatterOperationBehavior());
					}

	                // A new channel allows each call ten minutes.
	                _remoteService = myChannelFactory.CreateChannel();
	                ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
					
				}
			}
		}

		

		/// <summary>
		/// Aborts a faulted channel, closes any other, aborts if Close throws, and then clears
		/// _remoteService so the next access builds a fresh channel.
		/// </summary>
		internal void Close()
		{
			lock (_lock)
			{
				if (_remoteService != null)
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
					catch (Exception)
					{
						((IContextChannel)_remoteService).Abort();
					}
					_remoteService = null;
				}
			}
		}

        /// <summary>
        /// Only closes the channel; a later operation would build a new one.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
