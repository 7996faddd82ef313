// Stand-in for Lottie (com.airbnb.lottie): an animation view that, when set to autoplay, plays once
// its activity is created: its listeners get the start, then the end after the animation's length.
using System.Text.Json;
using System.Xml.Linq;
using Android.Animation;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Com.Airbnb.Lottie
{
    public class LottieAnimationView : View
    {
        readonly List<Animator.IAnimatorListener> listeners = new List<Animator.IAnimatorListener>();
        readonly Animator animator = new Animator();
        bool autoPlay;
        TimeSpan length;

        public LottieAnimationView(Context context) : base(context)
        {
        }

        public void AddAnimatorListener(Animator.IAnimatorListener listener) => listeners.Add(listener);

        public override void Inflate(XElement element, string folder)
        {
            base.Inflate(element, folder);
            autoPlay = (string)element.Attribute(AppNs + "lottie_autoPlay") == "true";
            string raw = (string)element.Attribute(AppNs + "lottie_rawRes");
            var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "Resources", "raw", raw.Substring(raw.IndexOf('/') + 1) + ".json"))).RootElement;
            // A Lottie animation runs from frame ip to frame op at fr frames a second.
            length = TimeSpan.FromSeconds((json.GetProperty("op").GetDouble() - json.GetProperty("ip").GetDouble()) / json.GetProperty("fr").GetDouble());
        }

        public override void OnActivityCreated()
        {
            if (!autoPlay)
                return;
            Looper.MainLooper.Post(() => listeners.ForEach(l => l.OnAnimationStart(animator)));
            Looper.MainLooper.PostDelayed(() => listeners.ForEach(l => l.OnAnimationEnd(animator)), length);
        }
    }
}
