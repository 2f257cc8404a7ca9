#pragma warning disable 1591

namespace SellaNia.Service.v6
{
    using System;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using BDS.WCF.Serialization;
    using VelviTix.Exceptions;
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class AIT2UserLightServiceQueryv6BaseClient : VelviTix.Service.v6.IAIT2UserLightServiceQuery, System.IDisposable
    {
        private VelviTix.Service.v6.IAIT2UserLightServiceQuery _remoteService;

        private readonly string _serviceAddress;

        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;

        private readonly bool _useLostConnectionHandler;

        private SellaNia.Helper.IStatusHolder _statusHolder;

        internal SellaNia.Helper.IStatusHolder StatusHolder { set { _statusHolder = value; } }
        
public System.Collections.Generic.List<VelviTix.Data.UserLightPocoV1> GetUsers()
{
    try
    {
        if(_statusHolder != null) _statusHolder.EnsureConnected();
        return RemoteService.GetUsers();
    }
     catch(FaultException<AIT2NotSupportedInDSModeException> ex)
    {
    	throw ex.Detail;
    }
    catch (FaultException ex)
    {
        var excType = (ex as FaultException<ExceptionDetail>)?.Detail?.Type;
        if (excType != null && excType.Equals(typeof(AIT2OfflineModusException).FullName))
        {
            Close();
            InitServiceClient();

            throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", ex);
        }

        if (excType != null && excType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
        {
            Close();
            InitServiceClient();

            throw new SellaNia.Exceptions.AIT2RemoteLostWCFRemoteException(
                "Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
        }

        Close();
        InitServiceClient();
        throw ex;
    }
    catch (ServerTooBusyException ex)
    {
        Close();
        InitServiceClient();
        throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException(
                    "",
                    ex);
    }
    catch (CommunicationException ex)
    {
        Close();
        InitServiceClient();

        if (_useLostConnectionHandler)
        {
            SellaNia.Services.ServiceClientConfig.LostConnectionHandler(ex);
        }

        throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(
                    "",
                    ex);
    }
    catch (System.Net.WebException ex)
    {
        Close();
        InitServiceClient();

        if (_useLostConnectionHandler)
        {
            SellaNia.Services.ServiceClientConfig.LostConnectionHandler(ex);
        }

        throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(
                    "",
                    ex);
    }
    catch (TimeoutException ex)
    {
        Close();
        InitServiceClient();

        if (_useLostConnectionHandler)
        {
            SellaNia.Services.ServiceClientConfig.LostConnectionHandler(ex);
        }

        throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(
                    "",
                    ex);
    }
    catch (System.Xml.XmlException ex)
    {
        Close();
        InitServiceClient();
        throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException(
                    "",
                    ex);
    }
}

#region Constructors
      
        public AIT2UserLightServiceQueryv6BaseClient(string uri)
            : this(uri, true, true, "v6/IAIT2UserLightServiceQuery")
        {
        }

        public AIT2UserLightServiceQueryv6BaseClient(
                string uri,
                bool useClientCreationErrorHandler,
                bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v6/IAIT2UserLightServiceQuery")
        {
        }

        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v6.IAIT2UserLightServiceQuery RemoteService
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

        protected AIT2UserLightServiceQueryv6BaseClient(
                    string uri,
                    bool useClientCreationErrorHandler,
                    bool useLostConnectionHandler,
                    string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    var address = new System.ServiceModel.EndpointAddress(_uri + _serviceAddress.ToString());

                    var binding = new System.ServiceModel.BasicHttpBinding();
                    binding.MaxReceivedMessageSize = 20971520;

                    var quotas = new System.Xml.XmlDictionaryReaderQuotas();
                    quotas.MaxStringContentLength = 20971520;
                    quotas.MaxArrayLength = 20971520;
                    quotas.MaxBytesPerRead = 20971520;
                    quotas.MaxDepth = 20971520;
                    quotas.MaxNameTableCharCount = 20971520;

                    binding.GetType().GetProperty("ReaderQuotas")
                                .SetValue(binding, quotas, null);

                    var factory = new System.ServiceModel.ChannelFactory<VelviTix.Service.v6.IAIT2UserLightServiceQuery>(binding, address);


                    foreach (var operation in factory.Endpoint.Contract.Operations)
                    {
                        operation.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }

                    _remoteService = factory.CreateChannel();
                    (_remoteService as IContextChannel).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        if ((_remoteService as IContextChannel).State == CommunicationState.Faulted)
                        {
                            (_remoteService as IContextChannel).Abort();
                        }
                        else
                        {
                            (_remoteService as IContextChannel).Close();
                        }
                    }
                    catch (Exception)
                    {
                        (_remoteService as IContextChannel).Abort();
                    }

                    _remoteService = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
#endregion
    }
}
#pragma warning restore 1591
