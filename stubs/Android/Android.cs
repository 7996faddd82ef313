// Stand-in for Android itself (Mono.Android): activities started on one main thread, layouts
// inflated from the app's Resources/layout, and the few views, intents and logs the app uses.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>The main thread's message loop, as Android's looper: one thread runs every posted message.</summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int pending;

        public static Looper MainLooper { get; private set; }

        /// <summary>Messages posted and not yet run, delayed ones included.</summary>
        public int Pending => pending;

        /// <summary>Raised on the main thread each time the queue runs empty.</summary>
        public event Action Idle;

        public Looper()
        {
            MainLooper = this;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            if (!queue.IsAddingCompleted)
                queue.Add(action);
        }

        public void PostDelayed(Action action, TimeSpan delay)
        {
            Interlocked.Increment(ref pending);
            Task.Delay(delay).ContinueWith(_ => { Post(action); Interlocked.Decrement(ref pending); });
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread) { d(state); return; }
            var done = new ManualResetEventSlim();
            Post(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public void Quit() => queue.CompleteAdding();

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    // As on Android, an exception that nothing catches ends the app.
                    Android.Util.Log.Info("AndroidRuntime", "FATAL EXCEPTION: " + e.GetType().FullName + ": " + e.Message);
                    // Only the running activities are dropped, and the loop keeps taking messages;
                    // Android kills the whole process here.
                    Activity.Running.Clear();
                }
                Interlocked.Decrement(ref pending);
                if (queue.Count == 0)
                    Idle?.Invoke();
            }
        }
    }
}

namespace Android.Util
{
    /// <summary>The device's log (logcat): what the app did that the screen does not show.</summary>
    public static class Log
    {
        public static readonly ConcurrentQueue<string> Logcat = new ConcurrentQueue<string>();

        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine("I/" + tag + ": " + msg);
            Logcat.Enqueue(tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
    }

    public class Intent
    {
        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public Type Component { get; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    public static class Application
    {
        public static Context Context { get; set; }
    }

    public class Activity : Context
    {
        /// <summary>Started and not finished, the one on top last.</summary>
        public static readonly List<Activity> Running = new List<Activity>();

        readonly List<(int Id, View View)> views = new List<(int, View)>();

        public IEnumerable<View> Views => views.Select(v => v.View);

        /// <summary>The launcher's part: creates the activity and runs OnCreate, then the views see it created.</summary>
        public static Activity Start(Type type)
        {
            Application.Context ??= new Context();
            var activity = (Activity)Activator.CreateInstance(type);
            Running.Add(activity);
            // Only OnCreate runs; Android would also call OnStart and OnResume, which this stub
            // never does.
            activity.OnCreate(null);
            foreach (var view in activity.Views)
                view.OnActivityCreated();
            return activity;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public void SetContentView(int layoutResID)
        {
            var assembly = GetType().Assembly;
            string name = ResourceName(assembly, "Layout", layoutResID);
            string folder = Path.GetDirectoryName(assembly.Location);
            var xml = XElement.Load(Path.Combine(folder, "Resources", "layout", name + ".xml"));
            // Each element, the root included, becomes a view in one flat list, and no children
            // are added to any ViewGroup, unlike Android's inflater, which builds the view tree.
            foreach (var element in xml.DescendantsAndSelf())
            {
                var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), this);
                view.Inflate(element, folder);
                string id = (string)element.Attribute(View.AndroidNs + "id");
                views.Add((id == null ? 0 : ResourceId(assembly, "Id", id.Substring(id.IndexOf('/') + 1)), view));
            }
        }

        /// <summary>
        /// An id with no view throws here, from First; Android's FindViewById returns null.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => (T)views.First(v => v.Id == id).View;

        public void StartActivity(Intent intent)
        {
            // The new activity is created and its OnCreate has run before this returns; Android's
            // StartActivity only asks for the launch, which happens later.
            Start(intent.Component);
            if (GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                Finish();
        }

        /// <summary>
        /// Only removes the activity from the list; no OnPause, OnStop or OnDestroy is called, as
        /// Android would.
        /// </summary>
        public void Finish() => Running.Remove(this);

        static FieldInfo[] ResourceFields(Assembly assembly, string kind) =>
            assembly.GetTypes().First(t => t.Name == kind && t.DeclaringType?.Name == "Resource").GetFields();

        static string ResourceName(Assembly assembly, string kind, int id) =>
            ResourceFields(assembly, kind).First(f => (int)f.GetValue(null) == id).Name;

        static int ResourceId(Assembly assembly, string kind, string name) =>
            (int)ResourceFields(assembly, kind).First(f => f.Name == name).GetValue(null);

        /// <summary>Short names are Android's widgets; dotted Java names map as the bindings do (com.airbnb.lottie → Com.Airbnb.Lottie).</summary>
        static Type ViewType(string tag)
        {
            var names = tag.Contains('.')
                ? new[] { string.Join(".", tag.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1))) }
                : new[] { "Android.Widget." + tag, "Android.Views." + tag };
            return names.Select(n => typeof(View).Assembly.GetType(n)).First(t => t != null);
        }
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>Reads the attributes a layout file gives this view; folder is the app's.</summary>
        public virtual void Inflate(XElement element, string folder)
        {
            if (Enum.TryParse((string)element.Attribute(AndroidNs + "visibility"), true, out ViewStates visibility))
                Visibility = visibility;
        }

        /// <summary>Called once the activity holding this view has been created.</summary>
        public virtual void OnActivityCreated()
        {
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public override void Inflate(XElement element, string folder)
        {
            base.Inflate(element, folder);
            Text = (string)element.Attribute(AndroidNs + "text");
        }
    }
}

namespace Android.Animation
{
    public class Animator
    {
        public interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }
}
