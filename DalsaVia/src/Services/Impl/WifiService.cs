using DalsaVia.Dependencies;

using Microsoft.Extensions.Logging;

using Prism.Services;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services.Impl
{
    public class WifiService : IWifiService
    {
        private readonly ILogger _logger;
        private readonly ILogger _wifiApiLogger;
        private readonly IWifiAPI _wifiAPI;

        public ConnectionStatus Status
        {
            // Queried from the platform on every read. Nothing is cached.
            get { return _wifiAPI.GetStatus( _wifiApiLogger ); }
        }

        public WifiService( IDependencyService dependencyService,
                            ILogger<IWifiService> logger,
                            ILogger<IWifiAPI> wifiApiLogger )
        {
            _logger = logger;
            _wifiApiLogger = wifiApiLogger;
            // The platform implementation is resolved once, when the service is constructed.
            _wifiAPI = dependencyService.Get<IWifiAPI>();
        }

        /// <summary>
        /// Ruft eine Liste der verfügbaren WLANs ab und gibt diese als List-Objekt zurück.
        /// </summary>
        /// <returns>Liste der verfügbaren WLANs</returns>
        public Task<List<ConnectionStatus>> AvailableWifis()
        {
            return _wifiAPI.AvailableWifis( _wifiApiLogger );
        }

        /// <summary>
        /// Versucht sich mit dem WLAN mit den gegebenen SSID und Passwort zu verbinden.
        /// </summary>
        /// <param name="ssid">SSID des WLANs</param>
        /// <param name="pw">Passwort des WLANs</param>
        /// <returns>Task</returns>
        /// <exception cref="WifiException">Wird bei einem Fehler geworfen.</exception>
        public async Task Connect( string ssid, string pw )
        {
            Func<string, string> errorMsg = wifiSsid => $"Es konnte keine Verbindung zum WLAN '{wifiSsid}' hergestellt werden.";

            bool success;

            try
            {
                _logger.LogInformation( "Es wird versucht sich zum WLAN '{0}' zu verbinden.", ssid );
                // The platform call can report failure either by throwing or by returning false.
                // Both cases end in a WifiException.
                success = await _wifiAPI.Connect( _wifiApiLogger, ssid, pw );
                _logger.LogInformation( "Es konnte {0} Verbindung zu dem WLAN '{1}' hergestellt werden.", success ? "eine" : "keine", ssid );
            }
            catch( WifiSystemCRUDException ex )
            {
                // This catch must stay before the general one, or it would never be reached.
                _logger.LogWarning( ex, "Beim Verbinden mit dem WLAN '{0}' konnte ein WLAN nicht bearbeitet werden.", ssid );
                throw new WifiException( errorMsg( ssid ), ex );
            }
            catch( Exception ex )
            {
                _logger.LogError( ex, "Unerwartete Exception beim Verbinden mit dem WLAN '{0}'.", ssid );
                throw new WifiException( errorMsg( ssid ), ex );
            }

            // A plain false result carries no inner exception.
            if( !success )
            {
                throw new WifiException( errorMsg( ssid ) );
            }
        }

        /// <summary>
        /// Vergisst alle WLANs bis auf die der angegebenen SSIDs.
        /// </summary>
        /// <param name="exceptSsids">Liste der SSIDs der unberührten WLANs</param>
        /// <returns>Task</returns>
        public Task ForgetNetworks( params string[] exceptSsids )
        {
            // SSIDs in exceptSsids stay saved, and all other networks are forgotten. With an empty
            // list, every network is forgotten.
            return _wifiAPI.ForgetNetworks( _wifiApiLogger, exceptSsids );
        }
    }
}
