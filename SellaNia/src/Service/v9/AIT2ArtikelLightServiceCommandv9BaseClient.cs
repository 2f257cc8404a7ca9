/*
 * Wraps a WCF channel to a remote service and forwards three write operations to it, turning
 * faults and transport failures into the program's own exception types. Each public call runs the
 * optional connection check, then takes the channel through RemoteService, which rebuilds it under
 * the lock if an earlier failure discarded it. Typed faults are unwrapped and their detail
 * rethrown with the channel kept. For the other caught errors the call closes and rebuilds the
 * channel before throwing, so the next call starts on a fresh channel. InitServiceClient, Close
 * and RemoteService share _remoteService, guarded by _lock.
 */
using System;
using System.ServiceModel.Channels;
using SellaNia.Services;
using BDS.WCF.Serialization;
using SellaNia.DataContracts.Exceptions.v9;
using SellaNia.Exceptions;
using SellaNia.Helper;
using VelviTix.Exceptions;
using VelviTix.Service.v9;

namespace SellaNia.Service.v9;

/// <summary>
/// Implements the v9 contract together with the older and current contract interfaces, so one
/// instance can be passed wherever any of them is expected.
/// </summary>
public class AIT2ArtikelLightServiceCommandv9BaseClient: IAIT2ArtikelLightServiceCommand, VelviTix.Service.v8.IAIT2ArtikelLightServiceCommand, VelviTix.Service.v7.IAIT2ArtikelLightServiceCommand, VelviTix.Service.v6.IAIT2ArtikelLightServiceCommand, IDisposable, VelviTix.Service.current.IAIT2ArtikelLightServiceCommand
{
    /// <summary>
    /// Channel proxy; null means not yet built or discarded by Close, and it is only assigned or
    /// cleared while holding _lock.
    /// </summary>
    private IAIT2ArtikelLightServiceCommand _remoteService;
    private readonly string _serviceAddress;
    private readonly string _uri;
    private readonly bool _useClientCreationErrorHandler;
    /// <summary>
    /// When true, connection-type failures are also reported to
    /// ServiceClientConfig.LostConnectionHandler before the wrapped exception is thrown.
    /// </summary>
    private readonly bool _useLostConnectionHandler;
    /// <summary>
    /// Optional; while it is unset, the null-conditional calls below simply skip the connection
    /// check.
    /// </summary>
    private IStatusHolder _statusHolder;

    /// <summary>
    /// Write-only and not set by the constructors, so until something assigns it no call runs
    /// EnsureConnected.
    /// </summary>
    internal IStatusHolder StatusHolder
    {
        set { _statusHolder = value; }
    }

