// Stands in for Android.Net and Android.Net.Wifi of Mono.Android: a WifiManager over a plain device
// state (AndroidStandIn.WifiDevice) that the host sets up with the networks in reach; saved
// configurations, connecting by key, scans with their broadcast, and signal levels act on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using AndroidStandIn;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Net.Wifi
{
    public enum WifiStatus
    {
        Current = 0,
        Disabled = 1,
        Enabled = 2
    }

    public enum WifiState
    {
        Disabling = 0,
        Disabled = 1,
        Enabling = 2,
        Enabled = 3,
        Unknown = 4
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        /// <summary>
        /// In double quotes, as Android keeps it.
        /// </summary>
        public string Ssid { get; set; }

        public string PreSharedKey { get; set; }

        public int NetworkId { get; set; } = -1;

        public WifiStatus StatusField { get; set; } = WifiStatus.Disabled;

        public Java.Util.BitSet AllowedProtocols { get; } = new Java.Util.BitSet();

        internal WifiConfiguration Copy(WifiStatus status)
        {
            return new WifiConfiguration { Ssid = Ssid, PreSharedKey = PreSharedKey, NetworkId = NetworkId, StatusField = status };
        }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public int NetworkId { get; internal set; }

        public string SSID { get; internal set; }

        public int Rssi { get; internal set; }
    }

    public class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; internal set; }

        public int Level { get; internal set; }
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

        internal static readonly WifiManager Instance = new WifiManager();

        private static WifiDevice Device => WifiDevice.Instance;

        public WifiState WifiState => Device.Enabled ? WifiState.Enabled : WifiState.Disabled;

        public bool SetWifiEnabled(bool enabled)
        {
            Device.SetEnabled(enabled);
            return true;
        }

        public WifiInfo ConnectionInfo => Device.Info();

        public IList<WifiConfiguration> ConfiguredNetworks => Device.Configurations();

        public IList<ScanResult> ScanResults => Device.Scan();

        public int AddNetwork(WifiConfiguration config) => Device.Add(config);

        public int UpdateNetwork(WifiConfiguration config) => Device.Update(config);

        public bool RemoveNetwork(int netId) => Device.Remove(netId);

        public bool EnableNetwork(int netId, bool attemptConnect) => Device.Enable(netId, attemptConnect);

        public bool Disconnect() => Device.Disconnect();

        public bool Reconnect() => Device.Reconnect();

        /// <summary>
        /// Scans the networks in reach; the results broadcast follows on the main thread.
        /// </summary>
        public bool StartScan()
        {
            if (!Device.Enabled)
                return false;
            Android.App.Application.Context.SendBroadcast(new Intent(ScanResultsAvailableAction));
            return true;
        }

        /// <summary>
        /// Android's scale: -100 dBm and below is level 0, -55 dBm and above the top level.
        /// </summary>
        public static int CalculateSignalLevel(int rssi, int numLevels)
        {
            const int MinRssi = -100, MaxRssi = -55;
            if (rssi <= MinRssi)
                return 0;
            if (rssi >= MaxRssi)
                return numLevels - 1;
            return (rssi - MinRssi) * (numLevels - 1) / (MaxRssi - MinRssi);
        }
    }
}

namespace AndroidStandIn
{
    using Android.Net.Wifi;

    public sealed class WifiNetwork
    {
        public WifiNetwork(string ssid, string password, int rssi)
        {
            Ssid = ssid;
            Password = password;
            Rssi = rssi;
        }

        public string Ssid { get; }

        /// <summary>
        /// Null or empty for an open network.
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Signal in dBm, e.g. -50 (strong) to -90 (weak).
        /// </summary>
        public int Rssi { get; }
    }

    /// <summary>
    /// The device's WLAN: networks in reach (set by the host), saved configurations and the
    /// connection. After Restore the saved configurations and the connection are also kept in the
    /// device folder (wifi.json in Host.BaseFolder), as a device keeps them across starts.
    /// </summary>
    public sealed class WifiDevice
    {
        internal static readonly WifiDevice Instance = new WifiDevice();
        private readonly object _gate = new object();
        private readonly List<WifiNetwork> _inReach = new List<WifiNetwork>();
        private readonly List<WifiConfiguration> _saved = new List<WifiConfiguration>();
        private int _nextId;
        private int _current = -1;
        private bool _enabled = true;
        private string _file;

