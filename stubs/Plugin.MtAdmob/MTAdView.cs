// Stand-in for Plugin.MtAdmob's banner (ad service, plain stand-in): a view that holds its ad unit id.
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : View
    {
        public string AdsId { get; set; }
    }
}
