/*
 * Drives a goods receipt through the app and checks both the screens and the server's stored
 * state. Start opens a run on the given data file, waits for the WLAN page, does the first-run
 * set-up from WifiTests, and waits for the start menu. Go is the step helper that each test uses
 * to send input and wait for an answer. Lager and Eingegangen then read the stock and the order
 * flags that confirming a receipt should have changed.
 */
using System.Linq;
using Xunit;

namespace DalsaVia.Tests
{
    /// <summary>
    /// Goods receipt in both order-selection variants, through the app as host/ starts it.
    /// </summary>
    public class WareneingangTests
    {
        /// <summary>
        /// Returns the run sitting on the start menu, so each test begins with the same set-up on a
        /// fresh device.
        /// </summary>
        private static AppRun Start(string data)
        {
            var run = new AppRun(data);
            Go(run, "Apotheke");
            WifiTests.SetUp(run);
            Go(run, "Wareneingang");
            return run;
        }

        // Waits for a page to show the text and to take input.
        private static string Go(AppRun run, string text, string input = null)
        {
            // With no input this only waits, which is how Start waits for a page that opens on its
            // own.
            if (input != null)
                run.Do(input);
            run.Device.WaitFor(text);
            run.Device.Settle();
            return run.Screen;
        }

        private static int Lager(AppRun run, int pzn, string lagerort)
        {
            // The state is read under its own lock, so the read does not interleave with other
            // code that locks the same object. Single throws if the article has no entry, or more
            // than one entry, for that storage place.
            lock (run.Server.State)
                return run.Artikel(pzn).Lager.Single(l => l.Lagerort == lagerort).Menge;
        }

        private static bool Eingegangen(AppRun run, string vorgang)
        {
            lock (run.Server.State)
                return run.Server.State.Bestellungen.Single(b => b.VorgangsNummer == vorgang).Eingegangen;
        }

        [Fact]
        public void Ait2ReceiptWithExpiryBooksStockAndSurvivesRestart()
        {
            using AppRun run = Start("ait2.json");
            // Scanning Amoxicillin's code must skip the order list, since that article is in only
            // one order.
            Go(run, "B-24002", "tap Wareneingang");
            // Amoxicillin is only in B-24002: its code opens that order at once.
            Assert.Contains("Bestellung B-24002", Go(run, "Amoxicillin", "scan 9001234003035"));
            Assert.Contains("Lager 10", run.Device.WaitFor("Lager 10"));
            run.Tap("2");
            run.Do("tap Datum");
            run.Tap("Dez");
            // Picking a month and then a year sets the expiry, and the screen shows it as
            // month.year.
            Assert.Contains("Verfall  12.2028", run.Tap("2028"));
            for (int i = 1; i <= 3; i++)
                run.Do($"scan (01)09001234005053(17)281200(10)CH1(21)SN{i} DATAMATRIX");
            Assert.Contains("WE 3", run.Screen);
            Go(run, "Unterbrechen", "tap Zurück");
            Go(run, "== Start ==", "tap Unterbrechen");

            // Launching the activity again restarts the app, so the following lines check that the
            // interrupted receipt is still there.
            AndroidStandIn.Host.Launch<DalsaVia.Droid.MainActivity>();
            Go(run, "Wareneingang");
            Assert.Contains("2 Positionen, Pkg 5", Go(run, "Positionen", "tap Wareneingang"));
            Go(run, "== Start ==", "tap Bestätigen");

            Assert.Equal(6, Lager(run, 4029130, "LA"));
            Assert.Equal(5, Lager(run, 7310465, "LA"));
            Assert.True(Eingegangen(run, "B-24002"));
            Assert.Contains("== Bestellung wählen ==", Go(run, "B-24001", "tap Wareneingang"));
        }

        [Fact]
        public void AitReceiptOfTwoCallTimesBooksStock()
        {
            using AppRun run = Start("ait.json");
            Go(run, "Pharma-Großhandel Süd", "tap Wareneingang");
            // Both call times of one supplier are chosen, so a single receipt covers the orders
            // R-0930 and R-1400.
            run.Do("tap Pharma-Großhandel Süd", "tap 11.03.2025 - 09:30", "tap 11.03.2025 - 14:00");
            Assert.Contains("Mehrere Rufzeiten - Pharma-Großhandel Süd", Go(run, "Positionen", "tap Wareneingang starten"));
            Assert.Contains("bestellt 8", run.Do("scan 9001234002021"));
            run.Tap("8");
            run.Do("scan 9001234001017");
            run.Keys("10");
            Go(run, "== Start ==", "tap Bestätigen");

            Assert.Equal(13, Lager(run, 3184029, "SW"));
            Assert.Equal(18, Lager(run, 2458714, "SW"));
            // One confirmation must mark both call-time orders as received.
            Assert.True(Eingegangen(run, "R-0930") && Eingegangen(run, "R-1400"));
            Assert.Contains("== Bestellung wählen ==", Go(run, "Lieferanten", "tap Wareneingang"));
        }

        [Fact]
        public void CodeOfNoOrderedArticleIsRejected()
        {
            using AppRun run = Start("ait2.json");
            Go(run, "B-24001", "tap Wareneingang");
            string screen = run.Do("scan 4006381333931");
            Assert.Contains("Der gescannte Artikel ist in keiner Bestellung.", screen);
            // The order list is still shown after the rejection.
            Assert.Contains("[3] B-24001", screen);
            run.Do("tap Zurück");
            Go(run, "== Start ==", "tap Zurück");
            // Leaving and reopening goods receipt shows the order selection again, so the rejected
            // scan left no receipt open.
            Assert.Contains("== Bestellung wählen ==", Go(run, "B-24001", "tap Wareneingang"));
        }
    }
}
