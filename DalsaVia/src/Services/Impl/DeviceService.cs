/*
 * Device-wide service that chains WLAN connection, host storage and a server check, and clears
 * every feature's stored data. ChangeWifi connects first, writes the host, marks WifiState
 * Connecting and only then checks the server with a status client built for the new host, handing
 * reachability failures to a caller delegate. ResetDevice forgets WLANs and then runs ResetData,
 * which resets each feature service and the settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalsaVia.Services.Exceptions;
using Microsoft.Extensions.Logging;
using SellaNia.StatusService.v1;

namespace DalsaVia.Services.Impl
{
    /// <summary>
    /// Device-wide actions: switching WLAN and server, and clearing the app's data.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// Handed to each StatusService created during ChangeWifi; no status service is kept as a
        /// field.
        /// </summary>
        private readonly ILogger<IStatusService> _statusLogger;
        private readonly IVersionService _versionService;
        private readonly IWifiService _wifiService;
        private readonly IConfigService _configService;
        private readonly ISettingsService _settingsService;
        private readonly ISortimentService _sortimentService;
        private readonly ILagerstandService _lagerstandService;
        private readonly IWareneingangService _wareneingangService;
        private readonly IStichtagsinventurService _stichtagsinventurService;
        private readonly IPermanenteInventurService _permanenteInventurService;
        private readonly IUmlagerungService _umlagerungService;
        private readonly ISichtkontrolleService _sichtkontrolleService;
        private readonly INachraeumlisteService _nachraeumlisteService;

        public DeviceService(ILogger<IStatusService> statusLogger, IVersionService versionService, IWifiService wifiService,
            IConfigService configService, ISettingsService settingsService, ISortimentService sortimentService,
            ILagerstandService lagerstandService, IWareneingangService wareneingangService,
            IStichtagsinventurService stichtagsinventurService, IPermanenteInventurService permanenteInventurService,
            IUmlagerungService umlagerungService, ISichtkontrolleService sichtkontrolleService,
            INachraeumlisteService nachraeumlisteService)
        {
            _statusLogger = statusLogger;
            _versionService = versionService;
            _wifiService = wifiService;
            _configService = configService;
            _settingsService = settingsService;
            _sortimentService = sortimentService;
            _lagerstandService = lagerstandService;
            _wareneingangService = wareneingangService;
            _stichtagsinventurService = stichtagsinventurService;
            _permanenteInventurService = permanenteInventurService;
            _umlagerungService = umlagerungService;
            _sichtkontrolleService = sichtkontrolleService;
            _nachraeumlisteService = nachraeumlisteService;
        }

        /// <summary>
        /// Connects the WLAN, stores the host and checks the server there. The app's clients take
        /// the new host when it restarts; WifiState Connecting makes the start page then load the
        /// server's mode, Betriebsnummer and settings.
        /// </summary>
        public async Task ChangeWifi(string ssid, string password, string host, ConnectErrorShouldProceedDelegate connectErrorShouldProceed, Action<string> statusCallback = null)
        {
            statusCallback?.Invoke("WLAN wird verbunden");
            await _wifiService.Connect(ssid, password);

            statusCallback?.Invoke("Konfiguration wird gespeichert");
            // WriteUri throws ApplicationException on a bad host, which escapes before WifiState
            // changes, while the WLAN connection made above stays.
            _configService.WriteUri(host);
            // Set before the check, so the state stays Connecting even when the server cannot be
            // reached.
            _settingsService.WifiState = WifiState.Connecting;

            statusCallback?.Invoke("Verbindung zum Server wird geprüft");
            try
            {
                // Checks the link after Connect; a missing link goes to the same delegate as a
                // server error.
                if (!_wifiService.Status.IsConnected)
                    throw new NotConnectedToWifiException();
                // Built from the host argument, not the stored file, so the check targets the new
                // server before any restart.
                var statusClient = new AIT2StatusLightServicev1BaseClient(_configService.UriFromHost(host));
                await new StatusService(_statusLogger, statusClient, _versionService).ConnectToServer(true);
            }
            catch (Exception ex) when (ex is RemoteException || ex is NotConnectedToWifiException)
            {
                // Only RemoteException and NotConnectedToWifiException reach the delegate,
                // together with the host; any other error propagates to the caller.
                await connectErrorShouldProceed(ex, host);
            }
        }

        /// <summary>
        /// The encrypted form of a connection string is not known to this build, so every such code
        /// counts as unreadable.
        /// </summary>
        public Task ChangeWifi(string encryptedConnectionString, ConnectErrorShouldProceedDelegate connectErrorShouldProceed, Action<string> statusCallback = null)
        {
            // Not async, so the exception is thrown at the call itself rather than stored in a
            // returned task.
            throw new FormatException("Der QR-Code kann nicht gelesen werden.");
        }

        public async Task ResetDevice(Action<ICollection<string>> handleNotRemovedWifiSsids)
        {
            try
            {
                // A WifiSystemCRUDException lists the SSIDs that could not be removed; they go to
                // the callback and the data reset still runs. Other exceptions skip the reset.
                await _wifiService.ForgetNetworks();
            }
            catch (WifiSystemCRUDException ex)
            {
                handleNotRemovedWifiSsids(ex.Ssids);
            }
            await ResetData();
        }

        public async Task ResetData()
        {
            // Feature lists are reset first, sortiment and Lagerstand are awaited in turn, and
            // settings are cleared last; an exception in any step stops the remaining ones.
            _wareneingangService.Reset();
            _stichtagsinventurService.Reset();
            _permanenteInventurService.Reset();
            _umlagerungService.Reset();
            _sichtkontrolleService.Reset();
            _nachraeumlisteService.Reset();
            await _sortimentService.Reset();
            await _lagerstandService.Reset();
            _settingsService.Reset();
        }
    }
}
