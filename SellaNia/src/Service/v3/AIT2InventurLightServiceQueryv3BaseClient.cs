/*
 * Forwards GetInvGebuchtFor to a remote query service over a BasicHttpBinding WCF channel and
 * turns its failures into the program's own exceptions. Before the call, the status holder is
 * asked to ensure a connection when one is set, and the channel is taken through RemoteService. On
 * each handled failure the channel is closed and rebuilt before the wrapped exception is thrown.
 * InitServiceClient, Close and RemoteService all share _lock and the _remoteService field; Close
 * clears the field so the next read builds a fresh channel.
 */
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v3;
using BDS.WCF.Serialization;
using System;
using System.ServiceModel;
using System.Xml;

namespace SellaNia.Service.v3
{
  public class AIT2InventurLightServiceQueryv3BaseClient : IAIT2InventurLightServiceQuery, IDisposable
  {
    /// <summary>
    /// Read or replaced only under _lock. It is null after Close until InitServiceClient builds the
    /// next channel.
    /// </summary>
    private IAIT2InventurLightServiceQuery _remoteService;
    private readonly string _serviceAddress;
    private readonly string _uri;
    private readonly bool _useClientCreationErrorHandler;
    /// <summary>
    /// When true, lost-connection failures are also passed to
    /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
    /// </summary>
    private readonly bool _useLostConnectionHandler;
    private IStatusHolder _statusHolder;
    /// <summary>
    /// Write-only and filled by the container's property injection. When it is left null, the
    /// connection check before each call is skipped.
    /// </summary>
    internal IStatusHolder StatusHolder
    {
      set
      {
        _statusHolder = value;
      }
    }
    public int GetInvGebuchtFor(int artikelTypNr, DateTime utcInventurStart)
    {
      try
      {
        if(_statusHolder != null)
        {
          _statusHolder.EnsureConnected();
        }
        return RemoteService.GetInvGebuchtFor(artikelTypNr, utcInventurStart);
      }
      catch(FaultException f)
      {
        // Only a FaultException<ExceptionDetail> carries the server's exception type name. Any
        // other fault yields null here and falls through to the plain reset and rethrow below.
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
        Close();
        InitServiceClient();
        throw new AIT2DataServiceConfigurationException("", e);
      }
      catch(CommunicationException e)
      {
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
    public AIT2InventurLightServiceQueryv3BaseClient(string uri)
      : this(uri, true, true, "v3/IAIT2InventurLightServiceQuery")
    {
    }
    public AIT2InventurLightServiceQueryv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
      : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IAIT2InventurLightServiceQuery")
    {
    }
    /// <summary>
    /// Guards _remoteService. Monitor locks are reentrant, so RemoteService can call
    /// InitServiceClient while it already holds the lock.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// The channel, read under the lock and rebuilt first when a failed call on another thread
    /// has just closed it.
    /// </summary>
    private IAIT2InventurLightServiceQuery RemoteService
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
    /// The fields are assigned before InitServiceClient because it reads _uri and _serviceAddress.
    /// The first channel is therefore built here, not on the first call.
    /// </summary>
    protected AIT2InventurLightServiceQueryv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
          // The address is plain concatenation, so the uri must end with a slash. A base ending in
          // "/" plus "v3/IAIT2InventurLightServiceQuery" gives the service path, while a base
          // without the slash glues the segment onto its last path part.
          var remoteAdress = new EndpointAddress(_uri + _serviceAddress.ToString());
          var binding = new BasicHttpBinding();
          // 20971520 is 20 × 1024 × 1024, so messages up to 20 MiB are accepted. The same number
          // serves as every reader quota, including MaxDepth, which counts nesting levels rather
          // than bytes.
          binding.MaxReceivedMessageSize = 20971520;
          var quotas = new XmlDictionaryReaderQuotas();
          quotas.MaxStringContentLength = 20971520;
          quotas.MaxArrayLength = 20971520;
          quotas.MaxBytesPerRead = 20971520;
          quotas.MaxDepth = 20971520;
          quotas.MaxNameTableCharCount = 20971520;
          binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);
          var factory = new ChannelFactory<IAIT2InventurLightServiceQuery>(binding, remoteAdress );
          // Each contract operation gets the Hyperion formatter behavior in place of the default
          // serializer. This has to happen before CreateChannel, which opens the factory.
          foreach(var op in factory.Endpoint.Contract.Operations)
          {
            op.Behaviors.Add(new HyperionFormatterOperationBehavior());
          }
          // Only the channel is kept, not the factory. The proxy is cast to IContextChannel to
          // give each operation a ten-minute timeout.
          _remoteService = factory.CreateChannel();
          ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
        }
      }
    }
    /// <summary>
    /// A faulted channel cannot be closed gracefully, so it is aborted, and a Close that throws
    /// also falls back to Abort. The field is cleared either way, so the next InitServiceClient
    /// builds a fresh channel.
    /// </summary>
    internal void Close()
    {
      lock(_lock)
      {
        if(_remoteService != null)
        {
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
