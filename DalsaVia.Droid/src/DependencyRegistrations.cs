using Xamarin.Forms;

// The Android implementations of the app's Dependencies interfaces, found by DependencyService.
[assembly: Dependency(typeof(DalsaVia.Droid.BarcodeScanner))]
[assembly: Dependency(typeof(DalsaVia.Droid.FileSystem))]
[assembly: Dependency(typeof(DalsaVia.Droid.NotificationPlayer))]
[assembly: Dependency(typeof(DalsaVia.Droid.PhysicalKeyboard))]
[assembly: Dependency(typeof(DalsaVia.Droid.Picker))]
[assembly: Dependency(typeof(DalsaVia.Droid.SystemAPI))]
[assembly: Dependency(typeof(DalsaVia.Droid.WifiAPI))]
