/*
 * Forwards the six query operations to a remote service over a WCF channel and returns their
 * results unchanged, converting failures into the program's exception types. All operations share
 * one channel field and one lock. RemoteService is the only path the operations use to reach the
 * channel; it calls InitServiceClient under the lock, so a channel torn down by a failed call is
 * recreated on the next access. Every error branch except the typed fault in
 * GetLagerkorrekturGruende first calls Close and then InitServiceClient, which leaves a new
 * channel in place before the exception is thrown. The optional status holder is asked to ensure a
 * connection before each remote call, and Dispose only closes the current channel.
 */
using VelviTix.Service.v6;
using System;
using System.ServiceModel;
using System.Xml;
using VelviTix.Data;
using System.Net;
using System.Collections.Generic;
using AIT2.Poco.Light;
using SellaNia.Services;
using SellaNia.Exceptions;
using VelviTix.Exceptions;
using SellaNia.Helper;

// ReSharper disable once CheckNamespace
namespace SellaNia.Service.v6
{
    /// <summary>
    /// Stands in for the remote query contract, so callers can switch between this client and a raw
    /// channel without changing their calls.
    /// </summary>
    public class AIT2ArtikelLightServiceQueryv6BaseClient : IAIT2ArtikelLightServiceQuery, IDisposable
    {
        #region Service Client

        /// <summary>
        /// Holds the single channel all six operations share; null between a Close and the next
        /// InitServiceClient.
        /// </summary>
        private IAIT2ArtikelLightServiceQuery _remoteService;

        private readonly string _serviceAddress;
        /// <summary>
        /// Base address given by the caller; InitServiceClient appends _serviceAddress to it to
        /// form the endpoint.
        /// </summary>
        private readonly string _uri;

        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Read only in the communication, web and timeout catches; it decides whether
        /// ServiceClientConfig.LostConnectionHandler is called before the wrapper exception is
        /// thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;

        private IStatusHolder _statusHolder;

        /// <summary>
        /// Set from inside the assembly after construction; until then no EnsureConnected call is
        /// made.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }

        #endregion

        #region Proxy Operations

