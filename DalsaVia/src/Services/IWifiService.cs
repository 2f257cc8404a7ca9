/*
 * Declares Wi-Fi control with connect and forget calls and a scan returning statuses. It also
 * defines a three-value WifiState enum.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services
{
  public enum WifiState
  {
    Unknown,
    Connecting,
    Connected
  }

  public interface IWifiService
  {
    ConnectionStatus Status { get; }

    Task Connect(string ssid, string pw);
    Task<List<ConnectionStatus>> AvailableWifis();
    Task ForgetNetworks(params string[] exceptSsids);
  }
}
