// Stand-in for Realm .NET (package Realm): RealmConfiguration and the migration types.
using System;
using System.IO;

namespace Realms
{
    public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

    /// <summary>
    /// Where a realm lives. A relative path is placed in the personal folder, as Realm does (on
    /// Android the app's files folder; on Linux .NET gives $HOME/Documents, or $XDG_DOCUMENTS_DIR).
    /// The folder is looked up when the path is read, so a configuration kept in a static field
    /// follows the device that runs now (tests start several in one process).
    /// </summary>
    public class RealmConfiguration
    {
        private readonly string _path;

        public RealmConfiguration(string optionalPath = null)
        {
            _path = string.IsNullOrEmpty(optionalPath) ? "default.realm" : optionalPath;
        }

        public string DatabasePath
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify);
                return Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder, _path));
            }
        }

        public ulong SchemaVersion { get; set; }

        /// <summary>Kept for the callers; the stand-in never calls it, since its files are always current.</summary>
        public MigrationCallbackDelegate MigrationCallback { get; set; }

        public Type[] ObjectClasses { get; set; }
    }

    public class Migration
    {
        internal Migration(Realm oldRealm, Realm newRealm)
        {
            OldRealm = oldRealm;
            NewRealm = newRealm;
        }

        public Realm OldRealm { get; }

        public Realm NewRealm { get; }
    }
}
