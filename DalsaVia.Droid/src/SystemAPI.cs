using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using DalsaVia.Dependencies;

namespace DalsaVia.Droid
{
    /// <summary>
    /// Version and build number from the installed package, the commit from the assembly's
    /// informational version ("version+commit", empty when the build set none), device name and
    /// serial from Build. Context must be set first; MainActivity sets it in OnCreate.
    /// </summary>
    public class SystemAPI : ISystemAPI
    {
        internal static Context Context { private get; set; }

        private static Android.Content.PM.PackageInfo PackageInfo => Context.PackageManager.GetPackageInfo(Context.PackageName, 0);

        public string VersionNumber => PackageInfo.VersionName;

        public int BuildNumber => PackageInfo.VersionCode;

        public string CommitID => typeof(SystemAPI).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+').ElementAtOrDefault(1) ?? "";

        public string CommitIDShort => CommitID.Length > 7 ? CommitID.Substring(0, 7) : CommitID;

        public string DeviceName => Build.Model;

        public string DeviceSerialNumber => Build.Serial;

        /// <summary>
        /// Starts the activity anew, which loads the app again with the changed settings.
        /// </summary>
        public void RebootApp()
        {
            ((Activity)Context).Recreate();
        }
    }
}
