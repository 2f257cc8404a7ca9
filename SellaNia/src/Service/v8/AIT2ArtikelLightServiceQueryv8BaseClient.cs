/*
 * Wraps a WCF channel to the v8 article query contract and turns transport errors and server
 * faults into the program's own exception types. Each public query runs in four steps: ask the
 * optional status holder to ensure a connection, fetch the channel through the locked
 * RemoteService getter (which rebuilds it if it is null), call the same operation, and return the
 * result unchanged. On most caught failures the method calls Close and then InitServiceClient
 * before throwing, so the next call always starts on a fresh channel. The channel in
 * _remoteService is shared by InitServiceClient, Close, Dispose and the getter, and all of them
 * guard it with _lock. The remote call itself runs outside that lock.
 */
using SellaNia.Exceptions;
using SellaNia.Services;
using SellaNia.Helper;
using VelviTix.Exceptions;
using VelviTix.Data;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Net;


using VelviTix.Service.v7;
using BDS.WCF.Serialization;




namespace SellaNia.Service.v8
{
	/// <summary>
    /// Client des Artikel-Query-Services: AIT2ArtikelLightServiceQueryv8.svc  
	/// </summary>
    public class AIT2ArtikelLightServiceQueryv8BaseClient :VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery, IDisposable
    {
        /// <summary>
        /// The live channel. It is null only between Close and the next InitServiceClient, and that
        /// null is what tells InitServiceClient to build a new one.
        /// </summary>
        private VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery _remoteService;
        /// <summary>
        /// Relative service path that is appended to _uri. The public constructors fix it to the v8
        /// article query path.
        /// </summary>
        private readonly string _serviceAddress;
        /// <summary>
        /// Base address prefix. It is joined to _serviceAddress by plain string concatenation, so
        /// it must carry its own trailing '/'.
        /// </summary>
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, each CommunicationException, WebException and TimeoutException is also passed
        /// to ServiceClientConfig.LostConnectionHandler before the mapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// Optional connectivity guard. While it is null, every call skips the EnsureConnected
        /// step.
        /// </summary>
        private IStatusHolder _statusHolder;
        /// <summary>
        /// Write-only. A value assigned at any time takes effect on the next call.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }            
        }




