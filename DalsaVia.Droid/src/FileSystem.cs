/*
 * Reports Android storage paths and whether write access to external storage was granted.
 * MainActivity sets Context and passes the permission results to SetCurrentPermissions once the
 * permission request completes. Until then HasPermission reports false. InternalDirectory can only
 * be read after Context has been set.
 */
using System;
using System.Collections.Generic;
using DalsaVia.Dependencies;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using static Android.OS.Environment;

namespace DalsaVia.Droid
{
    public class FileSystem : IFileSystem
    {
        internal static string[] RequestedPermissions = { Android.Manifest.Permission.WriteExternalStorage };

        internal static Context Context { private get; set; }

        internal static void SetCurrentPermissions(IReadOnlyDictionary<string, Permission> currentPermissions)
        {
            // A permission missing from the dictionary defaults to -1, Android's denied value, so
            // it counts as not granted.
            var permissionWrite = currentPermissions.GetValueOrDefault(Android.Manifest.Permission.WriteExternalStorage, defaultValue: (Permission)(-1));
            _hasPermission = permissionWrite == Permission.Granted;
        }

        public string DownloadDirectory => GetExternalStoragePublicDirectory(DirectoryDownloads).AbsolutePath;
        public string ExternalStorageDirectory => Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        public string InternalDirectory => Context.FilesDir.AbsolutePath;

        /// <summary>
        /// This is static, so every FileSystem instance shares the value written by
        /// SetCurrentPermissions.
        /// </summary>
        private static bool _hasPermission;
        public bool HasPermission => _hasPermission;
    }
}
