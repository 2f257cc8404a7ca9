/*
 * Hosts the Xamarin.Forms app in a full-screen, portrait-only activity and connects Android
 * hardware to shared app-level objects. OnCreate starts the runtime permission request for Wi-Fi
 * and storage, then sets up crash logging, the barcode hardware and other platform helpers while
 * that request is outstanding. It then awaits the answers, hands them to FileSystem and WifiAPI,
 * and loads the App. The barcode SDK calls back into OnBarcodeManagerCreated and
 * OnBarcodeDataReceived. Key presses are routed to PhysicalKeyboard and, when it exists, to the
 * dummy scanner.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using DalsaVia.Droid.Helper;
using System.Collections.Generic;
using DalsaVia.Dependencies;
using Microsoft.Extensions.Logging;
using Com.Ralraria.Bhtsdk.Barcode;
using Android.Util;
using Android.Views;
using Android.Widget;
using Prism;

namespace DalsaVia.Droid
{
    [Activity(Label = "DalsaVia", Icon = "@mipmap/dalsavia_logo", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, BarcodeManager_.IBarcodeManagerListener_, BarcodeScanner_.IBarcodeDataListener_
    {
        /// <summary>
        /// Android's permission answers reach this object through OnRequestPermissionsResult.
        /// </summary>
        private readonly AndroidPermissions androidPermissions = new AndroidPermissions();

        private BarcodeManager_ _barcodeManager;
        private BarcodeScanner_ _barcodeScanner;
        /// <summary>
        /// This is set only when BarcodeManager_.Create throws; otherwise it stays null and
        /// OnKeyDown skips it.
        /// </summary>
        private BarcodeScanner.DummyScanner _dummyScanner;


        /// <summary>
        /// Holds the root content view of the most recently created activity; OnCreate assigns it.
        /// </summary>
        public static View ContentView { get; private set; }



        /// <summary>
        /// Because the method is async void, it returns to Android at the first await, so
        /// LoadApplication runs only after the permission task has finished.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            SystemAPI.Context = this;
            // The tab and toolbar layouts have to be assigned before base.OnCreate.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);

            // Both handlers only log. The null-conditional call skips logging while
            // App.NativeLogger is not set.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                App.NativeLogger?.LogError("AppDomain.CurrentDomain.UnhandledException: {0}. IsTerminating: {1}", e.ExceptionObject, e.IsTerminating);
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
                App.NativeLogger?.LogError("AndroidEnvironment.UnhandledExceptionRaiser: {0}. Handled: {1}", e.Exception, e.Handled);
            
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            FileSystem.Context = this;


            // A HashSet drops permissions that both helpers request, so each permission is asked
            // for once.
            var permissionsToAskFor = new HashSet<string>(WifiAPI.RequestedPermissions.Concat(FileSystem.RequestedPermissions));
            // The task is not awaited yet, so the remaining setup runs while the request is still
            // pending.
            var task = androidPermissions.CheckAndAskForPermissions(this, permissionsToAskFor);


            ContentView = FindViewById<View>(Android.Resource.Id.Content);

            try
            {
                // The activity is passed as the listener, and the created manager arrives through
                // OnBarcodeManagerCreated.
                BarcodeManager_.Create(this, this);
            }
            catch (BarcodeException_ exception)
            {
                // This fallback is used where the scanner SDK fails, for example on an emulator;
                // OnKeyDown feeds it key presses.
                _dummyScanner = BarcodeScanner.InitializeDummy(this);
                Log.Error("BARCODE", "Fehler beim Erstellen des BarcodeManagers, Fehlercode: " + exception.ErrorCode, exception);
            }

            Picker.Context = this;
            NotificationPlayer.Initialize(this);
            global::Xamarin.Forms.Forms.Init(this, bundle);
            MR.Gestures.Android.Settings.LicenseKey = "YOUR-MR-GESTURES-LICENSE-KEY";


            // Permissions are stored before LoadApplication, so the App sees the final
            // HasPermission values from the start.
            var currentPermissions = await task;
            FileSystem.SetCurrentPermissions(currentPermissions);
            WifiAPI.SetCurrentPermissions(currentPermissions);

            LoadApplication(new App(new AndroidInitializer()));
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            androidPermissions.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public void OnBarcodeManagerCreated(BarcodeManager_ manager)
        {
            _barcodeManager = manager;

            try
            {
                var scanners = _barcodeManager.BarcodeScanners;
                // With no scanners, _barcodeScanner stays null and BarcodeScanner.Instance is not
                // initialized.
                if (scanners.Count > 0)
                {
                    _barcodeScanner = scanners[0];
                    _barcodeScanner.AddDataListener(this);
                    // The first scanner is claimed, closed, and then handed together with this
                    // activity to BarcodeScanner.Instance.
                    _barcodeScanner.Claim();
                    _barcodeScanner.Close();
                    BarcodeScanner.Instance.Initialize(_barcodeScanner, this);
                }
            }
            catch (BarcodeException_ exception)
            {
                Log.Error("BARCODE", "Fehler beim Erstellen des BarcodeScanners, Fehlercode: " + exception.ErrorCode, exception);
                // The toast informs the user on the device, while the log entry keeps the
                // exception.
                Toast.MakeText(this, "Fehler beim Initialisieren des Barcode-Scanners (Fehlercode: " + exception.ErrorCode + ")", ToastLength.Long).Show();
            }
        }

        public void OnBarcodeDataReceived(BarcodeDataReceivedEvent_ data)
        {
            // Passes every scan from the hardware scanner to the shared BarcodeScanner instance.
            BarcodeScanner.Instance.OnCodeScanned(data);
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            PhysicalKeyboard.Instance.OnKeyPressed(keyCode);

            _dummyScanner?.OnKeyPressed(keyCode); // Zum Testen mit einem Emulator

            // Returning true marks every key as handled, so the base activity's key handling never
            // runs.
            return true;
        }

        public override void OnBackPressed()
        {
            // The back key goes only to PhysicalKeyboard. Since base.OnBackPressed is not called,
            // the activity is not closed by it.
            PhysicalKeyboard.Instance.OnKeyPressed(Keycode.Back);
        }
    }
}
