// Stand-in for Realm .NET (package Realm): RealmConfiguration and the migration types.
using System;
using System.IO;

namespace Realms
{
    public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

    /// <summary>
    /// Where a realm lives. A relative path is placed in the personal folder, as Realm does (on
    /// Android the app's files folder; on Linux .NET gives $HOME/Documents, or $XDG_DOCUMENTS_DIR).
    /// </summary>
    public class RealmConfiguration
    {
        public RealmConfiguration(string optionalPath = null)
        {
            var path = string.IsNullOrEmpty(optionalPath) ? "default.realm" : optionalPath;
            if (!Path.IsPathRooted(path))
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify);
                path = Path.Combine(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder, path);
            }
            DatabasePath = Path.GetFullPath(path);
        }

        public string DatabasePath { get; }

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
