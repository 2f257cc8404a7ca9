/*
 * Client for two commands, CreateOrderFor and CreateWareneingang, sent over one WCF channel. The
 * constructor builds the channel with InitServiceClient, and RemoteService hands it out under
 * _lock, rebuilding it when a failure has closed it. CreateOrderFor calls the v9 contract
 * directly, while CreateWareneingang goes through the v3 one. Faults whose detail is
 * AIT2CouldNotWriteToDataStoreException, ArgumentException or FormatException are rethrown as that
 * detail and leave the channel in place. Every other caught failure closes the channel, builds a
 * new one at once and throws a mapped or the original exception, so the next command starts on a
 * fresh channel.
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

    public partial class AIT2WareneingangsLightServiceCommandv9BaseClient : VelviTix.Service.v9.IAIT2WareneingangsLightServiceCommand,
      VelviTix.Service.v8.IAIT2WareneingangsLightServiceCommand,
      VelviTix.Service.v7.IAIT2WareneingangsLightServiceCommand,
      VelviTix.Service.v6.IAIT2WareneingangsLightServiceCommand,
      VelviTix.Service.v5.IAIT2WareneingangsLightServiceCommand,
      VelviTix.Service.v4.IAIT2WareneingangsLightServiceCommand,
      VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand,
      IDisposable,
      VelviTix.Service.current.IAIT2WareneingangsLightServiceCommand
   {
      /// <summary>
      /// The shared channel. Null means InitServiceClient has to build it again; reads and writes
      /// happen only while _lock is held.
      /// </summary>
      [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "Is Set from Internal")]
        private VelviTix.Service.v9.IAIT2WareneingangsLightServiceCommand _remoteService;
      /// <summary>
      /// Relative path joined to _uri by plain concatenation in InitServiceClient.
      /// </summary>
      private readonly string _serviceAddress;
      private readonly string _uri;
      private readonly bool _useClientCreationErrorHandler;
      private readonly bool _useLostConnectionHandler;

      [SuppressMessage("Style", "IDE0032:Use auto property", Justification = "Is Set from Internal")]
      private IStatusHolder _statusHolder;

      /// <summary>
      /// Only a setter exists. With no holder assigned, commands are sent without the
      /// EnsureConnected check.
      /// </summary>
      internal IStatusHolder StatusHolder
      {set => _statusHolder = value;}


      /// <summary>
      /// Sends the three arguments unchanged in one call and returns nothing. A failure leaves a
      /// fresh channel behind and surfaces as one of the exceptions thrown below.
      /// </summary>
      public void CreateOrderFor(System.Collections.Generic.IList<VelviTix.Data.NachbestellungInfoLightPocoV1> createOrder,
         string erpUserId,
         string positionsNotiz)
      {
         try
         {
            _statusHolder?.EnsureConnected();           
            // This call uses the v9 contract as typed, with no cast.
            RemoteService.CreateOrderFor(createOrder,
                              erpUserId,
                              positionsNotiz);
         }
         catch (FaultException f)
         {
            // Only a FaultException<ExceptionDetail> has a Detail.Type; any other fault gives null
            // here and reaches the final rethrow.
            var faultExceptionType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;

            if (faultExceptionType != null && faultExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
            {
               Close();
               InitServiceClient();
               // A server-side AIT2OfflineModusException, recognised by its full type name,
               // becomes a local AIT2OfflineModusException that wraps the fault.
               throw new AIT2OfflineModusException("Operation is Offline.", f);
            }
            else if (faultExceptionType != null && faultExceptionType.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName))
            {
               Close();
               InitServiceClient();
               // A server-side AIT2LostWCFRemoteException is reported as
               // AIT2RemoteLostWCFRemoteException, which keeps it apart from the
               // AIT2LostWCFRemoteException thrown below for a broken connection.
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
            // ServerTooBusyException must be caught before CommunicationException, its base type,
            // and it is reported as a configuration error.
            Close();
            InitServiceClient();
            throw new Exceptions.AIT2DataServiceConfigurationException("", bEx);
         }
         catch (CommunicationException cEx)
         {
            Close();
            InitServiceClient();
            // The handler is called only when it was enabled in the constructor, after the channel
            // is already replaced.
            if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(cEx);
            throw new VelviTix.Exceptions.AIT2LostWCFRemoteException("", cEx);
         }
         catch (System.Net.WebException wex)
         {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler) ServiceClientConfig.LostConnectionHandler(wex);
            // WebException and TimeoutException are not CommunicationException types; both are
            // still reported as a lost connection.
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
            // Malformed XML in the reply counts as a configuration error, not as a lost
            // connection.
            throw new SellaNia.Exceptions.AIT2DataServiceConfigurationException("", xe);
         }
      }




      /// <summary>
      /// Sends one wareneingang object and returns nothing. The server's own data-store, argument
      /// and format errors reach the caller as those exception objects; transport and other faults
      /// are handled as in CreateOrderFor.
      /// </summary>
      public void CreateWareneingang(AIT2.Poco.Light.AIT2WareneingangLightPoco wareneingang)
      {
         try
         {
            _statusHolder?.EnsureConnected();           
            ((VelviTix.Service.v3.IAIT2WareneingangsLightServiceCommand) RemoteService).CreateWareneingang(wareneingang);
         }
         catch (FaultException<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> exception)
         {
             // These three typed catches must stay above the plain FaultException catch, since
             // FaultException<T> derives from it. The channel is not replaced here; the server's
             // detail object is thrown directly.
             throw exception.Detail;
         }
         catch (FaultException<ArgumentException> exception)
         {
             throw exception.Detail;
         }
         catch (FaultException<FormatException> exception)
         {
             throw exception.Detail;
         }
         catch (FaultException f)
         {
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
               // A bare throw keeps the original fault and its stack trace.
               throw;
            }
         }
         catch (ServerTooBusyException bEx)
         {
            // Caught here and not by the CommunicationException handler below, because this
            // handler comes first.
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
            // A call that exceeds the 10-minute operation timeout ends here.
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
   public partial class AIT2WareneingangsLightServiceCommandv9BaseClient : VelviTix.Service.v9.IAIT2WareneingangsLightServiceCommand
   {
      /// <summary>
      /// Turns both handler flags on and uses the v9/IAIT2WareneingangsLightServiceCommand path
      /// under uri.
      /// </summary>
      public AIT2WareneingangsLightServiceCommandv9BaseClient(string uri)
          : this(uri, true, true, "v9/IAIT2WareneingangsLightServiceCommand")
      { }

      public AIT2WareneingangsLightServiceCommandv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
          : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2WareneingangsLightServiceCommand")
      { }

      /// <summary>
      /// Serialises all access to _remoteService.
      /// </summary>
      private readonly object _lock = new object();

      /// <summary>
      /// The channel, read under the lock and rebuilt first when a failed call on another thread
      /// has just closed it.
      /// </summary>
      private VelviTix.Service.v9.IAIT2WareneingangsLightServiceCommand RemoteService
      {
          get
          {
              lock (_lock)
              {
                  // InitServiceClient takes the same lock again, which Monitor allows on one
                  // thread, and builds a channel only if Close has cleared the field.
                  InitServiceClient();
                  return _remoteService;
              }
          }
      }

      protected AIT2WareneingangsLightServiceCommandv9BaseClient(string uri,
         bool useClientCreationErrorHandler,
         bool useLostConnectionHandler,
         string serviceAddress)
      {
         // All fields are set before InitServiceClient runs, because it reads _uri and
         // _serviceAddress.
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
               // The uri must end in a separator, since none is inserted. A uri ending in a slash
               // gives an address ending in v9/IAIT2WareneingangsLightServiceCommand.
               var hostaddress = new EndpointAddress(_uri + _serviceAddress);

               var binding = new BasicHttpBinding();
               // 20 × 1,048,576 = 20,971,520 bytes, the largest reply this binding accepts.
               binding.MaxReceivedMessageSize = 20971520; //20 MB
               var quota = new XmlDictionaryReaderQuotas
               {
                  MaxStringContentLength = 20971520, //20 MB
                  MaxArrayLength = 20971520,
                  MaxBytesPerRead = 20971520,
                  MaxDepth = 20971520,
                  MaxNameTableCharCount = 20971520
               };
               // The quotas are written to the binding's ReaderQuotas property by reflection, so
               // every reader limit is 20,971,520.
               binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quota, null);

               var cf = new ChannelFactory<VelviTix.Service.v9.IAIT2WareneingangsLightServiceCommand>(binding, hostaddress);
               foreach (OperationDescription op in cf.Endpoint.Contract.Operations)
               {
                  // Each contract operation gets the Hyperion formatter behavior before the
                  // channel is created, so all calls use that formatter.
                  op.Behaviors.Add(new BDS.WCF.Serialization.HyperionFormatterOperationBehavior());
               }

               // A new factory and channel are made on each rebuild. new TimeSpan(0, 10, 0) sets a
               // 10-minute limit per call.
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
                  // A faulted channel is aborted, since it cannot close gracefully. For any other
                  // channel Close is tried, and if it throws, the catch aborts it.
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

               // Cleared whether closing worked or not, so the next RemoteService read builds a
               // new channel.
               _remoteService = null;
            }
         }
      }

      public void Dispose()
      {
         // Shuts the channel through Close. A later command would build a new channel through
         // RemoteService.
         Close();
      }
   }
}
