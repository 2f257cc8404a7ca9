using Xunit;

namespace DalsaVia.Tests
{
    public class SichtkontrolleTests
    {
        [Fact]
        public void RestockListIsSubmittedAndItsKeptRestSurvivesARestart()
        {
            using var run = JobSteps.Start();
            // A code of no known article, scanned twice: the list keeps it, the restock list leaves it out.
            run.Do("tap Sichtkontrolle", "tap Sichtwahl", "scan 4150123456782", "scan 4150123456782");
            Assert.Contains("Code anlernen!", run.Screen);
            // Back from the settings, the page reloads the locations of the known articles only.
            run.Do("tap Menü", "tap Einstellungen", "back");
            run.Do("scan 9001234001017");
            run.Keys("2");
            run.Do("scan 9001234004049");
            run.Keys("4");
            Assert.Contains("Von welchem Lagerort wird nachgeräumt?", run.Do("tap Bestätigen"));
            Assert.Contains("nachräumen 2", run.Do("tap VL"));
            // 99 is above the stock: the alert covers the page, and its Bestätigen undoes the last digit.
            string alert = run.Keys("99");
            Assert.Contains("Lagerstand darf nicht geändert werden", alert);
            Assert.DoesNotContain("[2]", alert);
            Assert.Contains("NRL 9", run.Do("tap Bestätigen"));
            run.Keys("C2");
            Assert.Contains("1 von 2 Positionen erledigt", run.Do("tap OK"));
            Assert.Contains("Sollen die nicht nachgeräumten Mengen behalten oder verworfen werden?", run.Do("tap Bestätigen"));
            run.Do("tap Behalten");
            run.AtStart();
            // Ibuprofen's shelf gets the 2 from its Vorratslager; Salbeitee stays on the list.
            Assert.Equal("SW 10 VL 22", run.Lager(2458714));
            Assert.Equal("FW 12 VL 30", run.Lager(6231858));
            run.Restart();
            string screen = run.Do("tap Sichtkontrolle");
            Assert.Contains("Nachräumen", screen);
            Assert.Contains("0 von 1 Positionen erledigt", screen);
            Assert.Empty(AndroidStandIn.Host.Crashes);
        }

        [Fact]
        public void PrescriptionArticleInSichtwahlIsWarnedAboutAndTheClearedListStaysEmpty()
        {
            using var run = JobSteps.Start();
            // An expiry-month code (EAN13 261...) on the empty list changes nothing, and the next scans are taken.
            run.Do("tap Sichtkontrolle", "tap Sichtwahl", "scan 2610000000074 EAN13", "scan 9001234001017", "scan 9001234003035");
            Assert.Contains("Amoxicillin 1000 mg Filmtabletten 12 St ist ein rezeptpflichtiger Artikel und sollte sich nicht in der Sichtwahl befinden.", run.Screen);
            Assert.Contains("In welchem Bereich wird kontrolliert?", run.Do("tap Ja"));
            Assert.Contains("Kontrolle in Lager", run.Do("tap Lager"));
            run.Do("tap Position", "tap Leeren", "tap Menü", "tap Einstellungen");
            // The scanner still runs, and the settings page refuses its scan with a toast.
            Assert.Contains("(Toast) Der Scan wurde nicht verarbeitet. Auf dieser Seite werden keine Scans verarbeitet.", run.Do("scan 9001234001017"));
            run.Restart();
            Assert.Contains("Keine Position hinzugefügt.", run.Do("tap Sichtkontrolle"));
            Assert.Empty(AndroidStandIn.Host.Crashes);
        }
    }
}
