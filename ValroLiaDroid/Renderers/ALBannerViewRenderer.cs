/*
 * Shows an AppLovin MaxAdView banner as the Android native view for the shared ALBannerView
 * element. When an element is first attached, OnElementChanged builds the banner from the
 * element's AdUnitId, using the context kept from the constructor. It then sizes the banner,
 * starts loading the ad and installs the banner as the native control.
 */
using System.ComponentModel;
using ValroLia.CustomRenderers;
using ValroLia.Droid.Renderers;
using Android.Content;
using Com.Applovin.Mediation.Ads;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ALBannerView),typeof(ALBannerViewRenderer))]
namespace ValroLia.Droid.Renderers
{
    public class ALBannerViewRenderer:ViewRenderer<ALBannerView,MaxAdView>
    {
        Context context;
        public ALBannerViewRenderer(Context _context) : base(_context)
        {
            context = _context;
        }
        public static void Init()
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<ALBannerView> e)
        {
            base.OnElementChanged(e);
            // The banner is built only when no earlier element was attached, so a renderer that is
            // handed a new element does not create a second ad view.
            if(this.Element is ALBannerView elm && e.OldElement == null)
            {
                MaxAdView adView = new MaxAdView(elm.AdUnitId, context);

                // The height is 50 density-independent units in the screen's pixels, while the
                // width fills the parent.
                adView.LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, (int)context.ToPixels(50));
                adView.LoadAd();
                SetNativeControl(adView);

            }
        }

        /// <summary>
        /// Property changes are ignored, so a later AdUnitId change does not rebuild or reload the
        /// banner.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
        }
    }
}
