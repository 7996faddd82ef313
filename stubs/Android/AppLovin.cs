// Stand-in for AppLovin MAX (an ad service, plain stand-in): banners and interstitials load at
// once; the device shows an interstitial when it is shown.
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Com.Applovin.Mediation.Ads
{
    public class MaxAdView : View
    {
        public MaxAdView(string adUnitId, Context context) : base(context)
        {
            AdUnitId = adUnitId;
        }

        public string AdUnitId { get; }

        /// <summary>What the device shows of the banner.</summary>
        public bool Loaded { get; private set; }

        public void LoadAd() => Loaded = true;
    }

    public class MaxInterstitialAd
    {
        readonly string adUnitId;

        public MaxInterstitialAd(string adUnitId, Activity activity)
        {
            this.adUnitId = adUnitId;
        }

        public bool IsReady { get; private set; }

        public void LoadAd() => IsReady = true;

        public void ShowAd()
        {
            if (!IsReady)
                return;
            IsReady = false;
            Log.Info("AppLovin", "interstitial " + adUnitId + " shown");
        }
    }
}
