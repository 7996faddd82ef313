/*
 * Launcher activity that plays a Lottie splash animation and then opens MainActivity. OnCreate
 * inflates the splash layout and registers the activity as the animation's listener. When the
 * animation ends, the app-name text is shown and MainActivity starts. NoHistory keeps the splash
 * out of the back stack.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Com.Airbnb.Lottie;

namespace ValroLia.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class SplashActivity : Android.App.Activity, Android.Animation.Animator.IAnimatorListener
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_splash);

            LottieAnimationView animationView = FindViewById<LottieAnimationView>(Resource.Id.animationView);
            // This listener is the only path from the splash screen to MainActivity.
            animationView.AddAnimatorListener(this);
        }

        public void OnAnimationCancel(Android.Animation.Animator animation)
        {
            
        }

        /// <summary>
        /// Of the four listener callbacks, only this one has a body.
        /// </summary>
        public void OnAnimationEnd(Android.Animation.Animator animation)
        {
            TextView textView = FindViewById<TextView>(Resource.Id.appNameTv);
            textView.Visibility = Android.Views.ViewStates.Visible;
            StartActivity(new Intent(Application.Context, typeof(MainActivity)));
        }

        public void OnAnimationRepeat(Android.Animation.Animator animation)
        {
            
        }

        public void OnAnimationStart(Android.Animation.Animator animation)
        {
            
        }
    }
}
