/*
 * Device-level operations: switching Wi-Fi and resetting the device or its data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services
{
    public interface IDeviceService
    {
        /// <summary>
        /// Takes SSID, password and host directly. The delegate decides whether to continue after a
        /// connection error, and the optional callback receives status text.
        /// </summary>
        Task ChangeWifi(string ssid, string password, string host, ConnectErrorShouldProceedDelegate connectErrorShouldProceed, System.Action<string> statusCallback = null);

        /// <summary>
        /// Same switch, but all connection details come in one encrypted string.
        /// </summary>
        Task ChangeWifi(string encryptedConnectionString, ConnectErrorShouldProceedDelegate connectErrorShouldProceed, System.Action<string> statusCallback = null);

        /// <summary>
        /// The callback receives the SSIDs that were not removed.
        /// </summary>
        Task ResetDevice(System.Action<ICollection<string>> handleNotRemovedWifiSsids);

        Task ResetData();
    }
}
