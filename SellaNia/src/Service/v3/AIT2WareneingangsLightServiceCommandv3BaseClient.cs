/*
 * Sends a Wareneingang record to a remote command service over a WCF channel and turns failures
 * into the program's own exceptions. CreateWareneingang first checks the connection through the
 * status holder when one is set, then calls through the channel returned by RemoteService, and
 * returns nothing on success. Three typed faults hand back the server's exception object
 * unchanged. Every other handled failure first closes and rebuilds the channel under the
 * per-instance lock, then throws a wrapped exception. Close clears the channel field, so the next
 * read builds a new one.
 */
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v3;
using AIT2.Poco.Light;
using BDS.WCF.Serialization;
using System;
using System.ServiceModel;
using System.Xml;

namespace SellaNia.Service.v3
{
  public class AIT2WareneingangsLightServiceCommandv3BaseClient : IAIT2WareneingangsLightServiceCommand, IDisposable
  {
    private IAIT2WareneingangsLightServiceCommand _remoteService;
    private readonly string _serviceAddress;
    private readonly string _uri;
    private readonly bool _useClientCreationErrorHandler;
    /// <summary>
    /// The one-argument constructor passes true. When it is true, connection losses are reported to
    /// ServiceClientConfig.LostConnectionHandler.
    /// </summary>
    private readonly bool _useLostConnectionHandler;
    private IStatusHolder _statusHolder;
    /// <summary>
    /// Injected by the container. With no status holder, the connection check is skipped.
    /// </summary>
    internal IStatusHolder StatusHolder
    {
      set
      {
        _statusHolder = value;
      }
    }
    public void CreateWareneingang(AIT2WareneingangLightPoco wareneingang)
    {
      try
      {
        if(_statusHolder != null)
        {
          _statusHolder.EnsureConnected();
        }
        RemoteService.CreateWareneingang(wareneingang);
      }
      catch(FaultException<AIT2CouldNotWriteToDataStoreException> f)
      {
        // C# requires these typed clauses before the plain FaultException clause they derive from.
        // Each one throws the exception object sent as the fault detail, and unlike the clauses
        // below it leaves the channel open without rebuilding it.
        throw f.Detail;
      }
      catch(FaultException<ArgumentException> f)
      {
        throw f.Detail;
      }
      catch(FaultException<FormatException> f)
      {
        throw f.Detail;
      }
      catch(FaultException f)
      {
        // Faults that match none of the typed clauses land here. The server's exception type name
        // comes from an ExceptionDetail fault and stays null for any other fault type.
        var extractedType = (f as FaultException<ExceptionDetail>)?.Detail?.Type;

        if(extractedType != null
          && extractedType.Equals(typeof(AIT2OfflineModusException).FullName))
        {
          // In offline mode the channel is replaced before the exception is thrown, so a later
          // call starts on a fresh channel.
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
        // ServerTooBusyException is a CommunicationException, so this clause must come before the
        // general one below. It is reported as a configuration error.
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
        // WebException has its own clause because it does not derive from CommunicationException.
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
        // XML parsing failures count as configuration errors and skip the lost-connection handler.
        Close();
        InitServiceClient();
        throw new AIT2DataServiceConfigurationException("", e);
      }
    }
    /// <summary>
    /// Default settings: both handler flags are on, and the v3 command service path is appended to
    /// the uri.
    /// </summary>
    public AIT2WareneingangsLightServiceCommandv3BaseClient(string uri)
      : this(uri, true, true, "v3/IAIT2WareneingangsLightServiceCommand")
    {
    }
    public AIT2WareneingangsLightServiceCommandv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
      : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v3/IAIT2WareneingangsLightServiceCommand")
    {
    }
    /// <summary>
    /// One lock per client instance, which serializes channel creation, reads through
    /// RemoteService, and Close.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// The channel, read under the lock and rebuilt first when a failed call on another thread
    /// has just closed it.
    /// </summary>
    private IAIT2WareneingangsLightServiceCommand RemoteService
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
    protected AIT2WareneingangsLightServiceCommandv3BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
        // A channel is built only when none exists, so running this after Close, or more than
        // once, never leaves two channels.
        if(_remoteService == null)
        {
          var remoteAdress = new EndpointAddress(_uri + _serviceAddress.ToString());
          var binding = new BasicHttpBinding();
          // 20971520 bytes is 20 MiB. The quotas below reuse it to raise the limits on string
          // length, array length, bytes per read, nesting depth and name table size.
          binding.MaxReceivedMessageSize = 20971520;
          var quotas = new XmlDictionaryReaderQuotas();
          quotas.MaxStringContentLength = 20971520;
          quotas.MaxArrayLength = 20971520;
          quotas.MaxBytesPerRead = 20971520;
          quotas.MaxDepth = 20971520;
          quotas.MaxNameTableCharCount = 20971520;
          // The quota object is assigned to the binding's ReaderQuotas property through
          // reflection.
          binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, quotas);
          var factory = new ChannelFactory<IAIT2WareneingangsLightServiceCommand>(binding, remoteAdress );
          foreach(var op in factory.Endpoint.Contract.Operations)
          {
            op.Behaviors.Add(new HyperionFormatterOperationBehavior());
          }
          // The factory is not stored. The channel gets a ten-minute operation timeout set through
          // IContextChannel.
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
          var channel = (ICommunicationObject)_remoteService;
          try
          {
            // Close on a faulted channel would throw, so the channel is aborted directly. Any
            // exception from Close also falls back to Abort.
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
          // Cleared even after an abort, so the next InitServiceClient or RemoteService read
          // builds a new channel.
          _remoteService = null;
        }
      }
    }
    public void Dispose()
    {
      // Disposing only closes the channel. A later call still works because RemoteService rebuilds
      // it.
      Close();
    }
  }
}
