/*
 * Builds the Forms application. The constructor makes the shell the main page. On start the app
 * checks connectivity at once and again on every change, pushing a connection-dropped page
 * whenever internet access is missing, then fetches adverts and shows the first in a popup.
 */
using System;
using ValroLia.Services;
using ValroLia.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValroLia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// VALROLIA_BASE_URL, when set, replaces the default base address for every API call.
        /// </summary>
        public static string baseUrl = Environment.GetEnvironmentVariable("VALROLIA_BASE_URL") ?? "https://api.example.com";
        public static string clientAdminToken = "YOUR_CLIENT_ADMIN_TOKEN";

        public App()
        {
            InitializeComponent();
            MainPage = new AppShell();
        }

        protected override async void OnStart()
        {
            Connectivity.ConnectivityChanged += (sender, e) => CheckConnection();
            CheckConnection();
            var adverts = await new ApiServices().GetAllAdverts();
            if (adverts != null && adverts.Count > 0)
            {
                await PopupNavigation.PushAsync(new MyAdvertPopup(adverts[0]));
            }
        }

        async void CheckConnection()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await MainPage.Navigation.PushAsync(new ConnectionDropped());
            }
        }
    }
}
