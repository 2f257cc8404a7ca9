/*
 * Fetches a BestaetigteBestellungenV2 result from a remote query service over a WCF channel and
 * offers it through both the v3 and the VelviTix v2 interface. GetBestaetigteBestellungen checks
 * the connection through the status holder when one is set, reads the channel through
 * RemoteService, and calls the operation through the v2 interface. Handled failures close and
 * rebuild the channel under the per-instance lock and surface as the program's own exceptions.
 * Close and InitServiceClient share that lock and the channel field.
 */
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.v3;
using BDS.WCF.Serialization;
using System;
using System.ServiceModel;
using System.Xml;

namespace SellaNia.Service.v3
{
  public class AIT2WareneingangsLightServiceQueryv3BaseClient : IAIT2WareneingangsLightServiceQuery, VelviTix.Service.v2.IAIT2WareneingangsLightServiceQuery, IDisposable
  {
    /// <summary>
    /// Typed as the v3 interface, the contract the channel factory is built for.
    /// </summary>
    private IAIT2WareneingangsLightServiceQuery _remoteService;
    private readonly string _serviceAddress;
    private readonly string _uri;
    private readonly bool _useClientCreationErrorHandler;
    /// <summary>
    /// Controls whether the connection-loss clauses call ServiceClientConfig.LostConnectionHandler.
    /// </summary>
    private readonly bool _useLostConnectionHandler;
    private IStatusHolder _statusHolder;
    /// <summary>
    /// Set by container injection. A null value leaves out the EnsureConnected call before each
    /// request.
    /// </summary>
    internal IStatusHolder StatusHolder
    {
      set
      {
        _statusHolder = value;
      }
    }
    public BestaetigteBestellungenV2 GetBestaetigteBestellungen()
    {
      try
      {
        if(_statusHolder != null)
        {
          _statusHolder.EnsureConnected();
        }
        // The v3 channel is cast at each call and used through the v2 interface, which is where
        // this call to GetBestaetigteBestellungen is bound.
        return ((VelviTix.Service.v2.IAIT2WareneingangsLightServiceQuery)RemoteService).GetBestaetigteBestellungen();
      }
      catch(FaultException f)
      {
        // For a FaultException<ExceptionDetail>, the server's exception type name picks the
        // wrapper. AIT2OfflineModusException becomes a local offline exception,
        // AIT2LostWCFRemoteException becomes AIT2RemoteLostWCFRemoteException, and anything else
        // is rethrown after a reset.
        var extractedType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;

        if(extractedType != null
          && extractedType.Equals(typeof(AIT2OfflineModusException).FullName))
        {
          Close();
          InitServiceClient();
          throw new AIT2OfflineModusException("Operation is Offline.", f);
        }

        if(extractedType != null
          && extractedType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
        {
          Close();
          InitServiceClient();
          throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
        }

        Close();
        InitServiceClient();
        throw f;
      }
      catch(ServerTooBusyException e)
      {
        // A busy server is reported as a configuration error. This clause sits before
        // CommunicationException, its base type.
        Close();
        InitServiceClient();
        throw new AIT2DataServiceConfigurationException("", e);
      }
      catch(CommunicationException e)
      {
        // Close runs before InitServiceClient, so the faulted channel is dropped and a new one is
        // ready for the caller's next attempt.
        Close();
        InitServiceClient();
        if(_useLostConnectionHandler)
        {
          ServiceClientConfig.LostConnectionHandler(e);
        }
        throw new AIT2LostWCFRemoteException("", e);
      }
      catch(System.Net.WebException e)
      {
        Close();
        InitServiceClient();
        if(_useLostConnectionHandler)
        {
          ServiceClientConfig.LostConnectionHandler(e);
        }
        throw new AIT2LostWCFRemoteException("", e);
      }
      catch(TimeoutException e)
      {
        // Also covers calls that exceed the ten-minute OperationTimeout.
        Close();
        InitServiceClient();
        if(_useLostConnectionHandler)
        {
          ServiceClientConfig.LostConnectionHandler(e);
        }
        throw new AIT2LostWCFRemoteException("", e);
      }
      catch(XmlException e)
      {
        Close();
        InitServiceClient();
        throw new AIT2DataServiceConfigurationException("", e);
      }
    }
    /// <summary>
    /// Turns both handler flags on and uses the v3 query service path.
    /// </summary>
    public AIT2WareneingangsLightServiceQueryv3BaseClient(string uri)
      : this(uri, true, true, "v3/IAIT2WareneingangsLightServiceQuery")
    {
    }
    public AIT2WareneingangsLightServiceQueryv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
      : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IAIT2WareneingangsLightServiceQuery")
    {
    }
    private readonly object _lock = new object();

    /// <summary>
    /// The channel, read under the lock and rebuilt first when a failed call on another thread
    /// has just closed it.
    /// </summary>
    private IAIT2WareneingangsLightServiceQuery RemoteService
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
    /// Protected, so derived classes can supply another service path. The channel is created as the
    /// last step of construction.
    /// </summary>
    protected AIT2WareneingangsLightServiceQueryv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
    {
      _useClientCreationErrorHandler = useClientCreationErrorHandler;
      _useLostConnectionHandler = useLostConnectionHandler;
      _uri = uri;
      _serviceAddress = serviceAddress;
      InitServiceClient();
    }
    internal void InitServiceClient()
    {
      lock(_lock)
      {
        if(_remoteService == null)
        {
          // With a uri ending in "/", appending "v3/IAIT2WareneingangsLightServiceQuery" yields
          // the endpoint path. A uri without the slash merges the segment into its last path part.
          var remoteAdress = new EndpointAddress(_uri + _serviceAddress.ToString());
          var binding = new BasicHttpBinding();
          binding.MaxReceivedMessageSize = 20971520;
          var quotas = new XmlDictionaryReaderQuotas();
          quotas.MaxStringContentLength = 20971520;
          quotas.MaxArrayLength = 20971520;
          quotas.MaxBytesPerRead = 20971520;
          quotas.MaxDepth = 20971520;
          quotas.MaxNameTableCharCount = 20971520;
          // Reflection assigns the quota object, and every quota gets the same 20971520 limit as
          // the message size.
          binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);
          var factory = new ChannelFactory<IAIT2WareneingangsLightServiceQuery>(binding, remoteAdress );
          // The formatter behavior must be in place on every operation before CreateChannel opens
          // the factory.
          foreach(var op in factory.Endpoint.Contract.Operations)
          {
            op.Behaviors.Add(new HyperionFormatterOperationBehavior());
          }
          _remoteService = factory.CreateChannel();
          ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
        }
      }
    }
    internal void Close()
    {
      lock(_lock)
      {
        if(_remoteService != null)
        {
          // Faulted channels are aborted and others are closed gracefully. An exception during
          // Close falls back to Abort.
          var channel = (ICommunicationObject)_remoteService;
          try
          {
            if(channel.State == CommunicationState.Faulted)
            {
              channel.Abort();
            }
            else
            {
              channel.Close();
            }
          }
          catch(Exception)
          {
            channel.Abort();
          }
          // Clearing the field lets RemoteService or InitServiceClient build a fresh channel on
          // the next use.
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
