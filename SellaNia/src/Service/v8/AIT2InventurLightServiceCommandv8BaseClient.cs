/*
 * Wraps a WCF channel to the v8 inventory command contract and sends inventory submissions through
 * it, mapping transport errors and server faults to the program's own exceptions. One set of
 * public methods serves the v8, v7, v6, v5 and v3 contracts, and all calls go through the single
 * v8 channel. Each method checks the optional status holder, fetches the channel through the
 * locked RemoteService getter, and sends the submission. Declared typed faults are rethrown as the
 * server's own exception object with the channel left in place. Other failures close and rebuild
 * the channel before throwing, so the next call uses a new channel.
 */
using SellaNia.Exceptions;
using SellaNia.Services;
using SellaNia.Helper;
using VelviTix.Exceptions;
using VelviTix.Data;
using System;
using System.ServiceModel;
using System.Net;


using VelviTix.Service.v3;
using VelviTix.Service.v5;
using VelviTix.Service.v6;
using VelviTix.Service.v7;
using VelviTix.Service.v8;
using BDS.WCF.Serialization;




namespace SellaNia.Service.v8
{
	/// <summary>
    /// Client des Inventur-Command-Services: AIT2InventurLightServicev8.svc  
	/// </summary>
    public class AIT2InventurLightServiceCommandv8BaseClient :VelviTix.Service.v8.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v7.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v6.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v5.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v3.IAIT2InventurLightServiceCommand,
        IDisposable
    {
        /// <summary>
        /// The v8 channel. It is null only between Close and InitServiceClient, and both of those,
        /// like the getter, hold _lock while touching it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2InventurLightServiceCommand _remoteService;
        private readonly string _serviceAddress;
        /// <summary>
        /// Prefix that the service path is appended to by plain concatenation, so a trailing '/'
        /// belongs here.
        /// </summary>
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// When true, transport failures are also reported to
        /// ServiceClientConfig.LostConnectionHandler before the mapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        /// <summary>
        /// When null, submissions skip the EnsureConnected step.
        /// </summary>
        private IStatusHolder _statusHolder;
        internal IStatusHolder StatusHolder
        {
            set
            {
                _statusHolder = value;
            }            
        }




        /// <summary>Erfasst und verwaltet eine Inventur in der Datenbank</summary>
        /// <param name="liste">
        /// Liste der beteiligten Artikeltypen. 
        /// Nur Artikeltypen, für die mindestens ein AIT2LagerstandEintragPoco angegeben wird, werden berücksichtigt.
        /// Gleichzeitig müssen jeder einzelnen AIT2LagerstandEintragPoco die gleiche Inventurnummer. enthalten,
        /// das von der Client-Seite bestimmt werden muss. Falsche Angaben führen zu einer Exception-Behandlung auf Server-Seite.
        /// </param>
        public void SubmitPermInventurliste(PermInventurLightPocoV2 liste)
        {
            try
                {
                if (_statusHolder != null)
                {
                    // This runs inside the try, so a caught exception type from EnsureConnected is
                    // mapped and the channel reset like a remote failure.
                    _statusHolder.EnsureConnected();
                }



                 // The method returns nothing. Success means only that no exception came back from
                 // the service.
                 RemoteService.SubmitPermInventurliste(liste);
                }
            catch (FaultException<AIT2ElementNotFoundException> ex)
                {
                // A declared fault's Detail is the server-side exception itself, and it is thrown
                // here as is. The channel is not reset, so the next call reuses it.
                throw ex.Detail;
                }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> ex)
                {
                throw ex.Detail;
                }
            catch (FaultException<ArgumentException> ex)
                {
                // ArgumentException and FormatException arrive as declared faults too and surface
                // to the caller with their original types.
                throw ex.Detail;
                }
            catch (FaultException<FormatException> ex)
                {
                throw ex.Detail;
                }
            catch (FaultException ex)
                {
                // For faults that match none of the typed catches above, the ExceptionDetail type
                // name decides the mapping. A null name goes straight to the generic rethrow.
                string faultType = (ex as FaultException<ExceptionDetail> )?.Detail?.Type;

                if (faultType != null && faultType.Equals(typeof(AIT2OfflineModusException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", ex);
                    }



                // A loss reported inside the remote service becomes
                // AIT2RemoteLostWCFRemoteException, which is distinct from this client's own
                // transport failure below.
                if (faultType != null && faultType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                    {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", ex);
                    }



                Close();
                InitServiceClient();                
                // The bare throw keeps the original fault and its stack trace after the channel
                // has been replaced.
                throw;
                }
            catch (ServerTooBusyException ex)
                {
                // This catch precedes the CommunicationException catch because
                // ServerTooBusyException derives from it. It is treated as a configuration error,
                // and the handler is not called.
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
                    // The handler runs after the rebuild and before the throw. An exception from
                    // the handler replaces the mapped one.
                    ServiceClientConfig.LostConnectionHandler(ex);
                    }

                throw new AIT2LostWCFRemoteException("", ex);
                }
            catch (WebException ex)
                {
                // WebException is outside the CommunicationException hierarchy, so it is caught on
                // its own and gets the same treatment.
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
                // This is hit when a submission runs past the ten-minute OperationTimeout set in
                // InitServiceClient.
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
                // An XML read failure maps to a configuration exception without any
                // lost-connection reporting.
                Close();
                InitServiceClient();

                throw new AIT2DataServiceConfigurationException("", ex);
                }
            }




        /// <summary>Erfasst und verwaltet eine Inventur in der Datenbank</summary>
        /// <param name="inventur">
        /// Inventurcontainer, das die Liste der beteiligten Artikeltypen und die Fremdschlüssel zur Inventurnummer, zum Inventurtyp und zum Benutzer enthält.
        /// Gleiche Lagerstände für den gleichen Artikeltyp werden zusammengelegt und es werden auch nur beteiligte Artikeltypen mit positiven Summen 
        /// dort eingetragen. Dadurch wird auch der Server entlastet. Wird ein erneuter Commit auf den gleichen Artikeltyp durchgeführt, weil Warenfluss stattfand,
        /// werden die entsprechenden Buchungen erneut addiert.
        /// </param>
        public void SubmitStichtagsinventurliste(InventurLightPocoV1 inventur)
        {
            try
                {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }



                 // Same flow as SubmitPermInventurliste, but this method declares no
                 // AIT2ElementNotFoundException catch.
                 RemoteService.SubmitStichtagsinventurliste(inventur);
                }
            catch (FaultException<AIT2CouldNotWriteToDataStoreException> ex)
                {
                throw ex.Detail;
                }
            catch (FaultException<ArgumentException> ex)
                {
                throw ex.Detail;
                }
            catch (FaultException<FormatException> ex)
                {
                throw ex.Detail;
                }
            catch (FaultException ex)
                {
                // A FaultException<AIT2ElementNotFoundException> from this operation lands here.
                // Its cast is null, so it resets the channel and is rethrown unchanged instead of
                // surfacing as its Detail.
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
                // Unknown faults reset the channel and propagate unchanged.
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
        /// Enables both handler flags and targets the fixed v8 inventory command path.
        /// </summary>
        public AIT2InventurLightServiceCommandv8BaseClient(string uri)
            : this(uri, true, true, "v8/IAIT2InventurLightServiceCommand")
            {
            }


        /// <summary>
        /// Lets callers switch off lost-connection reporting while keeping the same path.
        /// </summary>
        public AIT2InventurLightServiceCommandv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v8/IAIT2InventurLightServiceCommand")
            {
            }

        /// <summary>
        /// Guards _remoteService across the getter, InitServiceClient and Close. It is re-entrant,
        /// so the getter can rebuild the channel while holding it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v8.IAIT2InventurLightServiceCommand RemoteService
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
        /// Protected so a derived client can use another path. The first channel is built during
        /// construction.
        /// </summary>
        protected AIT2InventurLightServiceCommandv8BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
            {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
            }




        /// <summary>
        /// Does nothing while a channel exists, so calling Close and then this method is the full
        /// reset sequence.
        /// </summary>
        internal void InitServiceClient()
            {
            lock (_lock)
                {
                if (_remoteService == null)
                    {
                    // For example, a uri ending in "/" plus "v8/IAIT2InventurLightServiceCommand"
                    // yields the full service address. Without that '/', the two parts run
                    // together.
                    var endpoint = new EndpointAddress(_uri + _serviceAddress);
                    var basicHttpBinding = new BasicHttpBinding
                        {
                        MaxReceivedMessageSize = 20971520
                        };

                    var quotas = new System.Xml.XmlDictionaryReaderQuotas
                        {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                        };
                    // The 20971520 reader quotas (20 × 1024 × 1024) are set via reflection, so the
                    // property name is resolved only at run time.
                    basicHttpBinding.GetType().GetProperty("ReaderQuotas").SetValue(basicHttpBinding, quotas, null);



                    ChannelFactory<VelviTix.Service.v8.IAIT2InventurLightServiceCommand> factory = new ChannelFactory<VelviTix.Service.v8.IAIT2InventurLightServiceCommand>(basicHttpBinding, endpoint);

                    // Jeder Methode den hyperion-serializationm-behavior hinzufügen
                    foreach (var operationDescription in factory.Endpoint.Contract.Operations)
                        {
                        // These must be attached before CreateChannel opens the factory and fixes
                        // its description.
                        operationDescription.Behaviors.Add(new HyperionFormatterOperationBehavior());
                        }


                    _remoteService = factory.CreateChannel();

                    // Timeout auf einen Wert ungleich zu 00:01:00 ändern, damit diese in den Clients übernommen wird und nicht auf 1 Minute bleibt. 
                    // Exception ist sonst: System.TimeoutException 
                    ((System.ServiceModel.IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                    }
                }
            }


        /// <summary>
        /// Abort is used when the channel is faulted or when Close throws. Either way the field
        /// ends up null.
        /// </summary>
        internal void Close()
            {
            lock (_lock)
                {
                if (_remoteService != null)
                    {
                    try
                        {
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

                    // This null is what makes the next RemoteService read build a new channel.
                    _remoteService = null;
                    }
                }
        
            }



        /// <summary>
        /// This only closes the channel. The object stays usable, because RemoteService rebuilds
        /// the channel on the next call.
        /// </summary>
        public void Dispose()
            {
            Close();
            }
        }
    }
