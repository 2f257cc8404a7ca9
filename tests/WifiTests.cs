/*
 * Covers the first-run WLAN page and what happens after it. SetUp types the network password and
 * the test server's address, confirms, and waits for the pharmacy name from the server's data;
 * WareneingangTests reuses it. The first test checks the screen, the joined network and the files
 * written in the device folder. It then starts a new device on that folder to check that the app
 * rejoins. The second test points the app at a port with no listener.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DalsaVia.Tests
{
    public class WifiTests
    {
        /// <summary>
        /// The first run's set-up on the WLAN page (network, password, server); gives the start
        /// menu of the restarted app.
        /// </summary>
        public static string SetUp(AppRun run)
        {
            run.Do("tap Apotheke", "enter 3 geheim", "enter 4 127.0.0.1:" + run.Server.Port, "tap Bestätigen");
            // The name comes from the server's data, so seeing it shows that the app has loaded
            // data from the server.
            run.Device.WaitFor(run.Server.State.Apotheke.ApothekenName);
            run.Device.Settle();
            return run.Screen;
        }

        [Fact]
        public void FirstRunConnectsWlanAndServerAndRestartsToTheStartMenu()
        {
            using var run = new AppRun("ait2.json");
            Assert.Contains("WLAN wählen", run.Screen);
            string screen = SetUp(run);
            Assert.Contains("Apotheke zum Löwen", screen);
            Assert.Contains("Umlagerung", screen);
            Assert.Equal("Apotheke", AndroidStandIn.Host.Wifi.ConnectedSsid);
            Assert.Equal("127.0.0.1:" + run.Server.Port, File.ReadAllText(Path.Combine(run.Folder, "Documents", "server.config")));
            Assert.Contains("\"Betriebsnummer\":" + run.Server.State.Apotheke.Betriebsnummer, File.ReadAllText(Path.Combine(run.Folder, "Documents", "settings.realm")));
            // A second start on the same device folder rejoins the saved WLAN: the header shows the pharmacy.
            AndroidStandIn.Host.Reset();
            // The new device knows the network's password, the same one that SetUp typed, so the
            // app can rejoin with the saved settings.
            var again = new Host.Device(run.Folder, new Dictionary<string, string> { ["Apotheke"] = "geheim" });
            again.Start();
            screen = again.WaitFor("Apotheke zum Löwen");
            Assert.Contains("Apotheke zum Löwen", screen);
            Assert.DoesNotContain("Verbindung getrennt", screen);
        }

        [Fact]
        public void UnreachableServerAsksWhetherToGoOn()
        {
            using var run = new AppRun("ait2.json");
            // Port 0 lets the system pick a free port. Stopping the listener right away leaves an
            // address on which nothing answers.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string server = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Contains("Soll trotzdem fortgefahren werden?", run.Do("tap Apotheke", "enter 3 geheim", "enter 4 " + server, "tap Bestätigen"));
            // Abbrechen stays on the page; Fortfahren restarts the app, which finds no server.
            Assert.Contains("Server: " + server, run.Do("tap Abbrechen"));
            run.Do("tap Bestätigen", "tap Fortfahren");
            // The wait limit is raised to 40 here, since the restarted app first has to fail to
            // reach the server.
            Assert.Contains("-- Keine Verbindung zum Server --", run.Device.WaitFor("Weiter", 40));
            Assert.Contains("Verbinden", run.Do("tap Weiter"));
            Assert.Contains("WLAN wählen", run.Do("tap Verbinden"));
        }
    }
}
