/*
 * Random Wi-Fi simulation. Every read of Status builds a fresh ConnectionStatus that is usually
 * connected and has a random strength. AvailableWifis returns seven networks whose strengths fall
 * in preset bands. Connect always succeeds after a delay, and ForgetNetworks does nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services.Mock
{
    public class WifiMockService : IWifiService
    {
        private Random _r;
        public WifiMockService()
        {
            _r = new Random();
        }

        /// <summary>
        /// Next(0, 5) yields 0 to 4, so each read reports disconnected only on 0, a one-in-five
        /// chance, with strength in [0, 1).
        /// </summary>
        public ConnectionStatus Status => new ConnectionStatus(_r.Next(0, 5) != 0, "OfficeNet", _r.NextDouble());

        public Task<List<ConnectionStatus>> AvailableWifis()
        {
            // Each strength is NextDouble() × width + base; for example, the first entry lies in
            // [0.95, 1.0) and the fourth in [0.2, 0.3). The third entry's name switches at random
            // between two values on each call.
            return Task.FromResult(new List<ConnectionStatus>
            {
                new ConnectionStatus(true, "OfficeNet", _r.NextDouble() * 0.05 + 0.95),
                new ConnectionStatus(false, "Foo", _r.NextDouble() * 0.05 + 0.85),
                new ConnectionStatus(false, _r.NextDouble() > 0.5 ? "WLAN 123" : "WLAN 321", _r.NextDouble() * 0.19 + 0.75),
                new ConnectionStatus(false, "WLAN 456", _r.NextDouble() * 0.1 + 0.2),
                new ConnectionStatus(false, "WLAN asdf", _r.NextDouble() * 0.1 + 0.2),
                new ConnectionStatus(false, "WLAN 1", _r.NextDouble() * 0.05 + 0.2),
                new ConnectionStatus(false, "WLAN asd", _r.NextDouble() * 0.05 + 0.2),
            });
        }

        public Task Connect(string ssid, string pw)
        {
            // Completes after ten seconds whatever ssid and pw are, so the connect wait can be
            // seen.
            return Task.Delay(10000);
        }

        public Task ForgetNetworks(params string[] exceptSsids)
        {
            return Task.CompletedTask;
        }
    }
}