        public bool Enabled
        {
            get { lock (_gate) return _enabled; }
        }

        /// <summary>
        /// Puts a network in reach (or replaces the one with that SSID).
        /// </summary>
        public void AddNetwork(string ssid, string password, int rssi = -50)
        {
            lock (_gate)
            {
                RemoveNetwork(ssid);
                _inReach.Add(new WifiNetwork(ssid, password, rssi));
            }
        }

        /// <summary>
        /// Takes a network out of reach; a connection to it drops.
        /// </summary>
        public void RemoveNetwork(string ssid)
        {
            lock (_gate)
            {
                _inReach.RemoveAll(n => n.Ssid == ssid);
                if (ConnectedSsid == ssid)
                    _current = -1;
            }
        }

        public IReadOnlyList<WifiNetwork> Networks
        {
            get { lock (_gate) return _inReach.ToList(); }
        }

        public IReadOnlyList<string> SavedSsids
        {
            get { lock (_gate) return _saved.Select(c => Unquote(c.Ssid)).ToList(); }
        }

        public string ConnectedSsid
        {
            get { lock (_gate) return Unquote(_saved.FirstOrDefault(c => c.NetworkId == _current)?.Ssid); }
        }

        /// <summary>
        /// Saves a network in reach with its password and connects to it, as if set up on the
        /// device before the app ran.
        /// </summary>
        public bool Join(string ssid)
        {
            lock (_gate)
            {
                var network = _inReach.FirstOrDefault(n => n.Ssid == ssid);
                if (network == null)
                    return false;
                int id = Add(new WifiConfiguration { Ssid = Quote(ssid), PreSharedKey = Quote(network.Password) });
                return Enable(id, true) && Reconnect() && _current == id;
            }
        }

        /// <summary>
        /// Forgets every saved network, drops the networks in reach and turns WLAN on; the device
        /// folder is left as it is and no longer written.
        /// </summary>
        public void Reset()
        {
            lock (_gate)
            {
                _inReach.Clear();
                _saved.Clear();
                _current = -1;
                _enabled = true;
                _file = null;
            }
        }

        /// <summary>
        /// The device starts: takes the saved networks and the connection from the device folder
        /// and keeps them there from now on. The network it was connected to is joined again when
        /// it is in reach with the same key.
        /// </summary>
        public void Restore()
        {
            lock (_gate)
            {
                _file = Path.Combine(Host.BaseFolder, "wifi.json");
                if (!File.Exists(_file))
                    return;
                var state = System.Text.Json.JsonSerializer.Deserialize<SavedState>(File.ReadAllText(_file));
                _saved.Clear();
                _saved.AddRange(state.Saved.Select(c => new WifiConfiguration { Ssid = c.Ssid, PreSharedKey = c.PreSharedKey, NetworkId = c.NetworkId, StatusField = c.Status }));
                _nextId = state.NextId;
                _current = _saved.Any(c => c.NetworkId == state.Current && InReach(c)) ? state.Current : -1;
            }
        }

        internal void SetEnabled(bool enabled)
        {
            lock (_gate)
            {
                _enabled = enabled;
                if (!enabled)
                    _current = -1;
            }
        }

        internal WifiInfo Info()
        {
            lock (_gate)
            {
                var config = _saved.FirstOrDefault(c => c.NetworkId == _current);
                var network = _inReach.FirstOrDefault(n => Quote(n.Ssid) == config?.Ssid);
                return config == null || network == null
                    ? new WifiInfo { NetworkId = -1, SSID = "<unknown ssid>", Rssi = -127 }
                    : new WifiInfo { NetworkId = config.NetworkId, SSID = config.Ssid, Rssi = network.Rssi };
            }
        }

        internal IList<WifiConfiguration> Configurations()
        {
            lock (_gate)
                return _saved.Select(c => c.Copy(c.NetworkId == _current ? WifiStatus.Current : c.StatusField)).ToList();
        }

