/*
 * Keeps one WCF channel to a remote query endpoint and exposes FindByStrichcode, GetSortiment and
 * GetLagerstand. Each method calls the channel cast to the older contract interface (v2 or v1) and
 * returns the channel's result unchanged. All three share the same failure handling: faults and
 * transport errors close the channel, build a new one, and throw an application exception.
 * InitServiceClient creates the channel from the uri and service path under _lock, and the
 * RemoteService getter calls it so that a cleared channel is rebuilt before use. Close, also
 * called by Dispose, tears the channel down and clears the field.
 */
using AIT2.Poco.Light;
using SellaNia.Configuration;
using SellaNia.Exceptions;
using SellaNia.Helper;
using SellaNia.Services;
using VelviTix.Exceptions;
using VelviTix.Service.v4;
using BDS.WCF.Serialization;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace SellaNia.Service.v4
{
    public class AIT2ArtikelLightServiceQueryv4BaseClient : VelviTix.Service.v4.IAIT2ArtikelLightServiceQuery, VelviTix.Service.v3.IAIT2ArtikelLightServiceQuery, VelviTix.Service.v2.IAIT2ArtikelLightServiceQuery, VelviTix.Service.v1.IAIT2ArtikelLightServiceQuery, IDisposable
    {
        /// <summary>
        /// Null before InitServiceClient and after Close. It is assigned and cleared only while
        /// _lock is held.
        /// </summary>
        private VelviTix.Service.v4.IAIT2ArtikelLightServiceQuery _remoteService;
        private readonly string _serviceAddress;
        private readonly string _uri;
        private readonly bool _useClientCreationErrorHandler;
        /// <summary>
        /// Decides whether ServiceClientConfig.LostConnectionHandler is told about communication,
        /// web and timeout failures before the wrapped exception is thrown.
        /// </summary>
        private readonly bool _useLostConnectionHandler;
        /// <summary>
        /// Optional pre-call hook. While it is null, every method goes straight to the channel.
        /// </summary>
        private IStatusHolder _statusHolder;

        /// <summary>
        /// Forwards one strichcode object to the service and returns the list it answers with.
        /// Failures never return a value; they end in one of the throws below.
        /// </summary>
        public List<AIT2ArtikelLightPoco> FindByStrichcode(AIT2StrichcodeLightPoco strichcode)
        {
            try
            {
                // This runs inside the try, so an exception of a caught type from EnsureConnected
                // is mapped and also resets the channel.
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                // The v4 channel is cast to the v2 interface for this call. An
                // InvalidCastException is not among the caught types and would reach the caller
                // without a channel reset.
                return ((VelviTix.Service.v2.IAIT2ArtikelLightServiceQuery)RemoteService).FindByStrichcode(strichcode);
            }
            catch (FaultException f)
            {
                // The type name exists only for FaultException<ExceptionDetail> with a non-null
                // detail. For a detail of type System.InvalidOperationException, neither check
                // below matches and control reaches the generic reset and rethrow.
                string FaultExceptionType = ((f as FaultException<ExceptionDetail>)?.Detail)?.Type;
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                // A server-side lost connection becomes AIT2RemoteLostWCFRemoteException, unlike
                // local transport failures, which become AIT2LostWCFRemoteException.
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }

                // Any other fault still discards the channel, and the original fault object is
                // then rethrown.
                Close();
                InitServiceClient();
                throw f;
            }
            catch (ServerTooBusyException ex)
            {
                // This handler must precede the CommunicationException catch because
                // ServerTooBusyException derives from it. It maps to a configuration exception
                // with an empty message.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // FaultException is also a CommunicationException, so only the earlier catch keeps
                // server faults out of this lost-connection path.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    // The handler runs after the new channel is built. If it throws, its exception
                    // replaces the AIT2LostWCFRemoteException below.
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (WebException ex)
            {
                // WebException is not a CommunicationException, so it needs its own handler, which
                // mirrors the one above.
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
            catch (XmlException ex)
            {
                // An XmlException means a reply could not be parsed. The channel is reset and the
                // failure is reported as configuration-related.
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }
        /// <summary>
        /// Takes no arguments and returns the list produced by the v1 view of the channel.
        /// </summary>
        public List<AIT2ArtikelLightPoco> GetSortiment()
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                // The v4 channel is cast to the v1 interface, which is the one this call goes
                // through.
                return ((VelviTix.Service.v1.IAIT2ArtikelLightServiceQuery)RemoteService).GetSortiment();
            }
            catch (FaultException f)
            {
                // Same fault triage as FindByStrichcode: offline, server-side lost connection, or
                // anything else rethrown after a reset.
                string FaultExceptionType = ((f as FaultException<ExceptionDetail>)?.Detail)?.Type;
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }

                Close();
                InitServiceClient();
                throw f;
            }
            catch (ServerTooBusyException ex)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
            catch (CommunicationException ex)
            {
                // Every transport failure discards the channel, so the next call to any method of
                // this object gets a new channel.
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
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }
        /// <summary>
        /// Returns the nullable int from the v1 channel call unchanged, with no check for null.
        /// </summary>
        public int? GetLagerstand(int artikelTypNr)
        {
            try
            {
                if (_statusHolder != null)
                {
                    _statusHolder.EnsureConnected();
                }
                // artikelTypNr is passed through as given; no range check is made here.
                return ((VelviTix.Service.v1.IAIT2ArtikelLightServiceQuery)RemoteService).GetLagerstand(artikelTypNr);
            }
            catch (FaultException f)
            {
                // A fault without an ExceptionDetail, or with an unmatched type, falls through
                // both checks to the final reset and rethrow.
                string FaultExceptionType = ((f as FaultException<ExceptionDetail>)?.Detail)?.Type;
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2OfflineModusException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2OfflineModusException("Operation is Offline.", f);
                }
                if (FaultExceptionType != null && FaultExceptionType.Equals(typeof(AIT2LostWCFRemoteException).FullName))
                {
                    Close();
                    InitServiceClient();
                    throw new AIT2RemoteLostWCFRemoteException("Im Remotedataservice ist eine AIT2LostWCFRemoteException aufgetreten.", f);
                }

                Close();
                InitServiceClient();
                throw f;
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
                // A call running past the 10-minute OperationTimeout set in InitServiceClient
                // lands here.
                Close();
                InitServiceClient();
                if (_useLostConnectionHandler)
                {
                    ServiceClientConfig.LostConnectionHandler(ex);
                }
                throw new AIT2LostWCFRemoteException("", ex);
            }
            catch (XmlException ex)
            {
                Close();
                InitServiceClient();
                // The empty message leaves the inner XmlException as the only description of the
                // problem.
                throw new AIT2DataServiceConfigurationException("", ex);
            }
        }

        #region Constructors

        /// <summary>
        /// basic constructor
        /// </summary>
        /// <param name="uri">host address. use the <see cref="AIT2RemoteDataServicesConfigurator"/> class.</param>
        public AIT2ArtikelLightServiceQueryv4BaseClient(string uri) : this(uri, true, true, "v4/IAIT2ArtikelLightServiceQuery") { }

        /// <summary>
        /// Constructor that is able to change beahviour of client regarding to errorhandling.
        /// </summary>
        /// <param name="uri">host address. use the <see cref="AIT2RemoteDataServicesConfigurator"/> class.</param>
        /// <param name="useClientCreationErrorHandler">Use own error handler on client creation</param>
        /// <param name="useLostConnectionHandler">Use own error handler if connection to service was lost.</param>
        public AIT2ArtikelLightServiceQueryv4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler) : this(uri, useClientCreationErrorHandler, useLostConnectionHandler, "v4/IAIT2ArtikelLightServiceQuery") { }
        #endregion

        /// <summary>
        /// Serialises building, reading and clearing of _remoteService across threads. The getter
        /// holds it while InitServiceClient takes it again on the same thread, which a C# lock
        /// allows.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The channel, read under the lock and rebuilt first when a failed call on another thread
        /// has just closed it.
        /// </summary>
        private VelviTix.Service.v4.IAIT2ArtikelLightServiceQuery RemoteService
        {
            get
            {
                lock (_lock)
                {
                    // This does nothing when a channel exists and builds one when Close has
                    // cleared it.
                    InitServiceClient();
                    return _remoteService;
                }
            }
        }
        #region basic

        /// <summary>
        /// Stores both handler flags and the path, then builds the first channel immediately. The
        /// public constructors pass "v4/IAIT2ArtikelLightServiceQuery" as the path.
        /// </summary>
        protected AIT2ArtikelLightServiceQueryv4BaseClient(string uri, bool useClientCreationErrorHandler, bool useLostConnectionHandler, string serviceAddress)
        {
            _useClientCreationErrorHandler = useClientCreationErrorHandler;
            _useLostConnectionHandler = useLostConnectionHandler;
            _uri = uri;
            _serviceAddress = serviceAddress;
            InitServiceClient();
        }
        #endregion
        /// <summary>
        /// Write-only. Assigning null switches the pre-call EnsureConnected check off.
        /// </summary>
        internal IStatusHolder StatusHolder
        {
            set { _statusHolder = value; }
        }
        /// <summary>
        /// Builds the channel only when none exists, so repeated calls are cheap and never replace
        /// a live channel.
        /// </summary>
        internal void InitServiceClient()
        {
            lock (_lock)
            {
                if (_remoteService == null)
                {
                    // The uri and path are joined without a separator. A uri ending in "/" yields
                    // ".../v4/IAIT2ArtikelLightServiceQuery", while one without it merges the last
                    // segment with "v4".
                    var remoteAddress = new EndpointAddress(_uri + _serviceAddress);
                    var basic = new BasicHttpBinding();
                    // 20 × 1024 × 1024 = 20971520 bytes is the largest reply this binding will
                    // accept.
                    basic.MaxReceivedMessageSize = 20971520;
                    XmlDictionaryReaderQuotas NewQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxStringContentLength = 20971520,
                        MaxArrayLength = 20971520,
                        MaxBytesPerRead = 20971520,
                        MaxDepth = 20971520,
                        MaxNameTableCharCount = 20971520
                    };
                    // The quotas are set through reflection. GetProperty returning null, if the
                    // property were missing, would throw NullReferenceException here.
                    basic.GetType().GetProperty("ReaderQuotas").SetValue(basic, NewQuotas, null);
                    var factory = new ChannelFactory<VelviTix.Service.v4.IAIT2ArtikelLightServiceQuery>(basic, remoteAddress);
                    // Every contract operation gets the formatter behavior before CreateChannel
                    // opens the factory.
                    foreach (OperationDescription op in factory.Endpoint.Contract.Operations)
                    {
                        op.Behaviors.Add(new HyperionFormatterOperationBehavior());
                    }
                    // The channel gets a 10-minute OperationTimeout per call. The factory itself
                    // is not kept; only the channel is stored.
                    _remoteService = factory.CreateChannel();
                    ((IContextChannel)_remoteService).OperationTimeout = new System.TimeSpan(0, 10, 0);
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
                        // A faulted channel is aborted because Close would throw on it. Any
                        // exception from a graceful Close also ends in Abort.
                        if (((ICommunicationObject)_remoteService).State == CommunicationState.Faulted)
                        {
                            ((ICommunicationObject)_remoteService).Abort();
                        }
                        else
                        {
                            ((ICommunicationObject)_remoteService).Close();
                        }
                    }
                    catch (Exception)
                    {
                        ((ICommunicationObject)_remoteService).Abort();
                    }
                    // Cleared even after Abort, so the RemoteService getter rebuilds on the next
                    // call.
                    _remoteService = null;
                }
            }
        }

        /// <summary>
        /// Only closes the channel. A method called afterwards rebuilds it through RemoteService.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

    }
}
