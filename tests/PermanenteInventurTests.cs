using System.Linq;
using AIT2DataService;
using Xunit;
using static DalsaVia.Tests.StichtagsinventurTests;

namespace DalsaVia.Tests
{
    public class PermanenteInventurTests
    {
        private static (int, string, int)[] Booked(AppRun run, string liste)
        {
            lock (run.Server.State)
                return run.Server.State.Buchungen.Where(b => b.Art == "Permanente Inventur " + liste)
                    .Select(b => (b.ArtikelTypNr, b.Lagerort, b.Nachher)).OrderBy(b => b).ToArray();
        }

        [Fact]
        public void CountedListIsBookedAndTheOtherListOpensDirectly()
        {
            using var run = new AppRun();
            WifiTests.SetUp(run);
            Assert.Contains("PI-SW bis 31.12.2030", run.Do("tap Permanente Inventur"));
            Assert.Contains("An welchem Lagerort wird gezählt?", run.Do("tap PI-VL bis"));
            Assert.Contains("Amoxicillin", run.Do("tap VL"));
            Tap(run, "7");
            run.Do("tap OK");
            Assert.Contains("Salbeitee 20 Filterbeutel 0", run.Do("tap Position", "tap Überspringen"));
            // The skipped article comes again after the others.
            Assert.Contains("Ibuprofen 400 mg Filmtabletten 30 St 0", run.Do("scan 9001234004049", "scan 9001234004049", "tap OK"));

            // The open list survives a restart; the skipped Ibuprofen is still to count.
            AndroidStandIn.Host.Launch<DalsaVia.Droid.MainActivity>();
            run.Device.Settle();
            StartMenu(run);
            Assert.Contains("2 von 3 Positionen", run.Do("tap Permanente Inventur"));
            Assert.Contains("Soll 32", run.Do("tap VL"));
            // Sollbestand per location (Vorratslager 24) after the setting changes.
            run.Do("tap Menü", "tap Einstellungen", "enter Sollbestand pro Lager anzeigen", "tap Bestätigen");
            Assert.Contains("Soll 24", run.Device.WaitFor("Soll 24"));
            Tap(run, "3");
            run.Do("tap Bestätigen");
            StartMenu(run);
            Assert.Equal(new[] { (245871, "VL", 3), (402913, "VL", 7), (623185, "VL", 2) }, Booked(run, "PI-VL"));
            lock (run.Server.State)
                Assert.Equal("PI-SW", run.Server.State.PermanenteInventuren.Single().Id);
            // No open list: the only list left opens directly.
            Assert.Contains("0 von 2 Positionen", run.Do("tap Permanente Inventur"));
        }

        [Fact]
        public void PartialUploadBooksTheCountedArticlesAndLeavesTheRest()
        {
            using var run = new AppRun();
            WifiTests.SetUp(run);
            run.Do("tap Permanente Inventur", "tap PI-SW bis", "tap SW");
            // Sollbestand per location: each article shows its own stock at SW, Ibuprofen 8 and then Paracetamol 5.
            run.Do("tap Menü", "tap Einstellungen", "enter Sollbestand pro Lager anzeigen", "tap Bestätigen");
            Assert.Contains("Soll 8", run.Device.WaitFor("Soll 8"));
            // A code of an article not on the list: the page's message, nothing counted.
            Assert.Contains("Tetanus-Impfstoff Fertigspritze 1 St ist nicht in der aktuellen Erfassungsliste.", run.Do("scan 9001234005053"));
            Assert.Contains("Pkg 0", run.Do("tap Weiter"));
            Tap(run, "6");
            run.Do("tap OK");
            Assert.Contains("Soll 5", run.Device.WaitFor("Soll 5", 5));
            Assert.Contains("1 vollständig gezählter Artikel gespeichert und 1 unvollständig gezählter Artikel verworfen.", run.Do("tap Bestätigen"));
            run.Do("tap Übernehmen");
            StartMenu(run);
            Assert.Equal(new[] { (245871, "SW", 6) }, Booked(run, "PI-SW"));
            lock (run.Server.State)
                Assert.Equal(3184029, run.Server.State.PermanenteInventuren.Single(i => i.Id == "PI-SW").Positionen.Single().PZN);
            // The rest stays open on the server, not in the app.
            Assert.Contains("PI-SW bis 31.12.2030", run.Do("tap Permanente Inventur"));
            Assert.Contains("0 von 1 Positionen", run.Do("tap PI-SW bis"));
        }
    }
}
