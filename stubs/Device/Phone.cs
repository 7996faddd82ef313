// Stand-in for the phone: the launcher, the screen and the finger, on the stubs/Android stand-ins.
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Android.App;
using Android.OS;
using Android.Widget;
using Com.Airbnb.Lottie;
using Com.Applovin.Mediation.Ads;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Activity = Android.App.Activity;
using Log = Android.Util.Log;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace PhoneDevice
{
    /// <summary>
    /// Drives the app as a text-only phone, and each call posts its work to the looper thread.
    /// Settle then polls every 20 ms until the looper has had no pending message for half a second
    /// and HttpRequests has counted no request in flight for a second, or 30 seconds have passed.
    /// It then returns the screen as text. Draw walks the front activity, alert, popup, flyout or
    /// page and numbers each tappable item in items, and Do resolves a command such as "3" against
    /// those numbers, so they hold only for the last screen returned. After the screen, web views
    /// report their video state through JavaScript, and log entries follow.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly Looper looper = new Looper();
        readonly List<Element> items = new List<Element>();

        /// <summary>One listener for the process, there before the app's first request.</summary>
        static Phone()
        {
            DiagnosticListener.AllListeners.Subscribe(new HttpRequests());
            // Settling and the browser's start block pool threads; replies must not wait for the pool to grow.
            ThreadPool.SetMinThreads(32, 32);
        }

        public Phone()
        {
            Log.Logcat.Clear();
            Connectivity.Switch(NetworkAccess.Internet);
        }

        /// <summary>True once the app has no activity left, as when its process ends.</summary>
        public bool Ended => Activity.Running.Count == 0;

        /// <summary>The launcher: starts the activity the app marks MainLauncher.</summary>
        public string Launch()
        {
            var launcher = Assembly.Load("ValroLiaDroid").GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            looper.Send(_ => Activity.Start(launcher), null);
            return Settle();
        }

        public string Do(string command)
        {
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "wait" && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
            else if (words.Length == 0 || !Known(words))
                return "? " + command + Environment.NewLine;
            else
                looper.Send(_ => Run(words), null);
            return Settle();
        }

        bool Known(string[] words) => words[0] switch
        {
            "back" or "scroll" => true,
            "net" => words.Length == 2,
            "slide" => words.Length == 3 && Numbered(words[1]) is Slider && double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out _),
            _ => Numbered(words[0]) != null,
        };

        Element Numbered(string number) => int.TryParse(number, out int n) && n >= 1 && n <= items.Count ? items[n - 1] : null;

        void Run(string[] words)
        {
            var shell = Platform.Application?.MainPage as Shell;
            switch (words[0])
            {
                case "back":
                    if (PopupNavigation.PopupStack.Count > 0)
                        PopupNavigation.PopAsync();
                    else if (Platform.Application?.MainPage.SendBackButtonPressed() != true)
                        Activity.Running.Clear();
                    break;
                case "scroll":
                    var scroll = Descendants(Platform.CurrentPage).OfType<ScrollView>().First(s => s.Orientation != ScrollOrientation.Horizontal);
                    ((IScrollViewController)scroll).SetScrolledPosition(0, Math.Max(0, scroll.ContentSize.Height - scroll.Height));
                    break;
                case "slide":
                    ((Slider)Numbered(words[1])).Value = double.Parse(words[2], CultureInfo.InvariantCulture);
                    break;
                case "net":
                    Connectivity.Switch(words[1] == "on" ? NetworkAccess.Internet : NetworkAccess.None);
                    break;
                default:
                    Tap(Numbered(words[0]), shell);
                    break;
            }
        }

        void Tap(Element item, Shell shell)
        {
            switch (item)
            {
                case AlertItem alert:
                    Platform.Alerts.Remove(alert.Arguments);
                    alert.Arguments.SetResult(alert.Accept);
                    break;
                case Button button:
                    button.SendClicked();
                    break;
                case ImageButton button:
                    button.SendClicked();
                    break;
                case BaseShellItem flyoutItem:
                    ((IShellController)shell).OnFlyoutItemSelected(flyoutItem);
                    shell.FlyoutIsPresented = false;
                    break;
                case View view when view.IsEnabled:
                    foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                        gesture.SendTapped(view);
                    break;
            }
        }

        /// <summary>
        /// Runs the app until it is quiet: no message waiting for half a second, and no HTTP request in
        /// flight for a second (HttpClient reports a reply before it has read the body and handed it on).
        /// </summary>
        string Settle()
        {
            var start = DateTime.UtcNow;
            DateTime quiet = start, httpQuiet = start.AddSeconds(-1);
            while (!Ended && (DateTime.UtcNow - quiet < TimeSpan.FromMilliseconds(500) || DateTime.UtcNow - httpQuiet < TimeSpan.FromSeconds(1)) && DateTime.UtcNow - start < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(20);
                if (looper.Pending > 0)
                    quiet = DateTime.UtcNow;
                if (HttpRequests.InFlight > 0)
                    httpQuiet = DateTime.UtcNow;
            }
            return Screen();
        }

        string Screen()
        {
            var lines = new List<string>();
            var webViews = new List<(int Line, Android.Webkit.WebView View)>();
            if (!Ended)
                looper.Send(_ => Draw(lines, webViews), null);
            foreach (var (line, view) in webViews)
            {
                string media = view.EvaluateJavascript("var v = document.querySelector('video'); v ? v.currentTime.toFixed(1) + ' / ' + v.duration.toFixed(1) + ' s, ' + (v.paused ? 'paused' : 'playing') : null").Result;
                if (media != "null")
                    lines[line] += " (media " + media.Trim('"') + ")";
            }
            while (Log.Logcat.TryDequeue(out var entry))
                lines.Add("! " + entry);
            if (Ended)
                lines.Add("(the app has ended)");
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        void Draw(List<string> lines, List<(int, Android.Webkit.WebView)> webViews)
        {
            items.Clear();
            var activity = Activity.Running.Last();
            if (!(activity is FormsAppCompatActivity))
            {
                lines.Add("== " + activity.GetType().Name + " ==");
                foreach (var view in activity.Views.Where(v => v.Visibility == Android.Views.ViewStates.Visible))
                    lines.Add(view is TextView text ? text.Text : view is LottieAnimationView ? "(animation)" : null);
                lines.RemoveAll(l => l == null);
                return;
            }
            var page = Platform.CurrentPage;
            // Every screen is laid out at a fixed 360 by 640, whatever size a real device has.
            page.Layout(new Rectangle(0, 0, 360, 640));
            page.ForceLayout();
            var shell = Platform.Application.MainPage as Shell;
            if (Platform.Alerts.Count > 0)
            {
                var alert = Platform.Alerts.Last();
                lines.Add("== Alert ==");
                lines.Add(alert.Title);
                lines.Add(alert.Message);
                if (alert.Accept != null)
                    Add(lines, new AlertItem(alert, true), alert.Accept);
                if (alert.Cancel != null)
                    Add(lines, new AlertItem(alert, false), alert.Cancel);
            }
            else if (PopupNavigation.PopupStack.Count > 0)
                Walk(PopupNavigation.PopupStack.Last(), lines, webViews, true);
            else if (shell?.FlyoutIsPresented == true)
            {
                lines.Add("== Flyout ==");
                foreach (var element in ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g))
                    Add(lines, element, ((BaseShellItem)element).Title);
            }
            else
                Walk(page, lines, webViews, true);
        }

        void Walk(Element element, List<string> lines, List<(int, Android.Webkit.WebView)> webViews, bool top = false)
        {
            if (top)
                lines.Add("== " + element.GetType().Name + " ==");
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var native = element is VisualElement v ? Platform.GetRenderer(v)?.View : null;
            switch (element)
            {
                case Label label:
                    lines.Add(label.Text ?? string.Concat(label.FormattedText?.Spans.Select(s => s.Text) ?? new string[0]));
                    return;
                case Button button:
                    Add(lines, button, button.Text);
                    return;
                case ImageButton button:
                    Add(lines, button, (button.Source as FileImageSource)?.File);
                    return;
                case Slider slider:
                    Add(lines, slider, string.Format(CultureInfo.InvariantCulture, "slider {0:0.#} of {1:0.#}", slider.Value, slider.Maximum));
                    return;
                case MarcTron.Plugin.Controls.MTAdView ad:
                    lines.Add("[banner ad " + ad.AdsId + "]");
                    return;
                case Xamarin.Forms.WebView web:
                    lines.Add("web " + (web.Source as UrlWebViewSource)?.Url);
                    if (native is Android.Webkit.WebView browser)
                        webViews.Add((lines.Count - 1, browser));
                    return;
                case View view when native is MaxAdView banner:
                    lines.Add("[banner ad " + banner.AdUnitId + (banner.Loaded ? " loaded]" : " not loaded]"));
                    return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    var texts = Descendants(view).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text ?? l.FormattedText?.ToString());
                    Add(lines, view, (view.Opacity < 1 ? "(dimmed) " : "") + string.Join(" | ", texts));
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, lines, webViews);
        }

        void Add(List<string> lines, Element item, string text)
        {
            items.Add(item);
            lines.Add("[" + items.Count + "] " + text);
        }

        public static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>A button of an alert, as the screen numbers it.</summary>
        sealed class AlertItem : Element
        {
            public AlertItem(AlertArguments arguments, bool accept)
            {
                Arguments = arguments;
                Accept = accept;
            }

            public AlertArguments Arguments { get; }
            public bool Accept { get; }
        }

        public void Dispose()
        {
            if (!Ended)
                looper.Send(_ => { PopupNavigation.PopAllAsync(false); Activity.Running.Clear(); }, null);
            looper.Quit();
            Android.Webkit.WebView.Shutdown();
        }
    }

    /// <summary>Counts the app's HTTP requests in flight, as HttpClient reports them.</summary>
    sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int inFlight;

        public static int InFlight => inFlight;

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref inFlight);
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