        /// <summary>Liefert das aktuelle Sortiment, das zum Verkauf verfügbar ist:</summary>
        /// <returns>Einzelne Verpackungseinheiten eines Artikels sind als separate Einträge enthalten!!!</returns>
        public List<AIT2ArtikelLightPocoV3> GetSortiment()
        {
            try
                {
                // The check sits inside the try. If EnsureConnected throws one of the caught
                // exception types, that exception is mapped and the channel reset just like a
                // remote failure.
                if (_statusHolder != null)
                    {
                    _statusHolder.EnsureConnected();
                    }



                // The getter holds _lock only while it fetches or rebuilds the channel. Concurrent
                // calls therefore share one channel instance and are not serialised by this class.
                return RemoteService.GetSortiment();
                }
            catch (FaultException ex)
                {
                // Undeclared server exceptions arrive as FaultException<ExceptionDetail>. For any
                // other fault the cast yields null, faultType stays null, and both name checks
                // below fail, so the fault takes the generic rethrow path.
                string faultType = (ex as FaultException<ExceptionDetail> )?.Detail?.Type;

                // Matches by exact full type name. Example: if the server raised
                // AIT2OfflineModusException, Detail.Type equals
                // typeof(AIT2OfflineModusException).FullName and the fault is rethrown as a local
                // AIT2OfflineModusException.
                if (faultType != null && faultType.Equals(typeof(AIT2OfflineModusException).FullName))
                    {
                    // Close must come first. InitServiceClient only builds when _remoteService is
                    // null, so without Close the old channel would simply be kept.
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                    }



                // A loss reported by the remote service is rethrown as
                // AIT2RemoteLostWCFRemoteException. This keeps it apart from a transport failure
                // on this client, which the CommunicationException branch throws as
                // AIT2LostWCFRemoteException.
                if (faultType != null && faultType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                    }



                Close();
                InitServiceClient();                
                // A bare throw rethrows the original FaultException with its stack trace intact,
                // after the channel has already been replaced.
                throw;
                }
            catch (ServerTooBusyException ex)
                {
                // ServerTooBusyException derives from CommunicationException, so this catch has to
                // stay above the CommunicationException catch. It is mapped to a configuration
                // exception with an empty message and never invokes the lost-connection handler.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
                }
            catch (CommunicationException ex)
                {
                // FaultException and ServerTooBusyException are also CommunicationExceptions, but
                // their earlier catches take them first. Only the remaining channel and transport
                // failures reach this branch.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    // The handler runs after the channel has been rebuilt and before the throw. If
                    // the handler itself throws, that exception replaces the
                    // AIT2LostWCFRemoteException.
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                // The message is empty, and the caught exception is kept as the inner exception.
                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (WebException ex)
                {
                // WebException is not a CommunicationException, so it needs its own branch. It
                // gets the same reset, handler call and mapping.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (TimeoutException ex)
                {
                // WCF raises this when a call runs past the channel's OperationTimeout, which
                // InitServiceClient sets to ten minutes.
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (System.Xml.XmlException ex)
                {
                // XML read failures are classed as configuration errors, like ServerTooBusy,
                // rather than as a lost connection, so the lost-connection handler is not called.
                Close();
                InitServiceClient();

                throw new AIT2DataServiceConfigurationException("", ex);
                }
            }




        /// <summary>
        /// Uses the same guard, call and error mapping as GetSortiment. A null result from the
        /// service is returned as is.
        /// </summary>
        public int? GetLagerstand(int artikelTypNr)
            {
            try
                {
                if (_statusHolder != null)
                    {
                    _statusHolder.EnsureConnected();
                    }



                // The artikelTypNr is forwarded without any local range or existence check.
                return RemoteService.GetLagerstand(artikelTypNr);
                }
            catch (FaultException ex)
                {
                // An undeclared fault whose type name matches neither check falls through to the
                // reset-and-rethrow at the end of this block.
                string faultType = (ex as FaultException<ExceptionDetail>)?.Detail?.Type;

                if (faultType != null && faultType.Equals(typeof(AIT2OfflineModusException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                    }



                if (faultType != null && faultType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                    }



                Close();
                InitServiceClient();                
                throw;
                }
            catch (ServerTooBusyException ex)
                {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
                }
            catch (CommunicationException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (WebException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (TimeoutException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (System.Xml.XmlException ex)
                {
                Close();
                InitServiceClient();

                throw new AIT2DataServiceConfigurationException("", ex);
                }
            }




        /// <summary>
        /// Same pattern again. The strichcode object is sent as given, including null, and the
        /// service's list is returned unchanged.
        /// </summary>
        public List<AIT2ArtikelLightPocoV3> FindByStrichcode(AIT2.Poco.Light.AIT2StrichcodeLightPoco strichcode)
            {
            try
                {
                if (_statusHolder != null)
                    {
                    _statusHolder.EnsureConnected();
                    }



                // Any validation of the strichcode happens on the service side. Its faults come
                // back through the catches below.
                return RemoteService.FindByStrichcode(strichcode);
                }
            catch (FaultException ex)
                {
                string faultType = (ex as FaultException<ExceptionDetail>)?.Detail?.Type;

                if (faultType != null && faultType.Equals(typeof(AIT2OfflineModusException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                    }



                if (faultType != null && faultType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                    }



                Close();
                InitServiceClient();                
                throw;
                }
            catch (ServerTooBusyException ex)
                {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
                }
            catch (CommunicationException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (WebException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (TimeoutException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (System.Xml.XmlException ex)
                {
                Close();
                InitServiceClient();

                throw new AIT2DataServiceConfigurationException("", ex);
                }
            }




        /// <summary>
        /// Returns the service's detailed stock record for one article type, with the same
        /// connection guard and exception mapping.
        /// </summary>
        public AIT2LagerstaendeLightPocoV2 GetDetailedLagerstand(int artikelTypNr)
        {
            try
                {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }



                return RemoteService.GetDetailedLagerstand(artikelTypNr);
                }
            catch (FaultException ex)
                {
                string faultType = (ex as FaultException<ExceptionDetail> )?.Detail?.Type;

                if (faultType != null && faultType.Equals(typeof(AIT2OfflineModusException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                    }



                if (faultType != null && faultType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                    }



                Close();
                InitServiceClient();                
                throw;
                }
            catch (ServerTooBusyException ex)
                {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
                }
            catch (CommunicationException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (WebException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (TimeoutException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (System.Xml.XmlException ex)
                {
                Close();
                InitServiceClient();

                throw new AIT2DataServiceConfigurationException("", ex);
                }
            }




        /// <summary>
        /// Fetches the whole assortment together with detailed stock in one call, with the same
        /// connection guard and exception mapping.
        /// </summary>
        public List<AIT2LagerstaendeLightPocoV2> GetSortimentWithDetailedLagerstand()
        {
            try
                {
                if (_statusHolder != null)
                    {
                    _statusHolder.EnsureConnected();
                    }



                return RemoteService.GetSortimentWithDetailedLagerstand();
                }
            catch (FaultException ex)
                {
                string faultType = (ex as FaultException<ExceptionDetail>)?.Detail?.Type;

                if (faultType != null && faultType.Equals(typeof(AIT2OfflineModusException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                    }



                if (faultType != null && faultType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                    }



                Close();
                InitServiceClient();                
                throw;
                }
            catch (ServerTooBusyException ex)
                {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
                }
            catch (CommunicationException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (WebException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (TimeoutException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (System.Xml.XmlException ex)
                {
                Close();
                InitServiceClient();

                throw new AIT2DataServiceConfigurationException("", ex);
                }
            }




        /// <summary>
        /// Unlike the other queries, this one also handles a declared fault type,
        /// AIT2NotSupportedInDSModeException.
        /// </summary>
        public List<LagerkorrekturGrundLightPocoV1> GetLagerkorrekturGruende()
        {
            try
                {
                if (_statusHolder != null)
                    {
                    _statusHolder.EnsureConnected();
                    }



                return RemoteService.GetLagerkorrekturGruende();
                }
            catch (FaultException<AIT2NotSupportedInDSModeException> ex)
                {
                // The server's exception object is thrown directly, without Close or
                // InitServiceClient, so the channel is kept. This catch must precede the plain
                // FaultException catch, because C# rejects a derived catch placed after its base.
                throw ex.Detail;
                }
            catch (FaultException ex)
                {
                string faultType = (ex as FaultException<ExceptionDetail>)?.Detail?.Type;

                if (faultType != null && faultType.Equals(typeof(AIT2OfflineModusException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                    }



                if (faultType != null && faultType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                    }



                Close();
                InitServiceClient();                
                // Faults other than the declared one and the two known type names reset the
                // channel and rethrow unchanged.
                throw;
                }
            catch (ServerTooBusyException ex)
                {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
                }
            catch (CommunicationException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (WebException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (TimeoutException ex)
                {
                Close();
                InitServiceClient();

                if (_useLostConnectionHandler)
                    {
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (System.Xml.XmlException ex)
                {
                Close();
                InitServiceClient();

                throw new AIT2DataServiceConfigurationException("", ex);
                }
            }








        /// <summary>
        /// Turns on both handler flags and targets the fixed v8 article query path.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv8BaseClient(string uri)
            : this(uri, true, true, "v8/IAIT2ArtikelLightServiceQuery")
            {
            }


        /// <summary>
        /// Lets callers switch off the lost-connection handler while keeping the same path.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2ArtikelLightServiceQuery")
            {
            }

        /// <summary>
        /// Guards every read and write of _remoteService. Monitor locks are re-entrant, so the
        /// getter can call InitServiceClient while already holding it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery RemoteService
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
        /// Protected so a derived client can target another path. It builds the first channel
        /// eagerly, which means construction already runs the binding and factory setup.
        /// </summary>
        protected AIT2ArtikelLightServiceQueryv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
            {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
            }




        /// <summary>
        /// Idempotent: it does nothing while a channel exists. Close and then this method is the
        /// reset sequence that every catch uses.
        /// </summary>
        internal void InitServiceClient()
            {
            lock (_lock)
                {
                if (_remoteService == null)
                    {
                    // Example: a uri "…/svc/" plus "v8/IAIT2ArtikelLightServiceQuery" gives
                    // "…/svc/v8/IAIT2ArtikelLightServiceQuery". If the uri lacks the trailing '/',
                    // "svc" and "v8" run together.
                    var endpoint = new EndpointAddress(_uri + _serviceAddress);
                    // 20971520 is 20 × 1024 × 1024 bytes. Replies larger than this are rejected by
                    // the binding.
                    var basicHttpBinding = new BasicHttpBinding
                        {
                        MaxReceivedMessageSize = 20971520
                        };

                    // Every reader quota gets the same 20971520 limit, including the nesting
                    // depth.
                    var quotas = new System.Xml.XmlDictionaryReaderQuotas
                        {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                        };
                    // The quotas are assigned through a reflection lookup of the public
                    // ReaderQuotas property. The property name is therefore resolved only at run
                    // time.
                    basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, quotas, null);



                    // A new factory is created for each rebuild, and it is referenced only
                    // locally.
                    ChannelFactory<VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery> factory = new ChannelFactory<VelviTix.Service.v8.IAIT2ArtikelLightServiceQuery>(basicHttpBinding, endpoint);

                    // Jeder Methode den hyperion-serializationm-behavior hinzufügen
                    foreach (var operationDescription in factory.Endpoint.Contract.Operations)
                        {
                        // These behaviors must be added before CreateChannel. Creating the first
                        // channel opens the factory, and its description is fixed from then on.
                        operationDescription.Behaviors.Add(new HyperionFormatterOperationBehavior());
                        }


                    // The returned proxy implements both the contract and IContextChannel, which
                    // is what makes the IContextChannel casts here and in Close valid.
                    _remoteService = factory.CreateChannel();

                    // Timeout auf einen Wert ungleich zu 00:01:00 ändern, damit diese in den Clients übernommen wird und nicht auf 1 Minute bleibt. 
                    // Exception ist sonst: System.TimeoutException 
                    ((System.ServiceModel.IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                    }
                }
            }


        /// <summary>
        /// Idempotent: with no channel it does nothing. It always leaves _remoteService null,
        /// whatever happens while closing.
        /// </summary>
        internal void Close()
            {
            lock (_lock)
                {
                if (_remoteService != null)
                    {
                    try
                        {
                        // Closing a faulted channel throws, so a faulted channel is aborted
                        // instead. Any error from a normal Close falls back to Abort.
                        if (((System.ServiceModel.IContextChannel)_remoteService).State == CommunicationState.Faulted)
                            {
                            ((System.ServiceModel.IContextChannel)_remoteService).Abort();
                            }
                        else
                            {
                            ((System.ServiceModel.IContextChannel)_remoteService).Close();
                            }

                        }
                    catch (Exception)
                        {
                        ((System.ServiceModel.IContextChannel)_remoteService).Abort();                        
                        }

                    // Nulling the field is what lets the following InitServiceClient, or the next
                    // RemoteService read, build a fresh channel.
                    _remoteService = null;
                    }
                }
        
            }



        /// <summary>
        /// Dispose only closes the channel. A later call still works, because RemoteService
        /// rebuilds the channel on demand.
        /// </summary>
        public void Dispose()
            {
            Close();
            }
        }
    }
