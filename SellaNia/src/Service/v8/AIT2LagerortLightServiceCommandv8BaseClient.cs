/*
 * Sends the storage-location command UpdateLagerortForArtikelList to the remote service over one
 * WCF channel, through the v7 contract's member, while the class also offers the v8 contract. The
 * constructor creates the channel, and the RemoteService getter recreates it whenever Close or
 * Dispose has cleared it. After any caught failure the command closes and rebuilds the channel,
 * then rethrows the failure as an AIT2 exception. _lock serializes creating, closing and reading
 * the single channel reference.
 */
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service;
using VelviTix.Service.v7;
using VelviTix.Service.v8;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v8
{
    public class AIT2LagerortLightServiceCommandv8BaseClient : VelviTix.Service.v8.IAIT2LagerortLightServiceCommand, VelviTix.Service.v7.IAIT2LagerortLightServiceCommand, IDisposable
    {
        /// <summary>
        /// Every access to _remoteService locks on this object. The getter can call
        /// InitServiceClient while holding it because Monitor locks are reentrant.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2LagerortLightServiceCommand RemoteService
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
        /// Null from Close until the next InitServiceClient. The same object is used as
        /// IContextChannel for state, timeout, closing and aborting.
        /// </summary>
        private VelviTix.Service.v8.IAIT2LagerortLightServiceCommand _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures are also passed to
        /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;


        /// <summary>
        /// Optional, and while it is null the EnsureConnected step is skipped.
        /// </summary>
        private IStatusHolder _statusHolder = null;
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        #region UpdateLagerortForArtikelList

        /// <summary>
        /// A void command, so success shows only as the absence of an exception. umlagerungPoco is
        /// passed to the channel as it is, with no check made here.
        /// </summary>
        public void UpdateLagerortForArtikelList(UmlagerungPocoV1 umlagerungPoco)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                ((VelviTix.Service.v7.IAIT2LagerortLightServiceCommand)RemoteService).UpdateLagerortForArtikelList(umlagerungPoco);
            }
            catch (FaultException ex0)
            {
                // Only a FaultException<ExceptionDetail> yields a server type name. Any other
                // fault leaves it null and ends in the plain rethrow below.
                string _exceptionTypeName = (ex0 as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (_exceptionTypeName != null
                    && _exceptionTypeName.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // The channel is replaced before throwing, so the next command does not reuse
                    // the channel that carried the fault.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex0);
                }
                if (_exceptionTypeName != null
                    && _exceptionTypeName.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new Exceptions.AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex0);
                }
                // Faults naming any other server type are rethrown unchanged, after the channel
                // has been reset.
                Close();
                InitServiceClient();
                throw ex0;
            }
            catch (ServerTooBusyException ex3)
            {
                // This clause and the FaultException clause must stay above
                // CommunicationException, from which both types derive.
                Close();
                InitServiceClient();
                throw new Exceptions.AIT2DataServiceConfigurationException("", ex3);
            }
            catch (CommunicationException ex4)
            {
                // Any remaining CommunicationException is treated as a lost connection and
                // rethrown wrapped in AIT2LostWCFRemoteException.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex4);
                }
                throw new AIT2LostWCFRemoteException("", ex4);
            }
            catch (WebException ex6)
            {
                // WebException lies outside the WCF hierarchy, so it gets its own clause with
                // identical handling.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex6);
                }
                throw new AIT2LostWCFRemoteException("", ex6);
            }
            catch (TimeoutException ex7)
            {
                // Covers commands that run longer than the 10-minute OperationTimeout.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex7);
                }
                throw new AIT2LostWCFRemoteException("", ex7);
            }
            catch (XmlException ex8)
            {
                // Malformed XML is reported as a configuration error, and no lost-connection
                // handler is called.
                Close();
                InitServiceClient();
                throw new Exceptions.AIT2DataServiceConfigurationException("", ex8);
            }
        }

        #endregion UpdateLagerortForArtikelList

        /// <summary>
        /// Both handlers are on. The endpoint is _uri followed directly by
        /// v8/IAIT2LagerortLightServiceCommand, so _uri needs a trailing '/'.
        /// </summary>
        public AIT2LagerortLightServiceCommandv8BaseClient(string uri) : this(uri, true, true, "v8/IAIT2LagerortLightServiceCommand")
        {
        }
        public AIT2LagerortLightServiceCommandv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2LagerortLightServiceCommand")
        {
        }
        /// <summary>
        /// Protected so that subclasses can choose another path. The channel is built here, so an
        /// invalid URI fails at construction.
        /// </summary>
        protected AIT2LagerortLightServiceCommandv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Builds the channel only while _remoteService is null, so it can be called after every
        /// Close.
        /// </summary>
        internal void InitServiceClient()
        {

            lock (_lock)
            {
                if (_remoteService == null)
                {
                    var wcfEndpoint = _uri + _serviceAddress.ToString();
                    var remoteAddress = new EndpointAddress(wcfEndpoint);

                    // 20 MiB (20 × 1,048,576 bytes), the same figure used for each reader quota.
                    var basicHttpBinding = new BasicHttpBinding()
                    {
                        MaxReceivedMessageSize = 20971520
                    };
                    var readerQuotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // Not supported in Net Standard, so use by Reflection
                    basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, readerQuotas, null);

                    // Behaviors must be added before CreateChannel opens the factory and freezes
                    // its description.
                    var factory = new ChannelFactory<VelviTix.Service.v8.IAIT2LagerortLightServiceCommand>(basicHttpBinding, remoteAddress);
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // Each rebuilt channel gets the 10-minute OperationTimeout again, because the
                    // setting is per channel.
                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }
        /// <summary>
        /// Aborts a faulted channel and closes any other one, falling back to Abort if Close
        /// throws. It then clears the reference so the next access builds afresh.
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
        #region IDisposable Support

        /// <summary>
        /// After Dispose, another command simply makes RemoteService build a new channel.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion IDisposable Support
    }
}
