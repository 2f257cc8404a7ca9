// Stands in for MR.Gestures.Android.Settings of the MR.Gestures package (not served here): the key is
// only kept; no licence check is made.
namespace MR.Gestures.Android
{
    public static class Settings
    {
        public static string LicenseKey { get; set; }
    }
}
