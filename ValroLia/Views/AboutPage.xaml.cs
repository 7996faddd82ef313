/*
 * Builds an about page that, when constructed, fills its title label with a fixed description and
 * gives its banner ad its unit id.
 */
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;
using MediaManager;

namespace ValroLia.Views
{
    public partial class AboutPage : ContentPage
    {
        string AbtPagebannerAdId = "ca-app-pub-0000000000000000/0000000000";
        public AboutPage()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates the title and bannerAd elements
            // that setData writes to.
            setData();
        }

        public async void setData()
        {
            string data = "ይህ መተግበሪያ የመምህር ዮናስ ተሾመ ትምህርቶችን እንዲሁም ስብከቶችን በ አንድ ቦታ ለማግኘት ሚያገለግል መተግበሪያ ነው።";
            title.Text = data;
            bannerAd.AdsId = AbtPagebannerAdId;
        }

        string donationUrl = "https://www.paypal.com/donate/?hosted_button_id=YOUR_BUTTON_ID"; 
    }
}
