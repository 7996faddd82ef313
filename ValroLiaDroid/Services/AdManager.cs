/*
 * Android IAdManager, registered with the Xamarin.Forms DependencyService, that holds one AppLovin
 * interstitial ad at a time.
 */
using Android.App;
using ValroLia.Services;
using Com.Applovin.Mediation.Ads;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValroLia.Droid.Services.AdManager))]

namespace ValroLia.Droid.Services
{
    public class AdManager : IAdManager
    {
        MaxInterstitialAd interstitialAd;
        public bool IsInterAdLoaded()
        {
            return interstitialAd != null && interstitialAd.IsReady;
        }

        /// <summary>
        /// Each call replaces the held ad with a new one and starts loading it.
        /// </summary>
        public void LoadInterAd(string InterAdId)
        {
            interstitialAd = new MaxInterstitialAd(InterAdId, Forms.Context as Activity);
            interstitialAd.LoadAd();
        }

        public void ShowInterAd()
        {
            // Before any load this does nothing, and readiness is not checked here.
            if(interstitialAd != null)
            {
                interstitialAd.ShowAd();
            }
        }
    }
}
