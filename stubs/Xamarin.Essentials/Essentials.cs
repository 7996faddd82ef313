// Stand-in for Xamarin.Essentials' Android implementation (the phone's side of the package that the
// app compiles against): the app's version from its manifest, the browser, the network switch and
// the screen.
using System.Xml.Linq;
using Android.App;
using Android.OS;
using Android.Util;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Init only records the activity, and AppInfo uses it to read the manifest file next to the
    /// app's assembly. Browser.OpenAsync logs the address and opens nothing, and connectivity
    /// changes only through the device stub's internal switch.
    /// </summary>
    public static class Platform
    {
        internal static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
    }

    public static class AppInfo
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public static string VersionString
        {
            get
            {
                string folder = Path.GetDirectoryName(Platform.CurrentActivity.GetType().Assembly.Location);
                var manifest = XElement.Load(Path.Combine(folder, "Properties", "AndroidManifest.xml"));
                return (string)manifest.Attribute(android + "versionName");
            }
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Log.Info("Browser", uri);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>The device's network switch.</summary>
        internal static void Switch(NetworkAccess access)
        {
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
