/*
 * Shows a selected Sibket on a player page with a web view, lists the other featured Sibkets and
 * up to ten by the same teacher, and opens a ChooseVideoAudio page when one of them is tapped. The
 * constructor binds the page to the selected item, fills the featured list without it and starts
 * the teacher lookup without waiting for it. The appearing and disappearing overrides switch the
 * keep-screen-on flag. Leaving the page also pauses playback in the web view.
 */
using ValroLia.Models;
using ValroLia.Services;
using MediaManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPlayerPage : ContentPage
    {
        #region Global Variables
        ApiServices apiServices = new ApiServices();
        Sibket selectedSibket;
        /// <summary>
        /// Copy of the featured collection that the featured layout is bound to. It is only created
        /// when a collection is passed in.
        /// </summary>
        List<Sibket> managedfeaturedSibketList;
        ObservableCollection<Sibket> featuredsibketlist;
        string VPbannerAdId = "YOUR_BANNER_AD_UNIT_ID";
        #endregion

        #region Constructor and Initialize Methods
        public VideoPlayerPage(Sibket _selectedSibket, ObservableCollection<Sibket> _featuredsibketlist = null)
        {
            InitializeComponent();
            selectedSibket = _selectedSibket;
            this.BindingContext = _selectedSibket;

            // The flag is also set again in OnAppearing, because OnDisappearing clears it when
            // another page covers this one.
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;
            featuredsibketlist = _featuredsibketlist;
            if (_featuredsibketlist != null)
            {
                // Copying keeps the removal below out of the caller's collection, which is passed
                // unchanged to the next page in both tap handlers.
                this.managedfeaturedSibketList = new List<Sibket>(_featuredsibketlist);
            }
            bannerAd.AdUnitId = VPbannerAdId;
            if (featuredsibketlist != null && featuredsibketlist.Count > 0)
            {
                // Matching by id finds the entry even when it is a different object from the
                // selected Sibket.
                var sib = featuredsibketlist.FirstOrDefault(s => s.id == selectedSibket.id);
                if (sib != null)
                {
                    managedfeaturedSibketList.Remove(sib);
                }
                BindableLayout.SetItemsSource(ListFeatured, managedfeaturedSibketList);
            }
            // This call is not awaited, so the teacher list fills in after the constructor
            // returns.
            setSibketsBySameTeacher();

        }
        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
            // The script pauses every HTML video element in the web view so that its sound stops
            // once the page is left.
            string js = @"
                var videos = document.querySelectorAll('video');  
                [].forEach.call(videos, function(video) { video.pause(); });
                ";
            playerWebView.Eval(js);
        }

        #region Teacher Sibkets
        public async void setSibketsBySameTeacher()
        {
            var teachersibkets = await apiServices.GetAllSibkets(null, selectedSibket.teacher.id.ToString(), false, 1, false);
            // If the result is null or empty, the teacher layout stays unbound.
            if (teachersibkets != null && teachersibkets.Count > 0)
            {
                var sib = teachersibkets.FirstOrDefault(s => s.id == selectedSibket.id);
                if (sib != null)
                {
                    teachersibkets.Remove(sib);
                }
                // For example, 12 results that include the current item become 11 after the
                // removal, and the first 10 are shown.
                BindableLayout.SetItemsSource(this.teachersibkets, teachersibkets.Take(10));

            }
        }
        #endregion

        #region Handling the Click for each teachers sibket
        private async void SibketSelected(object sender, EventArgs e)
        {
            StackLayout container = sender as StackLayout;
            if (container.GestureRecognizers.Count > 0)
            {
                // The tapped Sibket is read from the CommandParameter of the first gesture
                // recognizer on the container.
                Sibket sibket = (Sibket)((TapGestureRecognizer)container.GestureRecognizers[0]).CommandParameter;
                if (sibket != null)
                {
                    // Stopping the playing video
                    MediaManager.CrossMediaManager.Current.MediaPlayer.Stop();

                    ChooseVideoAudio chooseVideoAudio = new ChooseVideoAudio(sibket, featuredsibketlist);
                    // With a stack of A, B and this page, B is removed and the push gives A, this
                    // page and the new page.
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    await Navigation.PushAsync(chooseVideoAudio);
                }
            }
        }
        #endregion

        #region Handling the Click Event for the Featured Sibket
        private async void FeaturedSibketSelected(object sender, EventArgs e)
        {
            // The Frame's BindingContext is the item that the featured bindable layout assigned to
            // it.
            Sibket sibket = (sender as Frame).BindingContext as Sibket;
            if (sibket != null)
            {
                ChooseVideoAudio chooseVideoAudio = new ChooseVideoAudio(sibket, featuredsibketlist);
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                await Navigation.PushAsync(chooseVideoAudio);
            }
        }
        #endregion
    }
}
