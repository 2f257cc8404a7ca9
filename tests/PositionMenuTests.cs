using System.Linq;
using Xunit;

namespace DalsaVia.Tests
{
    /// <summary>
    /// The position menu of a list page (here Sichtkontrolle) on Ibuprofen: Sichtwahl 8, Vorratslager 24, capacity 10.
    /// </summary>
    public class PositionMenuTests
    {
        /// <summary>
        /// An empty quantity types no key, so the position keeps the quantity the scan alone gave
        /// it.
        /// </summary>
        private static AppRun OnIbuprofen(string quantity = "")
        {
            var run = JobSteps.Start();
            run.Do("tap Sichtkontrolle", "tap Sichtwahl", "scan 9001234001017");
            run.Keys(quantity);
            run.Do("tap Position");
            return run;
        }

        [Fact]
        public void StockCorrectionSetsTheServersStockWithTheChosenReason()
        {
            using var run = OnIbuprofen();
            Assert.Contains("Grund wählen:", run.Do("tap Lagerkorrektur"));
            // Three taps on the first Grid button take the proposed stock from 8 to 5, as the
            // booking below confirms.
            for (int i = 0; i < 3; i++)
                run.Tap("Grid", 0);
            run.Do("enter Grund Bruch", "enter Benutzer Maria Huber", "tap Bestätigen");
            Assert.Contains("Kontrolle in Sichtwahl", run.Screen);
            // Only the Sichtwahl stock changed, from 8 to 5, while Vorratslager stays at 24.
            Assert.Equal("SW 5 VL 24", run.Lager(2458714));
            var buchung = run.Server.State.Buchungen.Single(b => b.Lagerort == "SW");
            Assert.Equal((8, 5, "Bruch", "Maria Huber"), (buchung.Vorher, buchung.Nachher, buchung.Grund, buchung.Benutzer));
        }

        [Fact]
        public void ShelfCapacityProposesTheCountedQuantityAndSetsTheServersCapacity()
        {
            using var run = OnIbuprofen("3");
            // The page proposes the position's quantity as the new capacity.
            Assert.Contains("SW\n3\n", run.Do("tap Lagerkapazität"));
            // Nine taps on the second Grid button raise the proposed capacity from the counted 3
            // to 12.
            for (int i = 0; i < 9; i++)
                run.Tap("Grid", 1);
            Assert.Contains("Lagerkapazität 12", run.Do("tap Kapazität ändern"));
            // The capacity is checked in the server's article data, not only on the page.
            Assert.Equal(12, run.Artikel(2458714).VerkaufsLagerKapazitaet);
        }

        [Fact]
        public void StockTakeNoteIsRecordedForTheArticle()
        {
            using var run = OnIbuprofen();
            run.Do("tap Inventurvormerkung");
            // The note is recorded by the article type number 245871, not by the PZN 2458714 used
            // elsewhere here.
            lock (run.Server.State)
                Assert.Equal(new[] { 245871 }, run.Server.State.Inventurvormerkungen);
        }

        [Fact]
        public void OrderFromSichtkontrolleIsRecorded()
        {
            using var run = OnIbuprofen();
            Assert.Contains("0 Packungen bestellen", run.Do("tap Bestellen"));
            run.Keys("3");
            Assert.Contains("Kontrolle in Sichtwahl", run.Do("tap Bestätigen"));
            // Single also proves that exactly one order was sent.
            var order = run.Server.State.Nachbestellungen.Single();
            Assert.Equal((2458714, 3), (order.PZN, order.Menge));
        }

        [Fact]
        public void NoQuantityOrNoReasonOffersNoConfirmAndSendsNothing()
        {
            using var run = OnIbuprofen();
            run.Do("tap Bestellen");
            // With a quantity of 0 the order page offers no Bestätigen at all.
            Assert.DoesNotContain("Bestätigen", run.Keys("0"));
            run.Do("tap OK", "back", "tap Position", "tap Lagerkorrektur");
            run.Tap("Grid", 0);
            // A user name without a Grund entered still brings up no Bestätigen.
            Assert.DoesNotContain("Bestätigen", run.Do("enter Benutzer Maria Huber"));
            // The unknown code 4150123456782 adds a position without an article, for which the
            // menu refuses to order.
            run.Do("back", "scan 4150123456782", "tap Position", "tap Bestellen");
            Assert.Contains("Bitte wählen Sie eine Position mit Artikel aus.", run.Screen);
            // Orders and bookings are joined into one sequence so that a single Empty covers both.
            lock (run.Server.State)
                Assert.Empty(run.Server.State.Nachbestellungen.Cast<object>().Concat(run.Server.State.Buchungen));
        }
    }
}
