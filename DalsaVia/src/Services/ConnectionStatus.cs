/*
 * Holds a snapshot of one Wi-Fi network: whether it is connected, its SSID, and a signal strength.
 * The constructor is the only place that sets these values.
 */
using System;


namespace DalsaVia.Services
{
    public class ConnectionStatus
    {

        public ConnectionStatus(bool isConnected, string sSID, double signalStrength)
        {
            IsConnected = isConnected;
            // A null SSID throws ArgumentNullException, but an empty string is accepted.
            SSID = sSID ?? throw new ArgumentNullException(nameof(sSID));
            SignalStrength = signalStrength;
        }

        public bool IsConnected { get; private set; }
        public string SSID { get; private set; }
        /// <summary>
        /// Signalstärke von 0-1. Je mehr, desto besser.
        /// </summary>
        public double SignalStrength { get; private set; }

    }
}
