/*
 * Copies Realm database files from the settings database's directory into a new timestamped folder
 * under external storage, after first deleting backup folders older than 30 days. BackupAll passes
 * null so that every database file is copied, while BackupPart with a name copies only the
 * settings database and that one database. A failed folder cleanup is logged and does not stop the
 * backup. Any other failure is logged and returns 0, and otherwise the result is the number of
 * files copied.
 */
using DalsaVia.Persistence;
using BDS.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace DalsaVia.Services.Base
{
    public class RealmDiagnosticsService : IRealmDiagnosticsService
    {
        #region constructors and destructors

        public RealmDiagnosticsService(ILogger<IRealmDiagnosticsService> logger)
        {
            _logger = logger;
        }

        #endregion

        #region public and private methods

        public virtual int BackupAll()
        {
            // Null turns off the name filter in the copy loop.
            return BackupPart(null);
        }

        public virtual int BackupPart(string name)
        {
            try
            {
                var result = 0;
                var fileSystem = DependencyService.Get<Dependencies.IFileSystem>();
                // A folder stamped 31 days ago falls before this cutoff and is deleted, while one
                // stamped 29 days ago is kept.
                var cutoff = DateTime.Now.AddDays(-30);
                var baseFolder = Path.Combine(fileSystem.ExternalStorageDirectory, SUBFOLDER);

                // ordner bereinigen
                try
                {
                    if (Directory.Exists(baseFolder))
                    {
                        // Only names starting with the prefix are returned, so the Substring below
                        // always has enough characters.
                        var directories = new DirectoryInfo(baseFolder).GetDirectories(FOLDER_PREFIX + "*");
                        for (var i = 0; i < directories.Length; i++)
                        {
                            var directory = directories[i];
                            // This inner try logs a failed deletion and moves on to the remaining
                            // folders.
                            try
                            {
                                var dateString = directory.Name.Substring(FOLDER_PREFIX.Length);
                                var value = DateTime.MinValue;
                                // The length check and the exact parse skip folders whose suffix
                                // is not a full timestamp, so those folders are never deleted.
                                if (dateString.Length == DATE_FORMAT.Length &&
                                    DateTime.TryParseExact(dateString, DATE_FORMAT, _ci, DateTimeStyles.None, out value) &&
                                    value < cutoff)
                                {
                                    Directory.Delete(directory.FullName, true);
                                }
                            }
                            catch (Exception exOuter)
                            {
                                _logger.LogError(exOuter, "Fehler beim Bereinigen der Backupordner");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Fehler beim Bereinigen der Backupordner");
                }

                // ordner anlegen
                var folder = Path.Combine(baseFolder, FOLDER_PREFIX + DateTime.Now.ToString(DATE_FORMAT));
                if (!File.Exists(folder))
                {
                    // CreateDirectory also succeeds when the folder already exists, for example
                    // after a second backup within the same second.
                    Directory.CreateDirectory(folder);
                }

                // dateien sichern
                var files = new DirectoryInfo(Path.GetDirectoryName(RealmHelper.CreateConfiguration(RealmHelper.SETTINGS).DatabasePath)).GetFiles("*" + RealmHelper.EXT);

                // Each file's source path is rebuilt through CreateConfiguration from its file
                // name before it is copied.
                for (var i = 0; i < files.Length; i++)
                {
                    var file = files[i];
                    // With a name such as "orders", the settings file is always included alongside
                    // "orders" plus the extension.
                    if (name is null || file.Name == RealmHelper.SETTINGS_realm || file.Name == name + RealmHelper.EXT)
                    {
                        var settingsName = file.Name;
                        // Two backups within the same second share a folder; the later copy wins.
                        File.Copy(RealmHelper.CreateConfiguration(settingsName).DatabasePath, Path.Combine(folder, settingsName), true);
                        // The count covers only files actually copied, which is what callers
                        // receive.
                        result++;
                    }
                }

                // ergebnis
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Sichern der Datenbank");
                // Files copied before the failure stay in the backup folder, yet the result is
                // still 0.
                return 0;
            }
        }

        #endregion

        #region member

        /// <summary>
        /// This fixed culture is used to parse folder timestamps during cleanup.
        /// </summary>
        private static readonly CultureInfo _ci = new CultureInfo("de-AT");
        protected readonly ILogger _logger;

        private const string SUBFOLDER = "DalsaVia";
        private const string FOLDER_PREFIX = "backup_";
        /// <summary>
        /// The 14-character length of this format must match the folder suffix for cleanup to
        /// consider it.
        /// </summary>
        private const string DATE_FORMAT = "yyyyMMddHHmmss";

        #endregion
    }
}
