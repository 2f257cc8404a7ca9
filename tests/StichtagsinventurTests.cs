using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using AIT2DataService;
using Xunit;

namespace DalsaVia.Tests
{
    public class StichtagsinventurTests
    {
        private const string Ibuprofen = "9001234001017", Tetanus = "9001234005053";

        /// <summary>
        /// Waits until the start menu is shown and takes input (its WLAN button is enabled).
        /// </summary>
        internal static string StartMenu(AppRun run)
        {
            for (int i = 0; i < 150 && !(run.Screen.StartsWith("== Start ==") && run.Screen.Contains("] WLAN")); i++)
                Thread.Sleep(200);
            return run.Screen;
        }

        /// <summary>
        /// Taps the first touchable whose text matches the pattern (a key of the app's keyboard, a date).
        /// </summary>
        internal static string Tap(AppRun run, string pattern) =>
            run.Do("tap " + Regex.Match(run.Screen, @"\[(\d+)\] " + pattern + @"\r?\n").Groups[1].Value);

        [Fact]
        public void CountIsUploadedAndShownAsBooked()
        {
            using var run = new AppRun();
            WifiTests.SetUp(run);
            DateTime start = DateTime.Today.AddDays(-3).AddHours(18);
            run.Do("tap Stichtagsinventur");
            Tap(run, @"\d\d\.\d\d\.\d{4}");
            run.Do($"date {start:yyyy-MM-dd}");
            Tap(run, @"\d\d:\d\d");
            run.Do("time 18:00");
            Assert.Contains($"Zählliste für {start:dd.MM.yyyy} - 18:00", run.Do("tap Inventurzählung starten"));
            Assert.Contains("Kühl-/Kaltware!", run.Do("scan " + Tetanus));
            run.Do("tap Ja");
            Tap(run, "3");
            Assert.Contains("Haben Sie die Zählung im Kühlschrank beendet?", run.Do("scan " + Ibuprofen));
            run.Do("tap Ja", "scan " + Ibuprofen);

            // The count is kept over a restart of the app: the committed Tetanus position.
            AndroidStandIn.Host.Launch<DalsaVia.Droid.MainActivity>();
            run.Device.Settle();
            StartMenu(run);
            Assert.Contains("Pkg 3", run.Do("tap Stichtagsinventur"));
            run.Do("scan " + Ibuprofen, "scan " + Ibuprofen, "tap Bestätigen");
            StartMenu(run);
            lock (run.Server.State)
            {
                Assert.Equal(new[] { (245871, 2), (731046, 3) }, run.Server.State.Stichtagszaehlungen
                    .Where(z => z.InventurStartUtc == start.ToUniversalTime()).Select(z => (z.ArtikelTypNr.Value, z.Menge)).OrderBy(z => z));
                Assert.Equal(2, new PharmacyService(run.Server.State).GetInvGebuchtFor(245871, start.ToUniversalTime()));
            }

            // No open count: the start page opens; a new count at the same start shows what is booked.
            Assert.Contains("Inventurbeginn wählen", run.Do("tap Stichtagsinventur"));
            Assert.Contains("gezählt/gebucht\n1\n/\n2\n", run.Do("tap Inventurzählung starten", "scan " + Ibuprofen).Replace("\r", ""));
        }

        [Fact]
        public void BackWithNothingCountedReturnsToTheStartPageAndSendsNothing()
        {
            using var run = new AppRun();
            WifiTests.SetUp(run);
            run.Do("tap Stichtagsinventur");
            Tap(run, @"\d\d:\d\d");
            run.Do("time 00:00");
            Assert.Contains("0 Positionen", run.Do("tap Inventurzählung starten"));
            Assert.StartsWith("== Inventurbeginn wählen ==", run.Do("tap Zurück"));
            lock (run.Server.State)
                Assert.Empty(run.Server.State.VerbuchteBelege);
            // The count was discarded: the start menu opens the start page again.
            run.Do("tap Zurück");
            StartMenu(run);
            Assert.StartsWith("== Inventurbeginn wählen ==", run.Do("tap Stichtagsinventur"));
        }
    }
}