        /// <summary>
        /// Returns the remote list as deserialized. This method has no typed fault catches, so
        /// every fault goes through the Detail.Type check below.
        /// </summary>
        public List<AIT2ArtikelLightPocoV2> GetSortiment()
        {
            // ReSharper disable RedundantNameQualifier
            try
            {
                // Inside the try on purpose: a WebException or TimeoutException from
                // EnsureConnected is translated like one from the remote call.
                if (_statusHolder != null) _statusHolder.EnsureConnected();

                // The RemoteService getter takes the lock and creates a channel if none exists, so
                // this line also works after an earlier failure or after Dispose.
                return RemoteService.GetSortiment();
            }
            catch (FaultException faultException)
            {
                // Only FaultException<ExceptionDetail> carries the server exception's type name;
                // other faults make this null, so the if blocks are skipped.
                var faultExceptionWithException = faultException as FaultException<ExceptionDetail>;

                var type = faultExceptionWithException?.Detail?.Type;
                // Example: if the server threw AIT2OfflineModusException without declaring it,
                // type holds that class's full name, this branch resets the channel, and the
                // caller gets a new AIT2OfflineModusException wrapping the fault.
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", faultException);
                }
                // A lost-connection exception raised on the server side is reported as
                // AIT2RemoteLostWCFRemoteException, kept apart from AIT2LostWCFRemoteException,
                // which is thrown further down when this client's own link fails.
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }
                // Unrecognized faults are passed on unchanged, but only after the channel has been
                // replaced.
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException serverTooBusyException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, serverTooBusyException);
            }
            catch (CommunicationException communicationException)
            {
                Close();
                InitServiceClient();
                // The handler runs after the reset and before the throw; whatever it does, the
                // caller still receives the wrapper unless the handler itself throws.
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(communicationException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, communicationException);
            }
            catch (WebException webException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, webException);
            }
            catch (TimeoutException timeoutException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(timeoutException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, timeoutException);
            }
            catch (XmlException xmlException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, xmlException);
            }
            // ReSharper restore RedundantNameQualifier
        }

        /// <summary>
        /// Passes through the nullable stock value for one article type number; a null from the
        /// service reaches the caller as null, not as an exception.
        /// </summary>
        public int? GetLagerstand(int artikelTypNr)
        {
            // ReSharper disable RedundantNameQualifier
            try
            {
                // The connection check comes before the channel is taken from RemoteService, so a
                // failing check throws before any call is made on the channel.
                if (_statusHolder != null) _statusHolder.EnsureConnected();

                return RemoteService.GetLagerstand(artikelTypNr);
            }
            catch (FaultException faultException)
            {
                var faultExceptionWithException = faultException as FaultException<ExceptionDetail>;

                // Detail.Type is the full type name string from ExceptionDetail, compared by exact
                // ordinal string equality.
                var type = faultExceptionWithException?.Detail?.Type;
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", faultException);
                }
                // Checked after the offline case; the two names differ, so at most one of these
                // branches matches.
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }
                // Both named cases fall through to here when type is null or any other name.
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException serverTooBusyException)
            {
                // A busy server is reported as AIT2DataServiceConfigurationException with an empty
                // message; the original exception is kept as the inner exception.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, serverTooBusyException);
            }
            catch (CommunicationException communicationException)
            {
                // Close aborts a faulted channel rather than closing it, so this reset does not
                // throw on a broken link.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(communicationException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, communicationException);
            }
            catch (WebException webException)
            {
                // The empty message relies on the inner exception to describe the failure.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, webException);
            }
            catch (TimeoutException timeoutException)
            {
                // Reset first so that the next call does not reuse a channel that timed out.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(timeoutException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, timeoutException);
            }
            catch (XmlException xmlException)
            {
                // Same configuration translation as for a busy server.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, xmlException);
            }
            // ReSharper restore RedundantNameQualifier
        }

        /// <summary>
        /// Looks up articles by a barcode object passed through as is; the result list is returned
        /// as received.
        /// </summary>
        public List<AIT2ArtikelLightPocoV2> FindByStrichcode(AIT2StrichcodeLightPoco strichcode)
        {
            // ReSharper disable RedundantNameQualifier
            try
            {
                // Skipped entirely when no status holder has been set.
                if (_statusHolder != null) _statusHolder.EnsureConnected();

                // A result of null or an empty list passes through; only exceptions are changed.
                return RemoteService.FindByStrichcode(strichcode);
            }
            catch (FaultException faultException)
            {
                // The cast and the ?. chain leave type null for faults without a detail, so no
                // NullReferenceException comes from this check.
                var faultExceptionWithException = faultException as FaultException<ExceptionDetail>;

                var type = faultExceptionWithException?.Detail?.Type;
                // A match leads to a new exception with a fixed message and the original fault as
                // inner exception.
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", faultException);
                }
                // Same reset and throw as the offline branch, but with the remote-lost wrapper
                // type.
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }
                // The stack trace of the fault starts again at this throw, because it throws the
                // caught variable.
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException serverTooBusyException)
            {
                // No lost-connection handler here, even when _useLostConnectionHandler is true.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, serverTooBusyException);
            }
            catch (CommunicationException communicationException)
            {
                // Close then InitServiceClient leaves a new channel in place before the exception
                // leaves the method.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(communicationException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, communicationException);
            }
            catch (WebException webException)
            {
                // Handled the same way as a CommunicationException: reset, optional handler, then
                // AIT2LostWCFRemoteException.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, webException);
            }
            catch (TimeoutException timeoutException)
            {
                // The TimeoutException becomes the inner exception of the lost-connection wrapper.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(timeoutException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, timeoutException);
            }
            catch (XmlException xmlException)
            {
                // Example: a cut-off response body fails XML parsing, the channel is replaced, and
                // the caller sees AIT2DataServiceConfigurationException.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, xmlException);
            }
            // ReSharper restore RedundantNameQualifier
        }

        /// <summary>
        /// Returns the detailed stock object for one article type number as the service produced
        /// it.
        /// </summary>
        public AIT2LagerstaendeLightPocoV1 GetDetailedLagerstand(int artikelTypNr)
        {
            // ReSharper disable RedundantNameQualifier
            try
            {
                // Same pre-call connection check as the other operations.
                if (_statusHolder != null) _statusHolder.EnsureConnected();

                // The getter rebuilds the channel if another thread's failed call has just set it
                // to null.
                return RemoteService.GetDetailedLagerstand(artikelTypNr);
            }
            catch (FaultException faultException)
            {
                // Faults from undeclared server exceptions arrive as
                // FaultException<ExceptionDetail>, which this cast picks out.
                var faultExceptionWithException = faultException as FaultException<ExceptionDetail>;

                var type = faultExceptionWithException?.Detail?.Type;
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", faultException);
                }
                // Only these two server exception names get their own wrapper type; any other name
                // is rethrown as is after the reset.
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException serverTooBusyException)
            {
                // Translation matches GetSortiment.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, serverTooBusyException);
            }
            catch (CommunicationException communicationException)
            {
                // Lost-connection path: reset, optional handler, then wrapper.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(communicationException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, communicationException);
            }
            catch (WebException webException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, webException);
            }
            catch (TimeoutException timeoutException)
            {
                // Same timeout handling as the other queries.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(timeoutException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, timeoutException);
            }
            catch (XmlException xmlException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, xmlException);
            }
            // ReSharper restore RedundantNameQualifier
        }

        /// <summary>
        /// Returns detailed stock entries for the whole range in one call; large replies are
        /// bounded by the 20 MB message size set in InitServiceClient.
        /// </summary>
        public List<AIT2LagerstaendeLightPocoV1> GetSortimentWithDetailedLagerstand()
        {
            // ReSharper disable RedundantNameQualifier
            try
            {
                // Runs on every call; no result is cached between calls.
                if (_statusHolder != null) _statusHolder.EnsureConnected();

                // A reply larger than MaxReceivedMessageSize fails as a CommunicationException and
                // takes the lost-connection path below.
                return RemoteService.GetSortimentWithDetailedLagerstand();
            }
            catch (FaultException faultException)
            {
                // Same fault inspection as the other query operations.
                var faultExceptionWithException = faultException as FaultException<ExceptionDetail>;

                var type = faultExceptionWithException?.Detail?.Type;
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", faultException);
                }
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }
                // Unmatched faults keep their original type after the channel reset.
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException serverTooBusyException)
            {
                // Configuration translation, no handler call.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, serverTooBusyException);
            }
            catch (CommunicationException communicationException)
            {
                // Reset before the optional handler.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(communicationException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, communicationException);
            }
            catch (WebException webException)
            {
                // Web failures take the lost-connection path.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, webException);
            }
            catch (TimeoutException timeoutException)
            {
                // A long transfer of the full range can reach the ten-minute timeout and end up
                // here.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(timeoutException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, timeoutException);
            }
            catch (XmlException xmlException)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, xmlException);
            }
            // ReSharper restore RedundantNameQualifier
        }

        /// <summary>
        /// Only query operation with a typed fault catch; that catch sits above catch
        /// (FaultException) because C# requires the derived type first.
        /// </summary>
        public List<LagerkorrekturGrundLightPocoV1> GetLagerkorrekturGruende()
        {
            // ReSharper disable RedundantNameQualifier
            try
            {
                // Same guard as in the other operations.
                if (_statusHolder != null) _statusHolder.EnsureConnected();

                return RemoteService.GetLagerkorrekturGruende();
            }
            catch (FaultException<VelviTix.Exceptions.AIT2NotSupportedInDSModeException> aIT2NotSupportedInDsModeException)
            {
                // The declared fault's Detail is the exception object itself and is thrown as is;
                // unlike the other branches, the channel is left in place.
                throw aIT2NotSupportedInDsModeException.Detail;
            }
            catch (FaultException faultException)
            {
                // Reached for any fault other than the declared AIT2NotSupportedInDSModeException
                // one.
                var faultExceptionWithException = faultException as FaultException<ExceptionDetail>;

                var type = faultExceptionWithException?.Detail?.Type;
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2OfflineModusException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new VelviTix.Exceptions.AIT2OfflineModusException("Operation is Offline.", faultException);
                }
                if ((type != null) && (type.Equals(typeof(VelviTix.Exceptions.AIT2LostWCFRemoteException).FullName)))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", faultException);
                }
                // Reset and rethrow for unrecognized faults.
                Close();
                InitServiceClient();
                throw faultException;
            }
            catch (ServerTooBusyException serverTooBusyException)
            {
                // Busy server becomes a configuration exception.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, serverTooBusyException);
            }
            catch (CommunicationException communicationException)
            {
                // Lost-connection handling as in the other methods.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(communicationException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, communicationException);
            }
            catch (WebException webException)
            {
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(webException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, webException);
            }
            catch (TimeoutException timeoutException)
            {
                // Timeout handled as a lost connection.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(timeoutException);
                }
                throw new VelviTix.Exceptions.AIT2LostWCFRemoteException(string.Empty, timeoutException);
            }
            catch (XmlException xmlException)
            {
                // Unreadable XML becomes a configuration exception.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException(string.Empty, xmlException);
            }
            // ReSharper restore RedundantNameQualifier
        }

        /// <summary>
        /// Single-argument form: both handler flags set to true and the default query service path
        /// appended to uri.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv6BaseClient(string uri)
            : this(uri, true, true, "v6/IAIT2ArtikelLightServiceQuery")
        {
        }

        /// <summary>
        /// Lets the caller choose the two handler flags while keeping the default service path.
        /// </summary>
        public AIT2ArtikelLightServiceQueryv6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler)
            : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v6/IAIT2ArtikelLightServiceQuery")
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Single lock object for the channel; RemoteService, InitServiceClient and Close all take
        /// it, so one thread cannot close the channel while another is replacing it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private IAIT2ArtikelLightServiceQuery RemoteService
        {
            // Holding the lock across InitServiceClient and the read means the returned reference
            // is the one just checked or built; the remote call itself runs outside the lock.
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
        /// Protected so that derived clients can point at a different service path; the channel is
        /// built before the constructor returns.
        /// </summary>
        protected AIT2ArtikelLightServiceQueryv6BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }

        /// <summary>
        /// Safe to call again: an existing channel is kept, so the calls after Close in each catch
        /// only build a new one when Close has cleared the field.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                // Service Client initialisieren
                if (_remoteService == null)
                {
                    // Example: a _uri ending in a slash plus "v6/IAIT2ArtikelLightServiceQuery"
                    // forms the endpoint; without the trailing slash the last path segment of _uri
                    // and the service name run together.
                    var adress = new EndpointAddress(_uri + _serviceAddress.ToString());
                    // 20971520 = 20 × 1024 × 1024 bytes; the reader quotas below reuse the same
                    // number for every limit.
                    var bind = new BasicHttpBinding { MaxReceivedMessageSize = 20971520 }; //20 Meg
                    var readerQuotas = new XmlDictionaryReaderQuotas();
                    readerQuotas.MaxStringContentLength = 20971520;
                    readerQuotas.MaxArrayLength = 20971520;
                    readerQuotas.MaxBytesPerRead = 20971520;
                    readerQuotas.MaxDepth = 20971520;
                    readerQuotas.MaxNameTableCharCount = 20971520;
                    // Sets the binding's ReaderQuotas property by reflection to the quota object
                    // built above.
                    bind.GetType().GetProperty("ReaderQuotas").SetValue(bind, readerQuotas, null); //http://social.msdn.microsoft.com/Forums/en-US/wcf/thread/106dc281-bac8-42ae-ba88-7cc6ca78b488

                    // A new factory is created for each rebuild; the channel below comes from it.
                    var cf = new ChannelFactory<IAIT2ArtikelLightServiceQuery>(bind, adress);
                    foreach (var op in cf.Endpoint.Contract.Operations)
                    {
                        // Attached to every operation in the contract; it has to happen before
                        // CreateChannel, because that call opens the factory and fixes its
                        // description.
                        op.Behaviors.Add(new BDS.WCF.Serialization.HyperionFormatterOperationBehavior());
                    }

                    // The channel is stored before its timeout is set, but both happen inside the
                    // lock, so no other thread sees it without the timeout.
                    _remoteService = cf.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new TimeSpan(0, 10, 0);
                }
            }
        }

        /// <summary>
        /// Used both by Dispose and by every error branch that resets the channel; it does nothing
        /// when no channel exists.
        /// </summary>
        internal void Close()
        {
            lock (_lock)
            {
                if (_remoteService != null)
                {
                    try
                    {
                        // Calling Close on a faulted channel throws, so such a channel is aborted
                        // directly.
                        if (((IContextChannel)_remoteService).State == CommunicationState.Faulted)
                        {
                            ((IContextChannel)_remoteService).Abort();
                        }
                        else
                        {
                            ((IContextChannel)_remoteService).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((IContextChannel)_remoteService).Abort();
                    }
                    // Cleared in all cases, so a channel that failed to close is never reused.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only closes the channel; a later call on this object opens a new one through
        /// RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion
    }

}
