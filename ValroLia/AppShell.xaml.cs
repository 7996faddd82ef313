/*
 * Builds the app shell and checks at startup whether the installed version is outdated, either
 * forcing or offering a store update. The constructor starts the check without awaiting it, so the
 * shell shows while the server request runs. The menu handlers open the login route or external
 * pages.
 */
using System;
using ValroLia.Services;
using MediaManager;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValroLia
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// APPID is the key sent with the version lookup.
        /// </summary>
        ApiServices apiServices = new ApiServices();
        string APPID = "3";
        string AppUrl = "https://play.google.com/store/apps/details?id=com.example.sermons";
        string developerUrl = "https://play.google.com/store/apps/dev?id=0000000000000000000";
        string telegramUrl = "https://t.me/example_publisher";
        string facebookUrl = "https://www.facebook.com/example.publisher";
        public AppShell()
        {
            InitializeComponent();
            CheckAppVersion();

        }

        /// <summary>
        /// A null server reply skips every prompt.
        /// </summary>
        private async void CheckAppVersion()
        {
            string version = AppInfo.VersionString;
            // Versions compare part by part, whatever the device's number format, so "1.10" sorts
            // above "1.9" and a three-part version like "1.2.3" reads too.
            Version thisAppversion = Version.Parse(version);
            var serverVersion = await apiServices.GetAppVersion(APPID);
            if (serverVersion != null)
            {
                // Forced update, e.g. installed 1.2, minimum 1.3, current 1.5: the store page
                // opens and the process is killed, so the outdated app stops.
                if (Version.Parse(serverVersion.currentversion) > thisAppversion && Version.Parse(serverVersion.mimimumversion) > thisAppversion)
                {
                    await DisplayAlert("አዘምኑ - Update", "ይህ መተግበሪያዎ ስሪት(Version) ጊዜ ያለፈበት ነው። የተሻሻለውን አገልግሎት ለማግኘት እባክዎ ወደ ቅርብ ጊዜ ስሪት አዘምኑ።", "እሺ");
                    await Browser.OpenAsync(AppUrl, BrowserLaunchMode.External);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                else if (Version.Parse(serverVersion.currentversion) > thisAppversion && Version.Parse(serverVersion.mimimumversion) <= thisAppversion)
                {
                    if (await DisplayAlert("አዘምኑ - Update", "ይህ መተግበሪያዎ ስሪት(Version) ጊዜ ያለፈበት ነው። የተሻሻለውን አገልግሎት ለማግኘት እባክዎ ወደ ቅርብ ጊዜ ስሪት አዘምኑ።", "እሺ", "ሌላ ጊዜ"))
                    {
                        await Browser.OpenAsync(AppUrl, BrowserLaunchMode.External);
                    }
                }

            }
        }

        private async void OnMenuItemClicked(object sender, EventArgs e)
        {

            // The absolute route replaces the navigation stack with the login page.
            await Shell.Current.GoToAsync("//LoginPage");
        }

        private async void OtherAppsClicked(object sender, EventArgs e)
        {
            // Browser launch failures are swallowed so a menu tap can't crash the app; the other
            // link handlers do the same.
            try
            {
                await Browser.OpenAsync(developerUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception) { }
        }

        private async void TelegramClicked(object sender, EventArgs e)
        {
            try
            {
                await Browser.OpenAsync(telegramUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception) { }
        }

        private async void FacebookClicked(object sender, EventArgs e)
        {
            try
            {
                await Browser.OpenAsync(facebookUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception) { }
        }
    }
}
