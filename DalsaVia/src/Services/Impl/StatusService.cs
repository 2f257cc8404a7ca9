/*
 * Connects the app to the server's status service, checks version compatibility, and caches the
 * server's mode and status. The constructor reads this client's contract and status versions
 * through IVersionService and builds a StatusServiceInternal that performs the version handshake.
 * ConnectToServer runs that handshake on a background task and turns the three expected failure
 * kinds into RemoteException with a German title and user hint. After one successful handshake,
 * later calls skip it unless reconnect is true. GetMode and GetStatus query the server once and
 * then return the cached value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AIT2;
using AIT2.Poco.Tools;
using SellaNia.Exceptions;
using VelviTix.Exceptions;
using VelviTix.StatusService.v1;
using DalsaVia.Resources.Enums;
using DalsaVia.Resources.Strings;
using DalsaVia.Services.Exceptions;
using Microsoft.Extensions.Logging;
using Polly;

namespace DalsaVia.Services.Impl
{
    public class StatusService : IStatusService
    {
        #region Private Constants

        /// <summary>
        /// Keys passed to IVersionService to look up this client's contract and status versions.
        /// </summary>
        private const String CONTRACT_LIGHT_VERSION_KEY = "Service";
        private const String STATUS_LIGHT_VERSION_KEY = "StatusService";

        #endregion Private Constants

        #region Private Variables

		private readonly ILogger _logger;
        private readonly IAIT2StatusLightService _statusLightServiceCurrent;
        private readonly StatusServiceInternal _statusServiceInternal;

        /// <summary>
        /// Filled on the first successful query; reconnecting does not clear them.
        /// </summary>
        private ApplicationMode? _storedMode;
        private AIT2DataServiceStatusEnum? _storedStatus;

        private readonly TimeSpan ConnectionRetryTimeout = TimeSpan.FromSeconds(5);

        private bool _successfullyConnected;

        #endregion Private Variables

		#region Construction

		public StatusService(ILogger<IStatusService> logger, IAIT2StatusLightService statusLightServiceCurrent, IVersionService versionService)
		{
			_logger = logger;
            _statusLightServiceCurrent = statusLightServiceCurrent;

			ContractClientVersion = versionService.GetServiceVersion(CONTRACT_LIGHT_VERSION_KEY);
            StatusClientVersion = versionService.GetServiceVersion(STATUS_LIGHT_VERSION_KEY);

            // Only the current status client is passed, so the handshake has a single client to
            // try.
            _statusServiceInternal = new StatusServiceInternal(logger, StatusClientVersion, ContractClientVersion, _statusLightServiceCurrent);

            _successfullyConnected = false;
		}

        #endregion

		#region Public Properties

        public bool IsKeyboardCollapsed { get; set; }

		public int ContractClientVersion { get; private set; }

		public int StatusClientVersion { get; private set; }

        /// <summary>
        /// These stay null until the handshake has read the server's lists.
        /// </summary>
        public IReadOnlyCollection<int> ContractServerVersions => _statusServiceInternal.SupportedContractLightVersions;

        public IReadOnlyCollection<int> StatusServerVersions => _statusServiceInternal.SupportedStatusLightVersions;

        public String URI => App.ServerURI;

        #endregion Public Properties

        #region Public Functions

		/// <summary>
		/// The handshake turns unexpected errors into AIT2LostWCFRemoteException, so they also
		/// surface here as "no connection".
		/// </summary>
		public async Task ConnectToServer(bool reconnect = false)
		{
			try
			{
				await ConnectToServerInternal(reconnect);
			}
			catch (AIT2LostWCFRemoteException ex)
            {
				_logger.LogError(ex, "Es konnte keine Verbindung zum Server hergestellt werden.");

                throw new RemoteException(
                    "Keine Verbindung zum Server",
                    "Bitte probieren Sie es später noch einmal.\n\nFalls der Fehler wiederholt auftritt, wenden Sie sich bitte an einen Bridalin-Kundenbetreuer.",
                    ex);
			}
			catch (AIT2DataServiceConfigurationException ex)
			{
				_logger.LogError(ex, "Fehlerhafte Server-Konfiguration. Dies kann auch auftreten wenn der Server keine unterstützte Version anbietet.");

                throw new RemoteException(
                    "Fehlerhafte Server-Konfiguration",
                    "Bitte wenden Sie sich an Ihren Bridalin-Kundenbetreuer.",
                    ex);
			}
            catch (NotSupportedVersionException ex)
            {
                // The handshake fills either the status pair or the contract pair of the
                // exception, so usually one line is built. For example, status version 3 against
                // server versions 1, 2 names 3 and lists "1, 2".
                string msg = "";
                if (ex.StatusLightServiceSupportedVersion != null)
                    msg = string.Format("Die App unterstützt nur Version {0} des StatusLightServices aber der Server stellt nur folgende Versionen zur Verfügung: {1} ", ex.StatusLightServiceSupportedVersion, string.Join(", ", ex.StatusLightServiceServerVersions));

                if (ex.LightServiceSupportedVersion != null)
                    msg += (msg.Length == 0 ? "" : Environment.NewLine) + string.Format("Die App unterstütz nur Version {0} der LightServices aber der Server stell nur folgende Versionen zur Verfügung: {1} ", ex.LightServiceSupportedVersion, string.Join(", ", ex.LightServiceServerVersions));

                _logger.LogError(ex, msg);

                throw new RemoteException(
                    "Version inkompatibel",
                    "Die Version der App ist inkompatibel mit dem Server.\n\nBitte wenden Sie sich an Ihren Bridalin-Kundenbetreuer.",
                    ex);
            }
        }

        /// <summary>
        /// The flag is cleared before the attempt, so a failed reconnect leaves the service marked
        /// as not connected. It is set again only when the handshake returns without throwing. This
        /// method does not translate exceptions; ConnectToServer does.
        /// </summary>
        public async Task ConnectToServerInternal(bool reconnect = false)
        {
            if (!_successfullyConnected || reconnect)
            {
                _successfullyConnected = false;

                await Task.Factory.StartNew(() => _statusServiceInternal.ConnectToServer());
                _successfullyConnected = true;
            }
        }

        public ApplicationMode GetMode()
        {
            // Before a successful connection this returns Unknown without caching it, so a call
            // after connecting still asks the server.
            if (!_storedMode.HasValue)
            {
                if (!_successfullyConnected)
                    return ApplicationMode.Unknown;

                switch (_statusLightServiceCurrent.GetMode())
                {
                    case AIT2DataServiceModeEnum.AIT:
                        _storedMode = ApplicationMode.AIT;
                        break;
                    case AIT2DataServiceModeEnum.AIT2:
                        _storedMode = ApplicationMode.AIT2;
                        break;

                    // An unexpected server mode is logged and cached as AIT.
                    default:
                        _logger.LogError("Der Default-Zweig des SwitchCase in GetMode sollte niemals erreicht werden");
                        _storedMode = ApplicationMode.AIT;
                        break;
                }
            }

            return _storedMode.Value;
        }

        /// <summary>
        /// Unlike GetMode, this does not check the connection flag; whatever the server answers
        /// first is kept.
        /// </summary>
        public AIT2DataServiceStatusEnum GetStatus()
        {
            if (!_storedStatus.HasValue)
            {
                _storedStatus = _statusLightServiceCurrent.GetStatus();
            }

            return _storedStatus.Value;
        }

        #endregion Public Functions
    }
}
