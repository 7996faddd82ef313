/*
 * Page whose retry button rechecks network access and pops itself off the navigation stack once
 * internet is available.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionDropped : ContentPage
    {
        public ConnectionDropped()
        {
            InitializeComponent();
        }

        async void ConnectionRetry(object sender, EventArgs e)
        {
            btnConnectionRetry.Text = "Checking internet ...";
            // Only full internet access counts, so local or constrained access leaves the button
            // showing Retry.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                btnConnectionRetry.Text = "Connected";
                // Popping returns to whichever page pushed this one.
                await this.Navigation.PopAsync();
            }
            else
            {
                btnConnectionRetry.Text = "Retry";
            }
        }
    }
}