    //
    // v9.UpdateVerkaufsLagerKapazitaet
    //
    public void UpdateVerkaufsLagerKapazitaet(VelviTix.Data.ArtikelVerkaufsLagerLightKapazitaetPoco capacity)
    {
        try
        {
            _statusHolder?.EnsureConnected();
            RemoteService.UpdateVerkaufsLagerKapazitaet(capacity);
        }
        catch (System.ServiceModel.FaultException<VelviTix.Exceptions.AIT2ElementNotFoundException> ex)
        {
            // The fault detail is itself an exception object, so it is rethrown as is, and the
            // channel is not reset.
            throw (ex.Detail);
        }
        catch (System.ServiceModel.FaultException<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> ex)
        {
            throw (ex.Detail);
        }

        catch (System.ServiceModel.FaultException ex)
        {
            // Untyped faults carrying an ExceptionDetail expose the server-side type name; a
            // server AIT2OfflineModusException, for example, arrives with Type equal to that
            // class's full name and takes the first branch. A fault without such detail leaves
            // exceptionType null and falls to the last branch.
            var exceptionType = (ex as System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>)?.Detail?.Type;
            if (exceptionType != null &&
                exceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
            {
                // Discards the channel and builds a new one at once, so the next call does not
                // reuse a channel that just failed.
                Close();
                InitServiceClient();
                throw new AIT2OfflineModusException("Operation is Offline.", ex);
            }
            else if (exceptionType != null &&
                    exceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
            {
                Close();
                InitServiceClient();
                // A lost connection reported by the remote side becomes
                // AIT2RemoteLostWCFRemoteException, unlike a local connection loss, which becomes
                // AIT2LostWCFRemoteException below.
                throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
            }
            else
            {
                Close();
                InitServiceClient();
                // Any other fault is rethrown as the same object after the channel reset.
                throw ex;
            }
        }
        catch (System.ServiceModel.ServerTooBusyException ex)
        {
            // ServerTooBusyException derives from CommunicationException, so this catch has to
            // stay above the CommunicationException catch or it would never be reached.
            Close();
            InitServiceClient();
            throw new AIT2DataServiceConfigurationException(AIT2ClientExceptionResource.AIT2DataServiceConfigurationException, ex);
        }

        #region Connection Exception
        catch (System.ServiceModel.CommunicationException ex)
        {
            // Reached only by communication errors not handled above, since FaultException and
            // ServerTooBusyException both derive from CommunicationException and are caught first.
            Close();
            InitServiceClient();
            // The handler runs after the channel has already been rebuilt, so it observes a fresh
            // channel.
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        catch (System.Net.WebException ex)
        {
            // Web and timeout failures are treated exactly like a lost connection.
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        catch (System.TimeoutException ex)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        #endregion

        catch (System.Xml.XmlException ex)
        {
            // A message that cannot be read as XML, for instance one over the reader quotas, is
            // reported as a configuration problem.
            Close();
            InitServiceClient();
            throw new AIT2DataServiceConfigurationException(AIT2ClientExceptionResource.AIT2DataServiceConfigurationException, ex);
        }
    }



    //
    // v9.ExecuteLagerkorrektur
    //
    public void ExecuteLagerkorrektur(VelviTix.Data.AIT2LagerstaendeLightPocoV1 neueLagerstaende, VelviTix.Data.LagerkorrekturGrundLightPocoV1 grund, VelviTix.Data.UserLightPocoV1 user)
    {
        try
        {
            // Same pattern as above, but with no typed catch for AIT2ElementNotFoundException, so
            // such a fault here goes through the generic FaultException branch and resets the
            // channel.
            _statusHolder?.EnsureConnected();
            RemoteService.ExecuteLagerkorrektur(neueLagerstaende, grund, user);
        }
        catch (System.ServiceModel.FaultException<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> ex)
        {
            throw (ex.Detail);
        }
        catch (System.ServiceModel.FaultException<VelviTix.Exceptions.AIT2NotSupportedInDSModeException> ex)
        {
            throw (ex.Detail);
        }

        catch (System.ServiceModel.FaultException ex)
        {
            var exceptionType = (ex as System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>)?.Detail?.Type;
            if (exceptionType != null &&
                exceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
            {
                Close();
                InitServiceClient();
                throw new AIT2OfflineModusException("Operation is Offline.", ex);
            }
            else if (exceptionType != null &&
                    exceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
            {
                Close();
                InitServiceClient();
                throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
            }
            else
            {
                Close();
                InitServiceClient();
                throw ex;
            }
        }
        catch (System.ServiceModel.ServerTooBusyException ex)
        {
            Close();
            InitServiceClient();
            throw new AIT2DataServiceConfigurationException(AIT2ClientExceptionResource.AIT2DataServiceConfigurationException, ex);
        }

        #region Connection Exception
        catch (System.ServiceModel.CommunicationException ex)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        catch (System.Net.WebException ex)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        catch (System.TimeoutException ex)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        #endregion

        catch (System.Xml.XmlException ex)
        {
            Close();
            InitServiceClient();
            throw new AIT2DataServiceConfigurationException(AIT2ClientExceptionResource.AIT2DataServiceConfigurationException, ex);
        }
    }



    //
    // v9.CreateInventurvormerkung
    //
    public void CreateInventurvormerkung(int artikelTypNr)
    {
        try
        {
            // This method unwraps all three typed faults, so none of them resets the channel.
            _statusHolder?.EnsureConnected();
            RemoteService.CreateInventurvormerkung(artikelTypNr);
        }
        catch (System.ServiceModel.FaultException<VelviTix.Exceptions.AIT2ElementNotFoundException> ex)
        {
            throw (ex.Detail);
        }
        catch (System.ServiceModel.FaultException<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException> ex)
        {
            throw (ex.Detail);
        }
        catch (System.ServiceModel.FaultException<VelviTix.Exceptions.AIT2NotSupportedInDSModeException> ex)
        {
            throw (ex.Detail);
        }

        catch (System.ServiceModel.FaultException ex)
        {
            var exceptionType = (ex as System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>)?.Detail?.Type;
            if (exceptionType != null &&
                exceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
            {
                Close();
                InitServiceClient();
                throw new AIT2OfflineModusException("Operation is Offline.", ex);
            }
            else if (exceptionType != null &&
                    exceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
            {
                Close();
                InitServiceClient();
                throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
            }
            else
            {
                Close();
                InitServiceClient();
                throw ex;
            }
        }
        catch (System.ServiceModel.ServerTooBusyException ex)
        {
            Close();
            InitServiceClient();
            throw new AIT2DataServiceConfigurationException(AIT2ClientExceptionResource.AIT2DataServiceConfigurationException, ex);
        }

        #region Connection Exception
        catch (System.ServiceModel.CommunicationException ex)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        catch (System.Net.WebException ex)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        catch (System.TimeoutException ex)
        {
            Close();
            InitServiceClient();
            if (_useLostConnectionHandler)
                ServiceClientConfig.LostConnectionHandler(ex);
            throw new AIT2LostWCFRemoteException(AIT2ClientExceptionResource.AIT2LostWCFRemoteException, ex);
        }
        #endregion

        catch (System.Xml.XmlException ex)
        {
            Close();
            InitServiceClient();
            throw new AIT2DataServiceConfigurationException(AIT2ClientExceptionResource.AIT2DataServiceConfigurationException, ex);
        }
    }

    /// <summary>
    /// Enables both handlers and uses the v9 relative address.
    /// </summary>
    public AIT2ArtikelLightServiceCommandv9BaseClient(string uri)
        : this(uri, true, true, "v9/IAIT2ArtikelLightServiceCommand")
    {

    }

    public AIT2ArtikelLightServiceCommandv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
        : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v9/IAIT2ArtikelLightServiceCommand")
    {

    }


    /// <summary>
    /// Guards creation, reading and teardown of _remoteService so a call on one thread never sees a
    /// channel that another thread is halfway through replacing.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// The channel, read under the lock and rebuilt first when a failed call on another thread
    /// has just closed it.
    /// </summary>
    private IAIT2ArtikelLightServiceCommand RemoteService
    {
        get
        {
            lock (_lock)
            {
                // Rebuilds the channel if Close cleared it; otherwise InitServiceClient returns
                // immediately and the current channel is used.
                InitServiceClient();
                return _remoteService;
            }
        }
    }
    /// <summary>
    /// Subclasses can pass their own relative address. The channel is built here, so an instance
    /// has one as soon as it is constructed.
    /// </summary>
    protected AIT2ArtikelLightServiceCommandv9BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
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
            // Makes the method idempotent; callers use it after every Close and before every
            // remote call.
            if (_remoteService != null)
                return;

            // Plain concatenation with no separator inserted, so _uri must end where the relative
            // path begins; a base ending in "/svc/" gives
            // ".../svc/v9/IAIT2ArtikelLightServiceCommand".
            var address = new System.ServiceModel.EndpointAddress(_uri + _serviceAddress);

            // 20971520 is 20 × 1024 × 1024 bytes, the largest response message the binding
            // accepts.
            var binding = new System.ServiceModel.BasicHttpBinding() { MaxReceivedMessageSize = 20971520 };
            //Set reader quotas
            var readerQuotas = new System.Xml.XmlDictionaryReaderQuotas();
            // 2097152 × 10 equals the same 20971520 used for the message size, and it is applied
            // to every quota, including MaxDepth.
            readerQuotas.MaxStringContentLength = 2097152 * 10;
            readerQuotas.MaxArrayLength = 2097152 * 10;
            readerQuotas.MaxBytesPerRead = 2097152 * 10;
            readerQuotas.MaxDepth = 2097152 * 10;
            readerQuotas.MaxNameTableCharCount = 2097152 * 10;
            // Assigned through reflection by property name; if GetProperty found no such property
            // it would return null and this line would throw NullReferenceException.
            binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas, null);

            var factory = new System.ServiceModel.ChannelFactory<IAIT2ArtikelLightServiceCommand>(binding, address);
            // The behaviours are added before CreateChannel, because creating a channel opens the
            // factory and its contract description must not change after that.
            foreach (var item in factory.Endpoint.Contract.Operations)
            {
                item.Behaviors.Add(new HyperionFormatterOperationBehavior());
            }

            _remoteService = factory.CreateChannel();
            ((System.ServiceModel.IContextChannel) _remoteService).OperationTimeout = TimeSpan.FromMinutes(10);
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
                    // A faulted channel cannot be closed gracefully, so it is aborted; a failed
                    // graceful Close also falls back to Abort.
                    if (((System.ServiceModel.IContextChannel) _remoteService).State == System.ServiceModel.CommunicationState.Faulted)
                        ((System.ServiceModel.IContextChannel) _remoteService).Abort();
                    else
                        ((System.ServiceModel.IContextChannel) _remoteService).Close();
                }
                catch (Exception)
                {
                    ((System.ServiceModel.IContextChannel) _remoteService).Abort();
                }

                // Cleared in every case, so the next InitServiceClient or RemoteService access
                // builds a new channel.
                _remoteService = null;
            }
        }
    }

    public void Dispose()
    {
        // Only closes the channel; a later call through RemoteService would build a new one, so
        // the instance stays usable.
        Close();
    }
}
