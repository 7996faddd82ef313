/*
 * Lets the user choose audio or video playback of one Sibket, then pushes the matching player page
 * onto the navigation stack. The constructor disables and dims the video frame when there is no
 * video file, and hides the audio frame when there is no audio file, so the user cannot pick a
 * format the item lacks. Each time the page appears, it requests an interstitial ad unless one is
 * already loaded.
 */
using ValroLia.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValroLia.CustomRenderers;
using ValroLia.Services;

namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseVideoAudio : ContentPage
    {
        string selectedFormat;
        Sibket selectedSibket;
       

        ObservableCollection<Sibket> featuredsibketlist = null;

     
        string ChooseVidAudbannerAdId = "YOUR_BANNER_AD_UNIT_ID";
        string ChooseInterAdId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        public ChooseVideoAudio(Sibket _selectedSibket, ObservableCollection<Sibket> _featuredsibketlist =null)
        {
            InitializeComponent();
            Title = "ChooseVideoAudio";
            // _selectedSibket must not be null, because it is dereferenced here before it is
            // stored.
            if(_selectedSibket.videofile == null)
            {
                videoFrame.IsEnabled = false;
                videoFrame.Opacity = .5;
            }
            if(_selectedSibket.audiofile == null)
            {
                audioFrame.IsVisible = false;
            }
          

            selectedSibket = _selectedSibket;
            // Stays null when the caller omits it, and is passed unchanged to the video player.
            featuredsibketlist = _featuredsibketlist;

            bannerAd.AdUnitId = ChooseVidAudbannerAdId;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadInterAd();
            
        }

        public async void LoadInterAd()
        {     

            // OnAppearing runs again whenever a player page is popped, so this check avoids
            // loading a second interstitial.
            if (!DependencyService.Get<IAdManager>().IsInterAdLoaded())
            {
                DependencyService.Get<IAdManager>().LoadInterAd(ChooseInterAdId);
            }

        }



        async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();

        }

        async void AudioFrameTapped(object sender, EventArgs e)
        {
            selectedFormat = "audio";
            AudioPlayerPage audioplayerpage = new AudioPlayerPage(selectedSibket);
            
            await Navigation.PushAsync(audioplayerpage);
        }



        async void VideoFrameTapped(object sender, EventArgs e)
        {
            selectedFormat = "video";
            // Only the video player receives the featured list.
            VideoPlayerPage videoplayerpage = new VideoPlayerPage(selectedSibket,featuredsibketlist);
            await Navigation.PushAsync(videoplayerpage);
        }
    }
}
