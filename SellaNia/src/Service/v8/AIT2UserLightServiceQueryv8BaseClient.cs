/*
 * Lets callers fetch the remote user list through the v8, v7 and v6 user query contracts, over one
 * WCF channel that is rebuilt on demand. The constructor builds the channel, and the RemoteService
 * getter recreates it after Close. GetUsers runs the optional connection check and calls the v6
 * contract's member. It turns a typed not-supported fault into that exception. Other caught
 * failures reset the channel and are rethrown as AIT2 exceptions. _lock serializes access to the
 * single channel reference.
 */
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service;
using VelviTix.Service.v6;
using VelviTix.Service.v8;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using BDS.WCF.Serialization;

namespace SellaNia.Service.v8
{
    public class AIT2UserLightServiceQueryv8BaseClient : VelviTix.Service.v8.IAIT2UserLightServiceQuery, VelviTix.Service.v7.IAIT2UserLightServiceQuery, VelviTix.Service.v6.IAIT2UserLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Guards _remoteService across InitServiceClient, Close and the getter. Reentrancy lets
        /// the getter call InitServiceClient while holding it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2UserLightServiceQuery RemoteService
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
        /// Null between Close and the next InitServiceClient. It is cast to IContextChannel for
        /// timeout and lifetime handling.
        /// </summary>
        private VelviTix.Service.v8.IAIT2UserLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, communication, web and timeout failures also go to
        /// ServiceClientConfig.LostConnectionHandler.
        /// </summary>
        private readonly bool _useLostConnectionHandler;


        /// <summary>
        /// Optional, and while it is null no connection check runs before GetUsers.
        /// </summary>
        private IStatusHolder _statusHolder = null;
        internal IStatusHolder StatusHolder { set { _statusHolder = value; } }

        #region GetUsers

        /// <summary>
        /// Returns the channel's list directly. EnsureConnected sits inside the try, so its
        /// failures of the caught types are mapped the same way.
        /// </summary>
        public List<UserLightPocoV1> GetUsers()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }

                return ((VelviTix.Service.v6.IAIT2UserLightServiceQuery)RemoteService).GetUsers();
            }
            catch (FaultException<AIT2NotSupportedInDSModeException> ex0)
            {
                // Throws the server's detail object itself as the exception. Unlike every other
                // clause, this one leaves the channel in place. It must stay above the plain
                // FaultException clause, from which FaultException<T> derives.
                throw ex0.Detail;
            }
            catch (FaultException ex1)
            {
                // Only a FaultException<ExceptionDetail> gives a server type name. Any other fault
                // leaves it null and is rethrown below.
                string _exceptionTypeName = (ex1 as FaultException<ExceptionDetail>)?.Detail?.Type;
                if (_exceptionTypeName != null
                    && _exceptionTypeName.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    // The channel is replaced before throwing, so the next call starts on a fresh
                    // channel.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex1);
                }
                if (_exceptionTypeName != null
                    && _exceptionTypeName.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new Exceptions.AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex1);
                }
                // Faults of any other type are rethrown unchanged after the reset.
                Close();
                InitServiceClient();
                throw ex1;
            }
            catch (ServerTooBusyException ex4)
            {
                // Kept above the CommunicationException clause, since ServerTooBusyException
                // derives from it.
                Close();
                InitServiceClient();
                throw new Exceptions.AIT2DataServiceConfigurationException("", ex4);
            }
            catch (CommunicationException ex5)
            {
                // Treated as a lost connection: reset, optional handler, then
                // AIT2LostWCFRemoteException.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex5);
                }
                throw new AIT2LostWCFRemoteException("", ex5);
            }
            catch (WebException ex7)
            {
                // WebException is not a CommunicationException, so it needs its own clause with
                // the same handling.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex7);
                }
                throw new AIT2LostWCFRemoteException("", ex7);
            }
            catch (TimeoutException ex8)
            {
                // Includes calls that exceed the 10-minute OperationTimeout.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex8);
                }
                throw new AIT2LostWCFRemoteException("", ex8);
            }
            catch (XmlException ex9)
            {
                // XML errors count as a configuration problem, so the handler is not called.
                Close();
                InitServiceClient();
                throw new Exceptions.AIT2DataServiceConfigurationException("", ex9);
            }

        }

        #endregion GetUsers

        /// <summary>
        /// The endpoint is _uri directly followed by v8/IAIT2UserLightServiceQuery, so _uri needs a
        /// trailing '/'.
        /// </summary>
        public AIT2UserLightServiceQueryv8BaseClient(string uri) : this(uri, true, true, "v8/IAIT2UserLightServiceQuery")
        {
        }
        public AIT2UserLightServiceQueryv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2UserLightServiceQuery")
        {
        }
        /// <summary>
        /// Protected so that subclasses can pick another path. The channel is created at once, so a
        /// bad URI fails here.
        /// </summary>
        protected AIT2UserLightServiceQueryv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Builds a channel only while _remoteService is null.
        /// </summary>
        internal void InitServiceClient()
        {

            lock (_lock)
            {
                if (_remoteService == null)
                {
                    var wcfEndpoint = _uri + _serviceAddress.ToString();
                    var remoteAddress = new EndpointAddress(wcfEndpoint);

                    // 20 MiB (20 × 1,048,576 bytes), matching every reader quota below.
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

                    // Behaviors are added before CreateChannel opens the factory and fixes its
                    // description.
                    var factory = new ChannelFactory<VelviTix.Service.v8.IAIT2UserLightServiceQuery>(basicHttpBinding, remoteAddress);
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // Each new channel gets the 10-minute OperationTimeout again.
                    _remoteService = factory.CreateChannel();

                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }
        /// <summary>
        /// A faulted channel is aborted, any other is closed, and a Close that throws is followed
        /// by Abort. The reference is then cleared so the channel is rebuilt on next use.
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
        /// Only closes the channel, so a later GetUsers rebuilds it through RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion IDisposable Support
    }
}
