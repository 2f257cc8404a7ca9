// Stands in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity, PlatformEffect,
// ViewRenderer, ExportRenderer, ToAndroid): a headless platform. Forms.Init puts plain platform
// services on the stand-in's main thread, registers the [assembly: Dependency], ExportEffect and
// ExportRenderer classes, and hands alerts to the host. LoadApplication keeps the Application; the
// platform gives each element on it a native view (its renderer), attaches effects, and sends
// Appearing/Disappearing as pages come on and off screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using AndroidStandIn;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <summary>
        /// handler: the Forms view type; target: its renderer.
        /// </summary>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            ViewType = handler;
            RendererType = target;
        }

        internal Type ViewType { get; }

        internal Type RendererType { get; }
    }

    public static class Forms
    {
        private static readonly object AlertSubscriber = new object();
        private static readonly HashSet<Assembly> Registered = new HashSet<Assembly>();

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (!IsInitialized)
            {
                Device.PlatformServices = new Platform.Android.HeadlessPlatformServices();
                Device.Info = new Platform.Android.HeadlessDeviceInfo();
                // The idiom is always Phone in this stub. Forms on Android sets Tablet when the
                // screen's smallest width is 600 dp or more.
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, Platform.Android.HeadlessResourcesProvider>();
                MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, (page, alert) =>
                {
                    // A page of an application left behind by a recreated activity shows no alert.
                    Element root = page;
                    while (root.Parent != null)
                        root = root.Parent;
                    if (root == Application.Current)
                        Host.ShowAlert(alert);
                });
                IsInitialized = true;
            }
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
                Assembly.Load(name);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && Registered.Add(a)))
                Register(assembly);
        }

        private static void Register(Assembly assembly)
        {
            var register = typeof(DependencyService).GetMethods().Single(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 1);
            // Forms keeps the attributes' properties internal; their constructor arguments are public.
            foreach (var dependency in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
                register.MakeGenericMethod((Type)dependency.ConstructorArguments[0].Value).Invoke(null, null);
            var effects = assembly.GetCustomAttributes<ExportEffectAttribute>().ToArray();
            var group = assembly.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType == typeof(ResolutionGroupNameAttribute));
            if (effects.Length > 0)
                Registrar.RegisterEffects((string)group?.ConstructorArguments[0].Value, effects);
            foreach (var renderer in assembly.GetCustomAttributes<ExportRendererAttribute>())
                Registrar.Registered.Register(renderer.ViewType, renderer.RendererType);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// This stub derives from a plain Activity. The Forms class derives from AppCompatActivity and
    /// builds its toolbar and tab layout from the two resource ids below, which here are only
    /// stored and never read.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private HeadlessPlatform _platform;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Shows the application: it becomes Application.Current and gets its start signal.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            _platform?.Dispose();
            _platform = new HeadlessPlatform(this, application);
            // Forms keeps SendStart for its platforms (internal); the Android platform calls it here.
            typeof(Application).GetMethod("SendStart", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(application, null);
        }

        protected override void OnDestroy()
        {
            _platform?.Dispose();
            _platform = null;
            base.OnDestroy();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// This interface is much smaller than the Forms one, which also has ElementChanged, Tracker,
    /// GetDesiredSize, SetLabelFor and UpdateLayout.
    /// </summary>
    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    internal interface INativeControlHolder
    {
        AView NativeControl { get; }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    /// <summary>
    /// An element's native view: a view group (its children's views inside) that attaches the
    /// element's platform effects.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer, IEffectControlProvider, INativeControlHolder where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        internal virtual AView NativeControl => null;

        AView INativeControlHolder.NativeControl => NativeControl;

        /// <summary>
        /// Unlike Forms, SetElement here raises no ElementChanged event, renders no children and
        /// does not make the renderer the element's effect control provider. HeadlessPlatform adds
        /// the child views and sets the provider after the next piece of main-thread work.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(NativeControl);
            }
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView NativeControl => Control;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    /// <summary>
    /// The renderer of an element without an exported one: layouts and pages are the group alone,
    /// other views get a plain native control.
    /// </summary>
    internal sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        private AView _control;

        public DefaultRenderer(Context context) : base(context)
        {
        }

        internal override AView NativeControl => _control;

        protected override void OnElementChanged(ElementChangedEventArgs<VisualElement> e)
        {
            if (_control == null && !(e.NewElement is Layout) && !(e.NewElement is Page))
            {
                _control = new AView(Context);
                AddView(_control);
            }
        }
    }

    public static class ColorExtensions
    {
        /// <summary>
        /// Each channel is clamped to 0..1 and then rounded. For example, 0.5 × 255 = 127.5 rounds
        /// to 128, and Color.Default (all channels -1) becomes transparent black. Forms truncates
        /// instead, so 0.5 gives 127.
        /// </summary>
        public static AColor ToAndroid(this Color self)
        {
            static byte Channel(double value) => (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            return new AColor(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }
    }

    /// <summary>
    /// Follows one application for its activity: renderers for the elements on it, effects, and
    /// the pages on screen (updated after each piece of main-thread work).
    /// </summary>
    internal sealed class HeadlessPlatform : IDisposable
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private readonly Context _context;
        private readonly Application _application;
        private readonly AViewGroup _root;
        private readonly List<VisualElement> _pendingEffects = new List<VisualElement>();
        private List<Page> _shown = new List<Page>();

        public HeadlessPlatform(global::Android.App.Activity activity, Application application)
        {
            _context = activity;
            _application = application;
            _root = activity.FindViewById<AViewGroup>(global::Android.Resource.Id.Content);
            _application.DescendantAdded += OnDescendantAdded;
            _application.DescendantRemoved += OnDescendantRemoved;
            foreach (var element in _application.Descendants())
                Attach(element);
            MainLooper.AfterWork += Update;
        }

        public static AView ViewOf(VisualElement element)
        {
            if (element == null || !Renderers.TryGetValue(element, out var renderer))
                return null;
            return (renderer as INativeControlHolder)?.NativeControl ?? renderer.View;
        }

        private void OnDescendantAdded(object sender, ElementEventArgs e) => Attach(e.Element);

        private void OnDescendantRemoved(object sender, ElementEventArgs e) => Detach(e.Element);

        private void Attach(Element element)
        {
            if (!(element is VisualElement visual) || Renderers.TryGetValue(visual, out _))
                return;
            var rendererType = Registrar.Registered.GetHandlerTypeForObject(visual);
            var renderer = rendererType != null && typeof(IVisualElementRenderer).IsAssignableFrom(rendererType)
                ? (IVisualElementRenderer)Activator.CreateInstance(rendererType, _context)
                : new DefaultRenderer(_context);
            Renderers.Add(visual, renderer);
            renderer.SetElement(visual);
            var parent = visual.Parent;
            while (parent != null && !(parent is VisualElement parentVisual && Renderers.TryGetValue(parentVisual, out _)))
                parent = parent.Parent;
            var parentView = parent is VisualElement p && Renderers.TryGetValue(p, out var parentRenderer) ? (AViewGroup)parentRenderer.View : _root;
            parentView.AddView(renderer.View);
            visual.IsPlatformEnabled = true;
            _pendingEffects.Add(visual);
        }

        private void Detach(Element element)
        {
            if (!(element is VisualElement visual) || !Renderers.TryGetValue(visual, out var renderer))
                return;
            if (visual.EffectControlProvider == renderer)
                visual.EffectControlProvider = null;
            renderer.View.Parent?.RemoveView(renderer.View);
            Renderers.Remove(visual);
            _pendingEffects.Remove(visual);
            renderer.Dispose();
        }

        private void Update()
        {
            var pages = Host.VisiblePages(_application);
            foreach (var page in pages.Where(p => !Renderers.TryGetValue(p, out _)))
            {
                Attach(page);
                foreach (var element in page.Descendants())
                    Attach(element);
            }
            // Effects attach once the whole subtree has its views, as on Android after layout.
            foreach (var visual in _pendingEffects.ToList())
            {
                if (Renderers.TryGetValue(visual, out var renderer))
                    visual.EffectControlProvider = (IEffectControlProvider)renderer;
            }
            _pendingEffects.Clear();
            var shown = _shown;
            _shown = pages;
            foreach (var page in Enumerable.Reverse(shown).Where(p => !pages.Contains(p)))
                page.SendDisappearing();
            foreach (var page in pages.Where(p => !shown.Contains(p)))
            {
                // Android lays the page out on the screen, which gives its views their sizes.
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
                page.SendAppearing();
            }
        }

        public void Dispose()
        {
            MainLooper.AfterWork -= Update;
            _application.DescendantAdded -= OnDescendantAdded;
            _application.DescendantRemoved -= OnDescendantRemoved;
            foreach (var page in Enumerable.Reverse(_shown))
                page.SendDisappearing();
            _shown = new List<Page>();
            foreach (var element in _application.Descendants())
                Detach(element);
        }
    }

    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !MainLooper.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light in this stub. Forms on Android reads night mode from the
        /// configuration's UI mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLooper.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// Android's sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                NamedSize.Caption => 12,
                _ => 14
            };
        }

        /// <summary>
        /// Every name gives Color.Default in this stub. Forms on Android looks the named platform
        /// colors up in the theme.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Host.Folder("data/isolated"));

        /// <summary>
        /// This stub only logs a warning. Forms on Android starts an ACTION_VIEW intent for the
        /// URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => global::Android.Util.Log.Warn("ActivityManager", "No activity on this device opens " + uri);

        /// <summary>
        /// Calls back on the main thread after each interval while the callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLooper.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (Timers) Timers.Remove(timer);
                timer.Dispose();
            }));
            lock (Timers) Timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Host.Activity?.Finish();

        /// <summary>
        /// Nothing is measured on a headless device.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        private sealed class FolderStorage : IIsolatedStorageFile
        {
            private readonly string _root;

            public FolderStorage(string root)
            {
                _root = root;
            }

            private string PathOf(string path) => System.IO.Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(PathOf(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
        }
    }

    /// <summary>
    /// Animations are off on this device (they jump to their end); the timer still ticks.
    /// </summary>
    internal sealed class HeadlessTicker : Ticker
    {
        private Timer _timer;

        /// <summary>
        /// Forms on Android reports false only when the animator duration scale setting is 0.
        /// </summary>
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            _timer ??= new Timer(_ => MainLooper.Post(() => SendSignals(-1)), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// The pixel size, scaled size, scaling factor and Portrait orientation are fixed in this
        /// stub and never change. Forms on Android reads them from the display metrics and updates
        /// them when the configuration changes.
        /// </summary>
        public override Size PixelScreenSize => new Size(720, 1280);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 2;
    }

    /// <summary>
    /// The device styles (Device.Styles keys) in Android's sizes.
    /// </summary>
    internal sealed class HeadlessResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, NamedSize size) => resources.Add(key, new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } });
            Add(Device.Styles.TitleStyleKey, NamedSize.Large);
            Add(Device.Styles.SubtitleStyleKey, NamedSize.Medium);
            Add(Device.Styles.BodyStyleKey, NamedSize.Default);
            Add(Device.Styles.ListItemTextStyleKey, NamedSize.Default);
            Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
            Add(Device.Styles.CaptionStyleKey, NamedSize.Small);
            return resources;
        }
    }
}
