/*
 * Client that forwards GetUsers over one WCF channel. The constructor builds it through
 * InitServiceClient, and RemoteService reads it under _lock, rebuilding it whenever a failure has
 * closed it. The class is declared against the v6 to v9 and current contract interfaces, and
 * GetUsers goes through the v6 one. A fault whose detail is AIT2NotSupportedInDSModeException is
 * rethrown as that detail and the channel is kept. Every other caught failure closes the channel,
 * builds a new one and throws a mapped or the original exception. Dispose closes the channel.
 */
namespace SellaNia.Service.v9
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.Linq;
   using System.Security.Cryptography.X509Certificates;
   using System.ServiceModel;
   using System.ServiceModel.Channels;
   using System.ServiceModel.Description;
   using System.Xml;
   using VelviTix.Exceptions;
   using AIT2.Poco.Light;
   using Helper;
   using Services;
   using System.Net.Security;

   public partial class AIT2UserLightServiceQueryv9BaseClient : VelviTix.Service.v9.IAIT2UserLightServiceQuery,
      VelviTix.Service.v8.IAIT2UserLightServiceQuery,
      VelviTix.Service.v7.IAIT2UserLightServiceQuery,
      VelviTix.Service.v6.IAIT2UserLightServiceQuery,
      IDisposable,
      VelviTix.Service.current.IAIT2UserLightServiceQuery
   {
      /// <summary>
      /// The one channel all calls share. It is null between a Close and the next
      /// InitServiceClient, and it is changed only while _lock is held.
      /// </summary>
      [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "Is Set from Internal")]
      private VelviTix.Service.v9.IAIT2UserLightServiceQuery _remoteService;
      private readonly string _serviceAddress;
      private readonly string _uri;
      private readonly bool _useClientCreationErrorHandler;
      private readonly bool _useLostConnectionHandler;

      [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "Is Set from Internal")]
      private IStatusHolder _statusHolder;

      /// <summary>
      /// Set-only. When nothing is assigned, GetUsers calls the service without the EnsureConnected
      /// check.
      /// </summary>
      internal IStatusHolder StatusHolder
      {set => _statusHolder = value;}


      public System.Collections.Generic.List<VelviTix.Data.UserLightPocoV1> GetUsers()
      {
         try
         {
            _statusHolder?.EnsureConnected();           
            // RemoteService is typed as the v9 contract; the cast to the v6 interface selects that
            // interface's GetUsers and works only if the channel also implements it.
            return ((VelviTix.Service.v6.IAIT2UserLightServiceQuery) RemoteService).GetUsers();
         }
         catch (FaultException<AIT2NotSupportedInDSModeException> exception)
         {
             // This typed catch must stay above the plain FaultException one because
             // FaultException<T> derives from it. The server's exception object is thrown as is,
             // without replacing the channel.
             throw exception.Detail;
         }
         catch (FaultException f)
         {
            // For a FaultException<ExceptionDetail>, Detail.Type holds the server exception's full
            // type name. It is compared below with the local types' FullName to choose a mapped
            // exception.
            var faultExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;

            if (faultExceptionType != null && faultExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
            {
               Close();
               InitServiceClient();
               throw new AIT2OfflineModusException("Operation is Offline.", f);
            }
            else if (faultExceptionType != null && faultExceptionType.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
            {
               Close();
               InitServiceClient();
               throw new Exceptions.AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
            }
            else
            {
               Close();
               InitServiceClient();
               // A bare throw keeps the original fault and its stack trace; the channel has
               // already been replaced.
               throw;
            }
         }
         catch (ServerTooBusyException bEx)
         {
            // This handler sits above the CommunicationException handler, because
            // ServerTooBusyException derives from CommunicationException.
            Close();
            InitServiceClient();
            throw new Exceptions.AIT2DataServiceConfigurationException("", bEx);
         }
         catch (CommunicationException cEx)
         {
            Close();
            InitServiceClient();
            // The shared lost-connection handler runs only when the constructor enabled it. The
            // caller still gets AIT2LostWCFRemoteException afterwards.
            if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(cEx);
            throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", cEx);
         }
         catch (System.Net.WebException wex)
         {
            // WebException is not a CommunicationException, so the handler above does not catch
            // it.
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(wex);
            throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", wex);
         }
         catch (TimeoutException tout)
         {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(tout);
            throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", tout);
         }
         catch (XmlException xe)
         {
            Close();
            InitServiceClient();
            throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", xe);
         }
      }
   }
   public partial class AIT2UserLightServiceQueryv9BaseClient : VelviTix.Service.v9.IAIT2UserLightServiceQuery
   {
      public AIT2UserLightServiceQueryv9BaseClient(string uri)
          : this(uri, true, true, "v9/IAIT2UserLightServiceQuery")
      { }

      public AIT2UserLightServiceQueryv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
          : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2UserLightServiceQuery")
      { }

      /// <summary>
      /// Guards every access to _remoteService from RemoteService, InitServiceClient and Close.
      /// </summary>
      private readonly object _lock = new object();

      /// <summary>
      /// The channel, read under the lock and rebuilt first when a failed call on another thread
      /// has just closed it.
      /// </summary>
      private VelviTix.Service.v9.IAIT2UserLightServiceQuery RemoteService
      {
          get
          {
              lock (_lock)
              {
                  // Nested locking on _lock is allowed because Monitor is re-entrant.
                  // InitServiceClient builds a channel only when the field is null.
                  InitServiceClient();
                  return _remoteService;
              }
          }
      }

      protected AIT2UserLightServiceQueryv9BaseClient(string uri,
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
               // The service path is appended to uri with no separator added, so uri must already
               // end in one.
               var hostaddress = new EndpointAddress(_uri + _serviceAddress);

               var binding = new BasicHttpBinding();
               binding.MaxReceivedMessageSize = 20971520; //20 MB
               var quota = new XmlDictionaryReaderQuotas
               {
                  MaxStringContentLength = 20971520, //20 MB
                  MaxArrayLength = 20971520,
                  MaxBytesPerRead = 20971520,
                  MaxDepth = 20971520,
                  MaxNameTableCharCount = 20971520
               };
               // Reflection sets the binding's ReaderQuotas property to the quota object above, so
               // each reader limit becomes 20,971,520.
               binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quota, null);

               var cf = new ChannelFactory<VelviTix.Service.v9.IAIT2UserLightServiceQuery>(binding, hostaddress);
               foreach (OperationDescription op in cf.Endpoint.Contract.Operations)
               {
                  // The Hyperion formatter behavior is added to each contract operation before
                  // CreateChannel, because the factory takes its description into use when it
                  // opens.
                  op.Behaviors.Add(new BDS.WCF.Serialization.HyperionFormatterOperationBehavior());
               }

               // The channel is created from a new factory each time; its operation timeout is
               // then set to 10 minutes.
               _remoteService = cf.CreateChannel();
               ((IContextChannel) _remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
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
                  // A faulted channel is aborted, and any other channel is closed. If Close
                  // throws, the catch aborts the channel so it is still shut down.
                  if (((IContextChannel) _remoteService).State == CommunicationState.Faulted)
                  {
                     ((IContextChannel) _remoteService).Abort();
                  }
                  else
                  {
                     ((IContextChannel) _remoteService).Close();
                  }
               }
               catch (Exception ex)
               {
                  ((IContextChannel) _remoteService).Abort();
               }

               // Cleared in every case, so the next RemoteService read rebuilds the channel.
               _remoteService = null;
            }
         }
      }

      /// <summary>
      /// Only closes the channel. A later call through RemoteService would build a new one.
      /// </summary>
      public void Dispose()
      {
         Close();
      }
   }
}