        internal IList<ScanResult> Scan()
        {
            lock (_gate)
                return _enabled ? _inReach.Select(n => new ScanResult { Ssid = n.Ssid, Level = n.Rssi }).ToList() : new List<ScanResult>();
        }

        internal int Add(WifiConfiguration config)
        {
            lock (_gate)
            {
                if (string.IsNullOrEmpty(config.Ssid))
                    return -1;
                var saved = config.Copy(WifiStatus.Disabled);
                saved.NetworkId = _nextId++;
                _saved.Add(saved);
                Save();
                return saved.NetworkId;
            }
        }

        internal int Update(WifiConfiguration config)
        {
            lock (_gate)
            {
                var saved = _saved.FirstOrDefault(c => c.NetworkId == config.NetworkId);
                if (saved == null)
                    return -1;
                saved.Ssid = config.Ssid ?? saved.Ssid;
                saved.PreSharedKey = config.PreSharedKey ?? saved.PreSharedKey;
                Save();
                return saved.NetworkId;
            }
        }

        internal bool Remove(int netId)
        {
            lock (_gate)
            {
                if (_current == netId)
                    _current = -1;
                bool removed = _saved.RemoveAll(c => c.NetworkId == netId) > 0;
                Save();
                return removed;
            }
        }

        /// <summary>
        /// With attemptConnect the other saved networks are disabled, so only this one is joined.
        /// </summary>
        internal bool Enable(int netId, bool attemptConnect)
        {
            lock (_gate)
            {
                var saved = _saved.FirstOrDefault(c => c.NetworkId == netId);
                if (saved == null)
                    return false;
                saved.StatusField = WifiStatus.Enabled;
                if (attemptConnect)
                {
                    foreach (var other in _saved.Where(c => c != saved))
                        other.StatusField = WifiStatus.Disabled;
                    if (_current != netId)
                        _current = -1;
                }
                Save();
                return true;
            }
        }

        internal bool Disconnect()
        {
            lock (_gate)
            {
                _current = -1;
                Save();
                return _enabled;
            }
        }

        /// <summary>
        /// Joins the first enabled saved network that is in reach and whose key matches.
        /// </summary>
        internal bool Reconnect()
        {
            lock (_gate)
            {
                if (!_enabled)
                    return false;
                if (_current != -1)
                    return true;
                var match = _saved.FirstOrDefault(c => c.StatusField == WifiStatus.Enabled && InReach(c));
                if (match != null)
                {
                    _current = match.NetworkId;
                    Save();
                }
                return true;
            }
        }

        /// <summary>
        /// A network with the configuration's SSID is in reach, open or with its key.
        /// </summary>
        private bool InReach(WifiConfiguration config) =>
            _inReach.Any(n => Quote(n.Ssid) == config.Ssid && (string.IsNullOrEmpty(n.Password) || Quote(n.Password) == config.PreSharedKey));

        private void Save()
        {
            if (_file == null)
                return;
            var state = new SavedState
            {
                Saved = _saved.Select(c => new SavedNetwork { Ssid = c.Ssid, PreSharedKey = c.PreSharedKey, NetworkId = c.NetworkId, Status = c.StatusField }).ToList(),
                Current = _current,
                NextId = _nextId
            };
            File.WriteAllText(_file, System.Text.Json.JsonSerializer.Serialize(state));
        }

        private sealed class SavedState
        {
            public List<SavedNetwork> Saved { get; set; }
            public int Current { get; set; }
            public int NextId { get; set; }
        }

        private sealed class SavedNetwork
        {
            public string Ssid { get; set; }
            public string PreSharedKey { get; set; }
            public int NetworkId { get; set; }
            public WifiStatus Status { get; set; }
        }

        private static string Quote(string text) => "\"" + text + "\"";

        private static string Unquote(string ssid) => ssid != null && ssid.Length >= 2 && ssid[0] == '"' && ssid[ssid.Length - 1] == '"' ? ssid.Substring(1, ssid.Length - 2) : ssid;
    }
}
