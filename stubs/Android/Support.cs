// Stands in for ActivityCompat and ContextCompat of the Xamarin.Android.Support.v4 libraries: runtime
// permission checks and prompts, answered as AndroidStandIn.Host.GrantPermissions says.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Shows the prompt; the answer reaches the activity's OnRequestPermissionsResult later on
        /// the main thread.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            activity.RequestPermissions(permissions, requestCode);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return PackageManager.CheckPermission(permission);
        }
    }
}
