/*
 * Client that forwards GetLagerorteLightPocos over one WCF channel, which the constructor builds
 * through InitServiceClient and RemoteService hands out under _lock. RemoteService rebuilds the
 * channel if a failure has closed it. The class is declared against the v7, v8, v9 and current
 * contract interfaces. Every caught failure first closes the channel with Close and builds a new
 * one at once, then throws a mapped or the original exception, so the next call starts on a fresh
 * channel. Dispose only closes the channel.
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

   public partial class AIT2LagerortLightServiceQueryv9BaseClient : VelviTix.Service.v9.IAIT2LagerortLightServiceQuery,
      VelviTix.Service.v8.IAIT2LagerortLightServiceQuery,
      VelviTix.Service.v7.IAIT2LagerortLightServiceQuery,
      IDisposable,
      VelviTix.Service.current.IAIT2LagerortLightServiceQuery
   {
      /// <summary>
      /// The single channel shared by all calls. Null means it must be built again; only
      /// InitServiceClient and Close write it, both while holding _lock.
      /// </summary>
      [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "Is Set from Internal")]
      private VelviTix.Service.v9.IAIT2LagerortLightServiceQuery _remoteService;
      private readonly string _serviceAddress;
      private readonly string _uri;
      private readonly bool _useClientCreationErrorHandler;
      private readonly bool _useLostConnectionHandler;

      [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "Is Set from Internal")]
      private IStatusHolder _statusHolder;

      /// <summary>
      /// Write-only hook. While it is unset, the null-conditional call skips the EnsureConnected
      /// check.
      /// </summary>
      internal IStatusHolder StatusHolder
      {set => _statusHolder = value;}


      public System.Collections.Generic.IEnumerable<VelviTix.Data.LagerorteLightPocoV3> GetLagerorteLightPocos()
      {
         try
         {
            _statusHolder?.EnsureConnected();           
            // The v9 channel is cast to the v7 contract, and the call goes through that
            // interface's GetLagerorteLightPocos. The cast succeeds only if the channel object
            // also implements the v7 interface.
            return ((VelviTix.Service.v7.IAIT2LagerortLightServiceQuery) RemoteService).GetLagerorteLightPocos();
         }
         catch (FaultException f)
         {
            // Only a FaultException<ExceptionDetail> carries the server exception's type name in
            // Detail.Type. For any other fault the value is null and the last branch rethrows.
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
               throw;
            }
         }
         catch (ServerTooBusyException bEx)
         {
            // ServerTooBusyException and FaultException both derive from CommunicationException,
            // so both handlers must stay above the CommunicationException one, or they would never
            // be reached.
            Close();
            InitServiceClient();
            throw new Exceptions.AIT2DataServiceConfigurationException("", bEx);
         }
         catch (CommunicationException cEx)
         {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(cEx);
            throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", cEx);
         }
         catch (System.Net.WebException wex)
         {
            // WebException and TimeoutException are not CommunicationException types, so they need
            // their own handlers; both end in the same AIT2LostWCFRemoteException.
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
   public partial class AIT2LagerortLightServiceQueryv9BaseClient : VelviTix.Service.v9.IAIT2LagerortLightServiceQuery
   {
      public AIT2LagerortLightServiceQueryv9BaseClient(string uri)
          : this(uri, true, true, "v9/IAIT2LagerortLightServiceQuery")
      { }

      public AIT2LagerortLightServiceQueryv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
          : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2LagerortLightServiceQuery")
      { }

      private readonly object _lock = new object();

      /// <summary>
      /// The channel, read under the lock and rebuilt first when a failed call on another thread
      /// has just closed it.
      /// </summary>
      private VelviTix.Service.v9.IAIT2LagerortLightServiceQuery RemoteService
      {
          get
          {
              lock (_lock)
              {
                  // InitServiceClient takes _lock again on the same thread. Monitor locks are
                  // re-entrant, so this does not block, and its null check does nothing once a
                  // channel exists.
                  InitServiceClient();
                  return _remoteService;
              }
          }
      }

      /// <summary>
      /// The fields are assigned before InitServiceClient because it reads _uri and
      /// _serviceAddress, so the channel exists as soon as construction ends.
      /// </summary>
      protected AIT2LagerortLightServiceQueryv9BaseClient(string uri,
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
               // Plain concatenation adds no separator, so uri has to end with one. A uri ending
               // in a slash yields an address ending in v9/IAIT2LagerortLightServiceQuery.
               var hostaddress = new EndpointAddress(_uri + _serviceAddress);

               var binding = new BasicHttpBinding();
               // 20 × 1,048,576 = 20,971,520 bytes.
               binding.MaxReceivedMessageSize = 20971520; //20 MB
               var quota = new XmlDictionaryReaderQuotas
               {
                  MaxStringContentLength = 20971520, //20 MB
                  MaxArrayLength = 20971520,
                  MaxBytesPerRead = 20971520,
                  MaxDepth = 20971520,
                  MaxNameTableCharCount = 20971520
               };
               binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quota, null);

               var cf = new ChannelFactory<VelviTix.Service.v9.IAIT2LagerortLightServiceQuery>(binding, hostaddress);
               foreach (OperationDescription op in cf.Endpoint.Contract.Operations)
               {
                  op.Behaviors.Add(new BDS.WCF.Serialization.HyperionFormatterOperationBehavior());
               }

               // new TimeSpan(0, 10, 0) is 10 minutes, so a call that waits longer ends in the
               // TimeoutException handler.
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
                  // A faulted channel cannot be closed gracefully, so it is aborted. Otherwise
                  // Close is tried, and if that throws, Abort ends the channel instead.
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

               // The field is cleared even when closing failed, so the next RemoteService read
               // builds a new channel.
               _remoteService = null;
            }
         }
      }

      public void Dispose()
      {
         Close();
      }
   }
}
