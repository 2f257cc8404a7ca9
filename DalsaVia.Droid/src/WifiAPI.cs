/*
 * Wraps Android's WifiManager to report the current connection, connect to or forget saved
 * networks, and scan for nearby ones. WifiConfiguration keeps SSIDs and keys wrapped in double
 * quotes. Connect and ForgetNetworks therefore add quotes before comparing, and SsidWithoutQuotes
 * strips them from values handed back. Permission state comes from MainActivity through
 * SetCurrentPermissions and is shared by all instances. Failures to add, update or remove networks
 * surface as WifiSystemCRUDException. A scan completes through a TaskCompletionSource, filled
 * either by a one-shot broadcast receiver or with cached results.
 */
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using System;
using DalsaVia.Dependencies;
using DalsaVia.Services;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using BDS.Threading;
using Android.Content.PM;
using Android.Runtime;
using System.Resources;
using WifiState = Android.Net.Wifi.WifiState;

namespace DalsaVia.Droid
{
    public class WifiAPI : IWifiAPI
    {
        internal static string[] RequestedPermissions = { Android.Manifest.Permission.AccessNetworkState, Android.Manifest.Permission.AccessWifiState, Android.Manifest.Permission.ChangeWifiState, Android.Manifest.Permission.AccessFineLocation };

        internal static void SetCurrentPermissions(IReadOnlyDictionary<string, Permission> currentPermissions)
        {
            // Wi-Fi counts as permitted only when both network state and fine location were
            // granted. A permission absent from the dictionary defaults to -1, Android's denied
            // value.
            var permissionNetworkState = currentPermissions.GetValueOrDefault(Android.Manifest.Permission.AccessNetworkState, defaultValue: (Permission)(-1));
            var permissionFineLocation = currentPermissions.GetValueOrDefault(Android.Manifest.Permission.AccessFineLocation, defaultValue: (Permission)(-1));
            _hasPermission = permissionNetworkState == Permission.Granted && permissionFineLocation == Permission.Granted;
        }

        private static bool _hasPermission;
        public bool HasPermission => _hasPermission;

        public ConnectionStatus GetStatus(ILogger logger)
        {
            var wifiManager = GetWifiManager();
            var connection = wifiManager.ConnectionInfo;
            // A NetworkId of -1 means no network is attached, so that case falls through to the
            // saved-network fallback.
            if (connection != null && connection.NetworkId != -1)
                return new ConnectionStatus(true, SsidWithoutQuotes(connection.SSID), SignalStrength(connection.Rssi));

            // With exactly one saved network, that network is reported. With several, only a
            // single Enabled one is reported; zero or multiple Enabled networks give null. For
            // example, three saved networks with two of them Enabled returns null.
            var configuredNetworks = wifiManager.ConfiguredNetworks;
            var configured = configuredNetworks?.FirstOrDefault();
            if (configuredNetworks != null && configuredNetworks.Count > 1)
            {
                configured = null;
                // Static WiFis
                if (configuredNetworks.Count(n => n.StatusField == WifiStatus.Enabled) == 1)
                    configured = configuredNetworks.First(n => n.StatusField == WifiStatus.Enabled);
            }
            if (configured == null)
                return null;
            // Signal strength is 0 because there is no live connection to measure.
            return new ConnectionStatus(false, SsidWithoutQuotes(configured.Ssid), 0);
        }

        /// <summary>
        /// All values are in milliseconds. The checks wait 100, 200, 300, 400 ms, then 500 ms each.
        /// The total reaches 10000 after 22 checks, which ends the loop.
        /// </summary>
        private readonly ConnectConfig connectConfig = new ConnectConfig
        {
            MaxSingleWaitTime = 500,
            WaitTimeStart = 100,
            WaitTimeIncrement = 100,
            MaxTotalWaitTime = 10000
        };

        /// <summary>
        /// CalculateSignalLevel returns 0 to 1023 for 1024 levels, so SignalStrength ranges from 0
        /// to 1023/1024.
        /// </summary>
        private readonly double SignalLevels = Math.Pow(2, 10);

