// Stands in for Android.App, Android.Content, Android.Content.PM and Android.OS of Mono.Android: the
// activity lifecycle on the stand-in's main thread, the app context, broadcasts, runtime permissions,
// the package manager (read from the app's embedded AndroidManifest.xml), Build and the storage
// folders (under AndroidStandIn.Host.BaseFolder).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string ChangeWifiState = "android.permission.CHANGE_WIFI_STATE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WifiService = "wifi";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name == WifiService ? Android.Net.Wifi.WifiManager.Instance : null;
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers) Receivers.Add((receiver, filter, this));
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>
        /// Delivers the intent to each matching receiver on the main thread.
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> matching;
            lock (Receivers) matching = Receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            // As on a device, a receiver unregistered before delivery gets no queued broadcast.
            foreach (var r in matching)
                Host.Post(() =>
                {
                    lock (Receivers) if (!Receivers.Contains(r)) return;
                    r.Receiver.OnReceive(r.Context, intent);
                });
        }

        /// <summary>
        /// As on a device, the app's files folder is the runtime's personal folder, where Realm
        /// also keeps its files.
        /// </summary>
        public virtual Java.IO.File FilesDir => new Java.IO.File(System.IO.Directory.CreateDirectory(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.DoNotVerify)).FullName);

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual string PackageName => PackageManager.Instance.Manifest.Root.Attribute("package")?.Value;
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly string _action;

        public IntentFilter(string action)
        {
            _action = action;
        }

        public bool HasAction(string action) => _action == action;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    /// <summary>
    /// Answers from the AndroidManifest.xml that the launched app embeds (logical name
    /// "AndroidManifest.xml"), and keeps the runtime permission grants.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly HashSet<string> Granted = new HashSet<string>();
        internal static readonly PackageManager Instance = new PackageManager();
        private XDocument _manifest;

        /// <summary>
        /// Permissions that the user must grant at run time; all others are granted at install.
        /// </summary>
        internal static readonly HashSet<string> Dangerous = new HashSet<string> { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.WriteExternalStorage };

        internal XDocument Manifest
        {
            get
            {
                if (_manifest == null)
                {
                    var assembly = Host.AppAssembly ?? throw new InvalidOperationException("No app was launched.");
                    using var stream = assembly.GetManifestResourceStream("AndroidManifest.xml") ?? throw new InvalidOperationException(assembly.GetName().Name + " embeds no AndroidManifest.xml.");
                    _manifest = XDocument.Load(stream);
                }
                return _manifest;
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            CheckPackage(packageName);
            var root = Manifest.Root;
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = root.Attribute(AndroidNs + "versionName")?.Value,
                VersionCode = int.Parse(root.Attribute(AndroidNs + "versionCode")?.Value ?? "0")
            };
        }

        private void CheckPackage(string packageName)
        {
            if (packageName != Manifest.Root.Attribute("package")?.Value)
                throw new NameNotFoundException(packageName);
        }

        internal static Permission CheckPermission(string permission)
        {
            lock (Granted)
                return !Dangerous.Contains(permission) || Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        internal static Permission Answer(string permission, bool grant)
        {
            lock (Granted)
            {
                if (grant)
                    Granted.Add(permission);
                return CheckPermission(permission);
            }
        }

        /// <summary>
        /// Takes back every runtime grant, as on a fresh install.
        /// </summary>
        internal static void RevokeAll()
        {
            lock (Granted) Granted.Clear();
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.OS
{
    public interface IInterface : IJavaObject
    {
        IBinder AsBinder();
    }

    public interface IBinder : IInterface
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public static class Build
    {
        public static string Model => Host.DeviceModel;

        public static string Serial => Host.DeviceSerial;
    }

    /// <summary>
    /// The device's shared storage: the "sdcard" folder under the stand-in's base folder.
    /// </summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Host.Folder("sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Host.Folder(System.IO.Path.Combine("sdcard", type)));
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    /// <summary>
    /// The application context: one per process.
    /// </summary>
    public class Application : Context
    {
        private static readonly Application Instance = new Application();

        public static Context Context => Instance;
    }

    public class Activity : Context
    {
        private readonly ViewGroup _content;

        public Activity()
        {
            _content = new ViewGroup(this) { Id = Android.Resource.Id.Content };
        }

        public Window Window { get; } = new Window();

        public bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            Host.Activity = this;
            OnCreate(savedInstanceState);
            OnStart();
            OnResume();
        }

        internal void PerformDestroy()
        {
            if (IsDestroyed)
                return;
            OnPause();
            OnStop();
            OnDestroy();
            IsDestroyed = true;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return _content.FindViewById(id) as T;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        /// <summary>
        /// A key the activity leaves unhandled does the default: Back goes back.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (OnKeyDown(e.KeyCode, e))
                return true;
            if (e.KeyCode != Keycode.Back)
                return false;
            OnBackPressed();
            return true;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            Host.Post(PerformDestroy);
        }

        /// <summary>
        /// Destroys this instance and starts a new one of the same class in its place.
        /// </summary>
        public void Recreate()
        {
            Host.Post(() =>
            {
                PerformDestroy();
                ((Activity)System.Activator.CreateInstance(GetType())).PerformCreate(null);
            });
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => PackageManager.Answer(p, Host.GrantPermissions)).ToArray();
            Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    /// <summary>
    /// A dialog; the host sees the open one as Host.CurrentDialog.
    /// </summary>
    public class Dialog : Java.Lang.Object
    {
        private static readonly List<Dialog> Shown = new List<Dialog>();

        public Dialog(Context context)
        {
        }

        public event EventHandler CancelEvent;

        internal static Dialog Open
        {
            get { lock (Shown) return Shown.LastOrDefault(); }
        }

        internal static void CloseAll()
        {
            lock (Shown) Shown.Clear();
        }

        public void Show()
        {
            lock (Shown) Shown.Add(this);
        }

        public void Dismiss()
        {
            lock (Shown) Shown.Remove(this);
        }

        public void Cancel()
        {
            Dismiss();
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DatePickerDialog : Dialog
    {
        private readonly EventHandler<DateSetEventArgs> _callBack;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _callBack = callBack;
            Year = year;
            MonthOfYear = monthOfYear;
            DayOfMonth = dayOfMonth;
        }

        public int Year { get; private set; }

        /// <summary>
        /// 0 for January, as in Android.
        /// </summary>
        public int MonthOfYear { get; private set; }

        public int DayOfMonth { get; private set; }

        internal void Answer(DateTime? date)
        {
            if (date == null)
            {
                Cancel();
                return;
            }
            Year = date.Value.Year;
            MonthOfYear = date.Value.Month - 1;
            DayOfMonth = date.Value.Day;
            Dismiss();
            _callBack?.Invoke(this, new DateSetEventArgs(Year, MonthOfYear, DayOfMonth));
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                Month = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            /// <summary>
            /// 0 for January.
            /// </summary>
            public int Month { get; }

            public int DayOfMonth { get; }
        }
    }

    public class TimePickerDialog : Dialog
    {
        private readonly EventHandler<TimeSetEventArgs> _callBack;

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _callBack = callBack;
            HourOfDay = hourOfDay;
            Minute = minute;
        }

        public int HourOfDay { get; private set; }

        public int Minute { get; private set; }

        internal void Answer(TimeSpan? time)
        {
            if (time == null)
            {
                Cancel();
                return;
            }
            HourOfDay = time.Value.Hours;
            Minute = time.Value.Minutes;
            Dismiss();
            _callBack?.Invoke(this, new TimeSetEventArgs(HourOfDay, Minute));
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }

            public int Minute { get; }
        }
    }
}
