/*
 * Android entry activity: it initialises Xamarin.Essentials and then Forms with this activity and
 * its saved state, and only then loads the App, which needs Forms set up.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace ValroLia.Droid
{
    [Activity(Label = "ValroLia", Theme = "@style/MainTheme")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