        public async Task<bool> Connect(ILogger logger, string ssid, string pw)
        {
            // Both values are quoted to match the form WifiConfiguration stores and to compare
            // against saved SSIDs.
            ssid = $"\"{ssid}\"";
            pw = $"\"{pw}\"";

            var wifiManager = GetWifiManager();
            // Only a disabled, disabling or unknown radio is switched on; Enabling and Enabled
            // states are left alone.
            switch (wifiManager.WifiState)
            {
                case WifiState.Disabling:
                case WifiState.Disabled:
                case WifiState.Unknown:
                    wifiManager.SetWifiEnabled(true);
                    break;
            }

            var configuredNetworks = wifiManager.ConfiguredNetworks;
            logger.LogDebug($"Bekannte Netzwerke: {string.Join(", ", configuredNetworks.Select(n => n.Ssid))}");
            var ssidNetworks = configuredNetworks.Where(n => n.Ssid == ssid).ToList();
            int targetNetworkId;
            // The first saved match is reused: if it is already Current the method returns true,
            // otherwise its key is replaced. An unknown SSID is added as a new network.
            if (ssidNetworks.Any())
            {
                var targetNetwork = ssidNetworks.First();
                if (targetNetwork.StatusField == WifiStatus.Current)
                    return true;
                targetNetworkId = UpdateNetwork(pw, wifiManager, targetNetwork);
            }
            else
            {
                targetNetworkId = AddNetwork(ssid, pw, wifiManager);
            }

            // Passing true disables all other saved networks, so the device attaches to the
            // target.
            bool success = wifiManager.EnableNetwork(targetNetworkId, true);
            if (!success)
                return false;
            success = wifiManager.Reconnect();
            if (!success)
                return false;
            success = false;
            int totalWaitTime = 0;
            int count = 0;
            // Polls the saved list until the target reports Current or the time budget from
            // connectConfig runs out. Each check waits longer than the previous one, up to the
            // cap.
            while (!success && totalWaitTime < connectConfig.MaxTotalWaitTime)
            {
                int waitTimeBeforeNextCheck = Math.Min(connectConfig.MaxSingleWaitTime, count * connectConfig.WaitTimeIncrement + connectConfig.WaitTimeStart);
                await Task.Delay(waitTimeBeforeNextCheck);
                totalWaitTime += waitTimeBeforeNextCheck;

                configuredNetworks = wifiManager.ConfiguredNetworks;
                logger.LogDebug($"Bekannte Netzwerke: {string.Join(", ", configuredNetworks.Select(n => n.Ssid))}");
                ssidNetworks = configuredNetworks.Where(n => n.Ssid == ssid).ToList();
                var connectedNetwork = ssidNetworks.FirstOrDefault();
                // If the network has vanished, this is null, which compares unequal to Current, so
                // polling continues.
                success = connectedNetwork?.StatusField == WifiStatus.Current;
                count++;
            }

            return success;
        }

        private static int UpdateNetwork(string pw, WifiManager wifiManager, WifiConfiguration targetNetwork)
        {
            // Disconnects before writing the new key. UpdateNetwork returns -1 on failure, which
            // is raised as WifiSystemCRUDException with the unquoted SSID.
            wifiManager.Disconnect();
            targetNetwork.PreSharedKey = pw;
            int wId = wifiManager.UpdateNetwork(targetNetwork);
            if (wId == -1)
            {
                throw new WifiSystemCRUDException("Das WLAN konnte nicht hinzugefügt werden.", SsidWithoutQuotes(targetNetwork.Ssid));
            }

            return wId;
        }

        private static int AddNetwork(string ssid, string pw, WifiManager wifiManager)
        {
            var wifiConfiguration = new WifiConfiguration
            {
                Ssid = ssid,
                PreSharedKey = pw
            };
            // Clearing the protocol set leaves only the bit set on the next line.
            wifiConfiguration.AllowedProtocols.Clear();
            wifiConfiguration.AllowedProtocols.Set(1); // Zulässige Sicherheitsprotokolle
            // AddNetwork returns the new network id, or -1, which becomes WifiSystemCRUDException.
            int wId = wifiManager.AddNetwork(wifiConfiguration);
            if (wId == -1)
            {
                throw new WifiSystemCRUDException("Das WLAN konnte nicht hinzugefügt werden.", SsidWithoutQuotes(ssid));
            }

            return wId;
        }

