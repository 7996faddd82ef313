/*
 * Shows one advert in a popup whose bindings read from that advert. Tapping download opens the
 * advert's link in a browser, and tapping close removes the popup. When the popup disappears, it
 * sends the "OnMyAdClosed" message.
 */
using ValroLia.Models;
using ValroLia.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MyAdvertPopup : PopupPage
    {
        Advert advert;
        public MyAdvertPopup(Advert _advert)
        {
            InitializeComponent();
            advert = _advert;
            BindingContext = _advert;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Subscribers must register with App as the sender type and this exact message name.
            MessagingCenter.Send<App>((App)Application.Current, "OnMyAdClosed");
        }

        private async void DownloadClicked(object sender, EventArgs e)
        {
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(advert.link, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            }
            catch(Exception)
            {

            }
        }

        private async void CloseClicked(object sender, EventArgs e)
        {
            // Pops every popup on the stack, not only this one, with animation.
            await PopupNavigation.PopAllAsync(true);

        }
    }
}
