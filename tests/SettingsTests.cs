/*
 * Checks that settings changed in the app are written to settings.realm in the Documents folder,
 * survive a relaunch and change how list pages name locations. It also checks that the Info page
 * shows the service version and copies every realm file into one backup folder on the emulated sd
 * card.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DalsaVia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ChangedSettingsSurviveARestartAndShowInAListPage()
        {
            using var run = new AppRun("ait2.json");
            WifiTests.SetUp(run);
            // With default settings the location shows its short name LA.
            Assert.Contains("[6] LA", run.Do("tap Umlagerung"));
            run.Do("tap Zurück", "tap Menü", "tap Einstellungen", "enter Lagerort Bezeichnung", "enter Sollbestand pro Lager anzeigen", "tap Bestätigen");
            // Relaunching and waiting for the app to settle makes it read the settings from disk
            // again.
            AndroidStandIn.Host.Launch<DalsaVia.Droid.MainActivity>();
            run.Device.Settle();
            Assert.Contains("[6] Lager", run.Do("tap Umlagerung"));
            string settings = File.ReadAllText(Path.Combine(run.Folder, "Documents", "settings.realm"));
            Assert.Contains("\"LagerortBezeichnung\":1", settings);
            Assert.Contains("\"SollBestandAnzeigenTyp\":2", settings);
        }

        [Fact]
        public void InfoShowsVersionsAndBacksUpTheRealmFiles()
        {
            using var run = new AppRun("ait2.json");
            WifiTests.SetUp(run);
            Assert.Contains("Service-Versionen: 9", run.Do("tap Menü", "tap Info"));
            var realms = Directory.GetFiles(Path.Combine(run.Folder, "Documents"), "*.realm").Select(Path.GetFileName).OrderBy(n => n).ToList();
            // The expected count is the number of realm files present before copying, e.g. three
            // files give "Es wurden 3 Datenbanken kopiert!".
            Assert.Contains($"Es wurden {realms.Count} Datenbanken kopiert!", run.Do("tap Kopieren", "tap interne Datenbank"));
            string backup = Directory.GetDirectories(Path.Combine(run.Folder, "sdcard", "DalsaVia"), "backup_*").Single();
            Assert.Equal(realms, Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