        private WifiManager GetWifiManager()
        {
            // A fresh WifiManager is fetched from the application context on every call.
            return (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
        }




        public async Task<List<ConnectionStatus>> AvailableWifis(ILogger logger)
        {
            Context context = Android.App.Application.Context;
            // This is completed either by WifiReceiver when the scan broadcast arrives or with
            // cached results when StartScan is refused. TrySetResult keeps a second completion
            // from throwing.
            var taskCompletionSource = new TaskCompletionSource<IList<ScanResult>>();
            WifiManager wifiManager = null;

            // Awaiting this task only waits until the scan has been started; the results come from
            // the next await.
            await Task.Factory.StartNew(() =>
            {
                wifiManager = GetWifiManager();
                var receiver = new WifiReceiver(wifiManager, taskCompletionSource);
                context.RegisterReceiver(receiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));
                if (!wifiManager.StartScan())
                {
                    // No broadcast follows a refused scan, so the cached results are used instead.
                    try { context.UnregisterReceiver(receiver); } catch (Java.Lang.IllegalArgumentException) { }
                    taskCompletionSource.TrySetResult(wifiManager.ScanResults);
                }
            });
            var results = await taskCompletionSource.Task;

            // wifiManager is assigned inside the task, which has finished by this point.
            var connectedSSID = wifiManager.ConnectionInfo?.SSID;
            if (connectedSSID != null)
                connectedSSID = SsidWithoutQuotes(connectedSSID);
            // Results are grouped into one entry per SSID, using the strongest Level in each
            // group. An entry is marked connected when its SSID equals the current connection's
            // unquoted SSID. For example, two access points of one network at -70 and -55 dBm
            // become a single entry using -55.
            return results.GroupBy(w => w.Ssid).Select(ssidGroup =>
                   new ConnectionStatus(ssidGroup.Key == connectedSSID, ssidGroup.Key, SignalStrength(ssidGroup.Max(w => w.Level)))).ToList();
        }

        private double SignalStrength(int rssi)
        {
            // For example, a level of 512 out of 1024 gives 0.5.
            return WifiManager.CalculateSignalLevel(rssi, (int)SignalLevels) / SignalLevels;
        }

        public Task ForgetNetworks(ILogger logger, params string[] exceptSsids)
        {
            // The SSIDs to keep are quoted so they match stored SSIDs; every other saved network
            // is removed.
            exceptSsids = exceptSsids.Select(e => "\"" + e + "\"").ToArray();
            WifiManager wifiManager = GetWifiManager();
            IList<WifiConfiguration> configuredNetworks = wifiManager.ConfiguredNetworks;
            logger.LogDebug($"Bekannte Netzwerke: {string.Join(", ", configuredNetworks.Select(n => n.Ssid))}");
            var forgetFailed = new List<string>();
            foreach (var network in configuredNetworks.Where(n => !exceptSsids.Contains(n.Ssid)))
            {
                // A failed removal does not stop the loop; its SSID is collected for the
                // exception.
                bool success = wifiManager.RemoveNetwork(network.NetworkId);
                if (!success)
                {
                    forgetFailed.Add(network.Ssid);
                }
            }

            if (forgetFailed.Any())
            {
                // The exception is not thrown here; it is handed to
                // TaskTools.FromExWithCurrentStack and that task is returned, with the failed
                // SSIDs unquoted.
                return TaskTools.FromExWithCurrentStack(new WifiSystemCRUDException("Eines oder mehrere WLANs konnten nicht entfernt werden.", forgetFailed.Select(SsidWithoutQuotes).ToList()));
            }
            return Task.CompletedTask;
        }

        private static string SsidWithoutQuotes(string ssid)
        {
            // Strips quotes only when both ends are quotes. For example, "Net" in quotes becomes
            // Net, while an unquoted Net is returned unchanged.
            if (ssid.StartsWith('"') && ssid.EndsWith('"'))
                return ssid.Substring(1, ssid.Length - 2);
            return ssid;
        }

        /// <summary>
        /// A one-shot receiver: on the first scan broadcast it unregisters itself and completes the
        /// task with the fresh results.
        /// </summary>
        private class WifiReceiver : BroadcastReceiver
        {
            private readonly WifiManager wifiManager;
            private readonly TaskCompletionSource<IList<ScanResult>> taskCompletionSource;

            public WifiReceiver(WifiManager wifiManager, TaskCompletionSource<IList<ScanResult>> taskCompletionSource)
            {
                this.wifiManager = wifiManager;
                this.taskCompletionSource = taskCompletionSource;
            }


            public override void OnReceive(Context context, Intent intent)
            {
                context.UnregisterReceiver(this);
                taskCompletionSource.TrySetResult(wifiManager.ScanResults);
            }
        }

        /// <summary>
        /// Holds the timing settings for Connect's polling loop, all of them passed to Task.Delay
        /// as milliseconds.
        /// </summary>
        private struct ConnectConfig
        {
            public int MaxSingleWaitTime;
            public int WaitTimeStart;
            public int WaitTimeIncrement;
            public int MaxTotalWaitTime;
        }
    }
}
