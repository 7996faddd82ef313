/*
 * Puts a splash popup over the page when it is built and again when it appears, then removes all
 * popups and makes a new shell the application's root page. The page therefore lives only until
 * its first appearance.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
            popup();
        }
        public async void popup()
        {
            Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new SplashPopup(), false);
         
        }
        protected override void OnAppearing()
        {
            popup();
            base.OnAppearing();


            // Replaces the root page on first appearance and closes the wait popups, so the splash
            // never lingers.
            Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(false);
            Application.Current.MainPage = new AppShell();

        }
        public async void AnimateSplash()
        {
           System.Threading.Thread.Sleep(5000);
        }
        void Go(object sender, EventArgs e)
        {
            // Takes the usual event-handler arguments and, like OnAppearing, makes a new shell the
            // root page.
            Application.Current.MainPage = new AppShell();
        }
    }
}
