using System.Linq;
using System.Text.RegularExpressions;
using AIT2DataService;
using Xunit;

namespace DalsaVia.Tests
{
    /// <summary>
    /// Steps shared by the job tests: the app set up on its WLAN page, taps by a touchable's exact
    /// text, a restart, and an article's stock per location on the server.
    /// </summary>
    internal static class JobSteps
    {
        public static AppRun Start()
        {
            var run = new AppRun("ait2.json");
            WifiTests.SetUp(run);
            return run;
        }

        /// <summary>
        /// Taps the nth touchable that shows exactly this text (keyboard keys, the +/- buttons).
        /// </summary>
        public static string Tap(this AppRun run, string text, int nth = 0)
        {
            var found = Regex.Matches(run.Screen, @"^\[(\d+)\] " + Regex.Escape(text) + "$", RegexOptions.Multiline);
            return run.Do("tap " + found[nth].Groups[1].Value);
        }

        public static string Keys(this AppRun run, string keys)
        {
            foreach (char key in keys)
                run.Tap(key.ToString());
            return run.Screen;
        }

        public static void Restart(this AppRun run)
        {
            AndroidStandIn.Host.Launch<DalsaVia.Droid.MainActivity>();
            run.AtStart();
        }

        /// <summary>
        /// Waits for the start menu and its loading.
        /// </summary>
        public static string AtStart(this AppRun run)
        {
            run.Device.WaitFor("Wareneingang");
            run.Device.Settle();
            return run.Screen;
        }

        public static ArtikelData Artikel(this AppRun run, int pzn)
        {
            lock (run.Server.State)
                return run.Server.State.Artikel.Single(a => a.PZN == pzn);
        }

        public static string Lager(this AppRun run, int pzn)
        {
            lock (run.Server.State)
                return string.Join(" ", run.Artikel(pzn).Lager.OrderBy(l => l.Lagerort).Select(l => l.Lagerort + " " + l.Menge));
        }
    }

    public class UmlagerungTests
    {
        [Fact]
        public void TransferToSichtwahlSurvivesARestartAndMovesTheServersStock()
        {
            using var run = JobSteps.Start();
            run.Do("tap Umlagerung", "tap SW", "scan 9001234001017", "tap Tastatur");
            Assert.Contains("UML 8", run.Screen);
            // Ibuprofen holds 10 on its shelf: 12 offers to raise the capacity.
            Assert.Contains("Kapazität überschritten", run.Keys("12"));
            Assert.Contains("neu 12", run.Do("tap Ja"));
            run.Do("scan 9001234004049");
            Assert.Contains("von FW", run.Keys("14"));
            run.Do("tap OK");
            run.Restart();
            Assert.Contains("2 Positionen, Pkg 26", run.Do("tap Umlagerung"));
            run.Do("tap Bestätigen");
            run.AtStart();
            Assert.Contains("Wohin wird umgelagert?", run.Do("tap Umlagerung"));
            Assert.Equal(12, run.Artikel(2458714).VerkaufsLagerKapazitaet);
            Assert.Equal("SW 12 VL 20", run.Lager(2458714));
            Assert.Equal("SW 14 VL 28", run.Lager(6231858));
            Assert.Empty(AndroidStandIn.Host.Crashes);
        }

        [Fact]
        public void QuantityAboveTheStockOrWithoutVorratslagerIsRefused()
        {
            using var run = JobSteps.Start();
            // An expiry-month code on the empty list changes nothing, and the next scan is taken.
            run.Do("tap Umlagerung", "tap SW", "scan 2610000000074 EAN13", "scan 9001234001017", "tap Tastatur");
            Assert.Contains("Eine Menge von 32 darf daher nicht überschritten werden.", run.Keys("99"));
            Assert.Contains("UML 9", run.Do("back"));
            run.Do("scan 9001234002021");
            Assert.Contains("Weil für den Artikel kein Vorratslager definiert ist", run.Keys("1"));
            Assert.Contains("UML 5", run.Do("back"));
            lock (run.Server.State)
                Assert.Empty(run.Server.State.Buchungen);
        }
    }
}
