// Stands in for Android's process, main thread and the device's user: not an Android API, but the
// side a host program (host/, tests) drives. It starts activities on one main thread, answers
// alerts, pickers and permission prompts, feeds the scanner, sets up WLAN networks and folders, and
// shows what the device showed (toasts, sounds, the page).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidStandIn
{
    public static class Host
    {
        internal static readonly object Gate = new object();
        private static readonly List<AlertArguments> _alerts = new List<AlertArguments>();
        private static readonly List<string> _toasts = new List<string>();
        private static readonly List<string> _sounds = new List<string>();
        private static readonly List<Exception> _crashes = new List<Exception>();
        private static string _baseFolder;

        /// <summary>
        /// The folder that holds the device's shared storage (sdcard, sdcard/Download) and
        /// logcat.txt: DALSAVIA_ANDROID_HOME, else "dalsavia-android" under the temp folder.
        /// </summary>
        public static string BaseFolder
        {
            get => _baseFolder ??= System.Environment.GetEnvironmentVariable("DALSAVIA_ANDROID_HOME") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dalsavia-android");
            set => _baseFolder = value;
        }

        /// <summary>
        /// How the user answers a runtime permission prompt.
        /// </summary>
        public static bool GrantPermissions { get; set; } = true;

        /// <summary>
        /// False: the device has no scanner, so BarcodeManager_.Create throws.
        /// </summary>
        public static bool HasScanner { get; set; } = true;

        public static string DeviceModel { get; set; } = "Android stand-in";

        public static string DeviceSerial { get; set; } = System.Environment.MachineName;

        /// <summary>
        /// Titles of the notification tones installed on the device.
        /// </summary>
        public static List<string> NotificationTones { get; } = new List<string> { "Zirconium" };

        /// <summary>
        /// The WLAN networks in reach and the device's saved ones.
        /// </summary>
        public static WifiDevice Wifi => WifiDevice.Instance;

        /// <summary>
        /// The activity shown (the latest one started or recreated).
        /// </summary>
        public static Activity Activity { get; internal set; }

        internal static System.Reflection.Assembly AppAssembly { get; private set; }

        /// <summary>
        /// Creates the activity on the main thread and runs OnCreate, OnStart and OnResume; an
        /// activity still running is destroyed first.
        /// </summary>
        public static T Launch<T>(Bundle savedInstanceState = null) where T : Activity, new()
        {
            AppAssembly = typeof(T).Assembly;
            return Run(() =>
            {
                Activity?.PerformDestroy();
                var activity = new T();
                activity.PerformCreate(savedInstanceState);
                return activity;
            });
        }

        /// <summary>
        /// Destroys the activity and clears what the device showed and kept: alerts, dialogs,
        /// toasts, sounds, crashes, WLAN and permission grants (not the folders).
        /// </summary>
        public static void Reset()
        {
            Run(() => Activity?.PerformDestroy());
            Activity = null;
            lock (Gate)
            {
                _alerts.Clear();
                _toasts.Clear();
                _sounds.Clear();
                _crashes.Clear();
            }
            Dialog.CloseAll();
            Wifi.Reset();
            Android.Content.PM.PackageManager.RevokeAll();
        }

        public static void Post(Action action) => MainLooper.Post(action);

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is rethrown here.
        /// </summary>
        public static void Run(Action action) => MainLooper.Run(() => { action(); return 0; });

        public static T Run<T>(Func<T> func) => MainLooper.Run(func);

        /// <summary>
        /// Waits until the main thread has had nothing to do for the quiet time (default 150 ms).
        /// </summary>
        public static bool WaitIdle(TimeSpan? quiet = null, TimeSpan? timeout = null) => MainLooper.WaitIdle(quiet ?? TimeSpan.FromMilliseconds(150), timeout ?? TimeSpan.FromSeconds(30));

        /// <summary>
        /// Polls the condition on the main thread until it holds or the time runs out.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var watch = Stopwatch.StartNew();
            while (!Run(condition))
            {
                if (watch.Elapsed > (timeout ?? TimeSpan.FromSeconds(30)))
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// The page on screen: the top modal page, else the main page, down through navigation,
        /// tabbed and flyout pages.
        /// </summary>
        public static Page CurrentPage => Run(() => VisiblePages(Xamarin.Forms.Application.Current).LastOrDefault());

        internal static List<Page> VisiblePages(Xamarin.Forms.Application app)
        {
            var pages = new List<Page>();
            Page page = app?.NavigationProxy.ModalStack.LastOrDefault() ?? app?.MainPage;
            while (page != null)
            {
                pages.Add(page);
                page = page switch
                {
                    NavigationPage navigation => navigation.CurrentPage,
                    MultiPage<Page> multi => multi.CurrentPage,
                    FlyoutPage flyout => flyout.Detail,
                    _ => null
                };
            }
            return pages;
        }

        /// <summary>
        /// The alert shown (title, message, accept and cancel texts), or null.
        /// </summary>
        public static AlertArguments CurrentAlert
        {
            get { lock (Gate) return _alerts.FirstOrDefault(); }
        }

        internal static void ShowAlert(AlertArguments alert)
        {
            lock (Gate) _alerts.Add(alert);
        }

        /// <summary>
        /// Presses an alert button: true for the accept button, false for the cancel button.
        /// </summary>
        public static bool AnswerAlert(bool accept)
        {
            AlertArguments alert;
            lock (Gate)
            {
                alert = _alerts.FirstOrDefault();
                if (alert == null || (accept && alert.Accept == null))
                    return false;
                _alerts.RemoveAt(0);
            }
            Post(() => alert.SetResult(accept));
            return true;
        }

        /// <summary>
        /// Presses the alert button showing this text.
        /// </summary>
        public static bool AnswerAlert(string buttonText)
        {
            var alert = CurrentAlert;
            if (alert == null)
                return false;
            if (alert.Accept == buttonText)
                return AnswerAlert(true);
            return alert.Cancel == buttonText && AnswerAlert(false);
        }

        /// <summary>
        /// The open date or time picker (DatePickerDialog or TimePickerDialog), or null.
        /// </summary>
        public static Dialog CurrentDialog => Dialog.Open;

        /// <summary>
        /// Sets the date in the open date picker and confirms it; null cancels the picker.
        /// </summary>
        public static bool AnswerDate(DateTime? date)
        {
            if (!(Dialog.Open is DatePickerDialog dialog))
                return false;
            Post(() => dialog.Answer(date));
            return true;
        }

        /// <summary>
        /// Sets the time in the open time picker and confirms it; null cancels the picker.
        /// </summary>
        public static bool AnswerTime(TimeSpan? time)
        {
            if (!(Dialog.Open is TimePickerDialog dialog))
                return false;
            Post(() => dialog.Answer(time));
            return true;
        }

        /// <summary>
        /// The scanner reads a code: delivered when an app holds the scanner claimed. Without a
        /// symbology the stand-in tells it from the data (see BarcodeDevice.Symbologies).
        /// </summary>
        public static bool Scan(string data, string symbology = null)
        {
            return BarcodeDevice.Read(data, symbology);
        }

        /// <summary>
        /// A hardware key is pressed: the activity's OnKeyDown, then Back as a back press if unhandled.
        /// </summary>
        public static bool KeyDown(Keycode keyCode)
        {
            var activity = Activity ?? throw new InvalidOperationException("No activity is running.");
            return Run(() => activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, keyCode)));
        }

        /// <summary>
        /// The back gesture: closes an open picker or alert, else the activity's OnBackPressed.
        /// </summary>
        public static void Back()
        {
            if (Dialog.Open is DatePickerDialog)
                AnswerDate(null);
            else if (Dialog.Open is TimePickerDialog)
                AnswerTime(null);
            else if (CurrentAlert != null)
                AnswerAlert(false);
            else
                Run(() => Activity?.OnBackPressed());
        }

        /// <summary>
        /// The native view of an element on screen, or null when it has none (yet).
        /// </summary>
        public static Android.Views.View ViewOf(VisualElement element) => Run(() => Xamarin.Forms.Platform.Android.HeadlessPlatform.ViewOf(element));

        /// <summary>
        /// Touches the element's native view, as a finger would; false when nothing listens to
        /// touches there (no renderer or effect does).
        /// </summary>
        public static bool Touch(VisualElement element, MotionEventActions action)
        {
            return Run(() =>
            {
                var view = Xamarin.Forms.Platform.Android.HeadlessPlatform.ViewOf(element);
                if (view == null || !view.HasTouchListener)
                    return false;
                view.DispatchTouchEvent(new MotionEvent(action, 1, 1));
                return true;
            });
        }

        /// <summary>
        /// Down then up on the element's native view.
        /// </summary>
        public static bool Tap(VisualElement element)
        {
            return Touch(element, MotionEventActions.Down) && Touch(element, MotionEventActions.Up);
        }

        public static IReadOnlyList<string> Toasts
        {
            get { lock (Gate) return _toasts.ToList(); }
        }

        /// <summary>
        /// Sounds played: notification tone titles and "Click" for view sound effects.
        /// </summary>
        public static IReadOnlyList<string> Sounds
        {
            get { lock (Gate) return _sounds.ToList(); }
        }

        /// <summary>
        /// Exceptions that escaped work on the main thread and that no handler marked as handled.
        /// </summary>
        public static IReadOnlyList<Exception> Crashes
        {
            get { lock (Gate) return _crashes.ToList(); }
        }

        internal static void AddToast(string text)
        {
            lock (Gate) _toasts.Add(text);
        }

        internal static void AddSound(string name)
        {
            lock (Gate) _sounds.Add(name);
        }

        internal static void Crash(Exception exception)
        {
            if (Android.Runtime.AndroidEnvironment.Raise(exception))
                return;
            lock (Gate) _crashes.Add(exception);
            Console.Error.WriteLine("Unhandled exception on the main thread: " + exception);
        }

        internal static string Folder(string relative)
        {
            var path = System.IO.Path.Combine(BaseFolder, relative);
            System.IO.Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// The main thread: runs posted work one item at a time, with a SynchronizationContext that
    /// brings awaits back to it.
    /// </summary>
    internal static class MainLooper
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static Thread _thread;
        private static long _lastWork;
        private static int _busy;

        /// <summary>
        /// Runs after each work item (the headless platform catches up with the page tree).
        /// </summary>
        internal static event Action AfterWork;

        internal static bool IsMainThread => Thread.CurrentThread == _thread;

        internal static void Post(Action action)
        {
            EnsureStarted();
            Queue.Add(action);
        }

        internal static T Run<T>(Func<T> func)
        {
            EnsureStarted();
            if (IsMainThread)
                return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Queue.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        internal static bool WaitIdle(TimeSpan quiet, TimeSpan timeout)
        {
            EnsureStarted();
            var start = Clock.Elapsed;
            while (Clock.Elapsed - start < timeout)
            {
                if (Queue.Count == 0 && Volatile.Read(ref _busy) == 0 && Clock.ElapsedMilliseconds - Interlocked.Read(ref _lastWork) >= quiet.TotalMilliseconds)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        private static void EnsureStarted()
        {
            lock (Queue)
            {
                if (_thread != null)
                    return;
                _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                _thread.Start();
            }
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            foreach (var work in Queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref _busy, 1);
                try { work(); }
                catch (Exception e) { Host.Crash(e); }
                try { AfterWork?.Invoke(); }
                catch (Exception e) { Host.Crash(e); }
                Interlocked.Exchange(ref _lastWork, Clock.ElapsedMilliseconds);
                Volatile.Write(ref _busy, 0);
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => { d(state); return 0; });

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
