// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms runs on
// the main looper, the app's pages are shown as the device asks, renderers are made through Forms'
// Registrar for the elements that join the shown tree, and alerts wait for the device's answer.
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(WebViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class AndroidSystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed sizes and a scale of 2 for every run; Forms on Android reads these from the
            /// device's display.
            /// </summary>
            public override Size PixelScreenSize => new Size(720, 1280);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 2;
        }

        class LooperTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                var looper = Looper.MainLooper;
                timer = new Timer(_ => looper.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer() => timer?.Dispose();
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();
            readonly Looper looper = Looper.MainLooper;

            public bool IsInvokeRequired => !looper.IsCurrentThread;
            /// <summary>
            /// Always Light; Forms on Android follows the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => looper.Post(action);
            public Ticker CreateTicker() => new LooperTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            /// <summary>
            /// Every named size is 14 here, whereas Forms on Android gives each NamedSize its own
            /// font size.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore();
            /// <summary>
            /// The address is only logged; Forms on Android opens it in another app through an
            /// intent.
            /// </summary>
            public void OpenUriAction(Uri uri) => Android.Util.Log.Info("Browser", uri.ToString());
            public void QuitApplication() => Activity.Running.Clear();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => looper.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }

            /// <summary>A phone's measure of a native view: text wraps at 8 units a letter, 20 a line; the rest is 40 high.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Forms on Android measures the real native view; here it is arithmetic: with no
                // width constraint the width is 360, and a label of 90 letters takes 720 units, so
                // it is 360 wide and 20 × ceil(720 / 360) = 40 high.
                double width = double.IsInfinity(widthConstraint) ? 360 : widthConstraint;
                if (view is Label label)
                {
                    int letters = (label.Text ?? label.FormattedText?.ToString() ?? "").Length;
                    return new SizeRequest(new Size(Math.Min(width, letters * 8), 20 * Math.Max(1, Math.Ceiling(letters * 8 / width))));
                }
                return new SizeRequest(new Size(Math.Min(width, 100), 40));
            }
        }

        class UserStore : IIsolatedStorageFile
        {
            /// <summary>
            /// Files live in one folder under the machine's temp path, shared by every run, not in
            /// the app's private storage as on Android.
            /// </summary>
            static readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "valrolia-store")).FullName;

            static string Full(string path) => Path.Combine(root, path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTime(Full(path)));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public static class ContextExtensions
    {
        /// <summary>Density-independent units in the screen's pixels, at the device's scale.</summary>
        public static float ToPixels(this Context self, double dp) => (float)(dp * Device.Info.ScalingFactor);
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

    public abstract class ViewRenderer<TElement, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TElement : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => Control;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
            if (Element != null)
                Element.PropertyChanged -= OnElementPropertyChanged;
        }
    }

    /// <summary>Forms' WebView on Android's WebView: the source opens in it and scripts run in it.</summary>
    public class WebViewRenderer : ViewRenderer<Xamarin.Forms.WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        IWebViewController Controller => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            SetNativeControl(new global::Android.Webkit.WebView(Context));
            Controller.EvalRequested += OnEvalRequested;
            Controller.EvaluateJavaScriptRequested += Control.EvaluateJavascript;
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Xamarin.Forms.WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            // Only URL sources load; an HtmlWebViewSource, which Forms on Android renders, is
            // ignored here.
            if (Element.Source is UrlWebViewSource source && source.Url != null)
                Control.LoadUrl(source.Url);
        }

        void OnEvalRequested(object sender, EvalRequested e) => _ = Control.EvaluateJavascript(e.Script);

        protected override void Dispose(bool disposing)
        {
            Controller.EvalRequested -= OnEvalRequested;
            Controller.EvaluateJavaScriptRequested -= Control.EvaluateJavascript;
            Control.Destroy();
            base.Dispose(disposing);
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        public void LoadApplication(Application application)
        {
            Platform.Show(this, application);
        }
    }

    /// <summary>What the activity shows of the app: its pages, their renderers and alerts.</summary>
    public static class Platform
    {
        static readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        static readonly ConditionalWeakTable<VisualElement, object> checkedElements = new ConditionalWeakTable<VisualElement, object>();
        static Context context;
        static Page shown;

        public static Application Application { get; private set; }

        /// <summary>Alerts waiting for an answer, the newest last.</summary>
        public static readonly List<AlertArguments> Alerts = new List<AlertArguments>();

        /// <summary>
        /// Alerts are only added to Alerts, and no dialog appears; Forms on Android shows each one
        /// as an AlertDialog.
        /// </summary>
        static Platform() => MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) => Alerts.Add(alert));

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.GetValueOrDefault(element);

        internal static void Show(Context activity, Application application)
        {
            context = activity;
            Application = application;
            shown = null;
            Alerts.Clear();
            foreach (var renderer in renderers.Values.ToList())
                renderer.Dispose();
            renderers.Clear();
            application.MainPage.IsPlatformEnabled = true;
            Looper.MainLooper.Idle += Update;
            application.SendStart();
            Update();
        }

        /// <summary>The page on top of the app: a Shell's current page, created when first shown.</summary>
        public static Page CurrentPage
        {
            get
            {
                var main = Application?.MainPage;
                if (main is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                {
                    content.GetOrCreateContent();
                    return shell.CurrentPage;
                }
                return main;
            }
        }

        /// <summary>Pages that have been shown and are still held: their renderers stay.</summary>
        static IEnumerable<Page> HeldPages()
        {
            if (Application.MainPage is Shell shell)
            {
                foreach (var section in shell.Items.SelectMany(i => i.Items))
                {
                    foreach (var content in section.Items)
                        if (((IShellContentController)content).Page is Page page)
                            yield return page;
                    foreach (var page in section.Stack.Skip(1))
                        yield return page;
                }
            }
            else
                yield return Application.MainPage;
        }

        static void Update()
        {
            if (Application == null)
                return;
            var top = CurrentPage;
            if (top != shown)
            {
                // The page that leaves hears it before its renderers go, as on Android.
                shown?.SendDisappearing();
                shown = top;
                top.IsPlatformEnabled = true;
                top.SendAppearing();
            }
            var seen = new HashSet<VisualElement>();
            foreach (var page in HeldPages().ToList())
                Attach(page, seen);
            foreach (var element in renderers.Keys.Where(e => !seen.Contains(e)).ToList())
            {
                renderers[element].Dispose();
                renderers.Remove(element);
                checkedElements.Remove(element);
            }
        }

        static void Attach(Element element, HashSet<VisualElement> seen)
        {
            if (element is VisualElement visual)
            {
                seen.Add(visual);
                if (!checkedElements.TryGetValue(visual, out _))
                {
                    checkedElements.Add(visual, null);
                    visual.IsPlatformEnabled = true;
                    var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, context);
                    if (renderer != null)
                    {
                        renderers[visual] = renderer;
                        renderer.SetElement(visual);
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child, seen);
        }
    }
}
