/*
 * Platform Wi-Fi access. Each operation takes the caller's logger, and connecting, scanning and
 * forgetting are asynchronous.
 */
using DalsaVia.Services;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Dependencies
{
    public interface IWifiAPI
    {
        bool HasPermission { get; }

        ConnectionStatus GetStatus(ILogger logger);

        Task<bool> Connect(ILogger logger, string ssid, string pw);

        Task<List<ConnectionStatus>> AvailableWifis(ILogger logger);

        /// <summary>
        /// The params array lets callers pass any number of SSIDs to exempt, including none.
        /// </summary>
        Task ForgetNetworks(ILogger logger, params string[] exceptSsids);
    }
}
