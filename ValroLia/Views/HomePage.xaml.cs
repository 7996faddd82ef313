/*
 * Home page that fills a featured carousel and a paged list of items from ApiServices and places
 * banner ads among the list items. The constructor starts both loads as async void calls, so it
 * returns before any data arrives. Scrolling to the bottom fetches the next page, appends it to
 * the same collection the list is bound to, and re-places the banners. PAGE holds the last page
 * requested and drops to 0 once a page comes back empty, which stops further loading. Tapping an
 * item shows an interstitial when one is loaded, then opens ChooseVideoAudio with that item and
 * the featured list.
 */
using System;
using ValroLia.Models;
using ValroLia.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        private ApiServices apiServices = new ApiServices();
        ObservableCollection<Sibket> sibkets = new ObservableCollection<Sibket>();
        ObservableCollection<Sibket> featuredsibkets = new ObservableCollection<Sibket>();
        /// <summary>
        /// Last page requested from the service; 0 means a fetch returned nothing, and reloadMore
        /// then asks for no more pages.
        /// </summary>
        int PAGE = 1;
        /// <summary>
        /// The banners currently inserted into the list, kept so reloadMore can remove them before
        /// choosing new positions; each stays null until placed.
        /// </summary>
        CustomRenderers.ALBannerView adview;
        CustomRenderers.ALBannerView adview2;

        string ChooseInterAdId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        string HomePageBanner1 = "YOUR_BANNER_AD_UNIT_ID_1";
        string HomePageBanner2 = "YOUR_BANNER_AD_UNIT_ID_2";
        string HomePageBanner3 = "YOUR_BANNER_AD_UNIT_ID_3";

        public HomePage()
        {
            InitializeComponent();
            setFeaturedData();
            setData();
            bannerAd.AdUnitId = HomePageBanner1;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Preloads an interstitial each time the page appears, so the tap handlers below have
            // one to show.
            if (!DependencyService.Get<ValroLia.Services.IAdManager>().IsInterAdLoaded())
            {
                DependencyService.Get<ValroLia.Services.IAdManager>().LoadInterAd(ChooseInterAdId);
            }
        }
        public async void setData()
        {
            loading.IsVisible = true;
            loading.IsAnimationPlaying = true;
            // Replaces the collection outright; the list is bound to this instance, so the Add
            // calls in reloadMore appear without rebinding. On null or empty the container stays
            // hidden.
            sibkets = await apiServices.GetAllSibkets(null, "1", false, PAGE, false);
            loading.IsVisible = false;
            loading.IsAnimationPlaying = false;
            if (sibkets != null && sibkets.Count > 0)
            {
                BindableLayout.SetItemsSource(this.ListAllSibkets, sibkets);
                this.containerLayout.IsVisible = true;
                ShowBannerAds();
            }
        }
        public async void ShowBannerAds()
        {
            // Positions are picked from the item count, which works because reloadMore removes the
            // old banners first. For 20 items, middle is 10, the first banner goes at 4 to 9 and
            // the second at 11 to 19, since Next excludes its upper bound.
            int total = sibkets.Count;
            int middle = total / 2;
            Random random = new Random();
            if (total > 12)
            {
                int firsthalf = 0;
                try
                {
                    // If the range is rejected, the fallback lowers the start bound to 1.
                    firsthalf = random.Next(4, middle);
                }
                catch
                {
                    firsthalf = random.Next(1, middle);
                }
                // The first insert has already shifted later children by one. With 13 items,
                // middle is 6 and this index falls between 7 and 11.
                int secondhalf = random.Next(middle + 1, 2 * middle);

                adview = new CustomRenderers.ALBannerView();
                adview.AdUnitId = HomePageBanner2;
                adview.HeightRequest = 70;

                adview2 = new CustomRenderers.ALBannerView();
                adview2.AdUnitId = HomePageBanner3;
                adview2.HeightRequest = 70;

                this.ListAllSibkets.Children.Insert(firsthalf, adview);
                this.ListAllSibkets.Children.Insert(secondhalf, adview2);
            }
            else if (total > 1)
            {
                // Lists of 2 to 12 items get one banner, never before the first item; lists of 0
                // or 1 get none.
                int firsthalf = random.Next(1, total);

                adview = new CustomRenderers.ALBannerView();
                adview.AdUnitId = HomePageBanner2;
                adview.HeightRequest = 70;

                this.ListAllSibkets.Children.Insert(firsthalf, adview);
            }
        }

        public async void setFeaturedData()
        {
            // The featured request passes true and page 0, unlike the paged list.
            featuredsibkets = await apiServices.GetAllSibkets(null, "1", true, 0, false);
            if (featuredsibkets != null && featuredsibkets.Count > 0)
            {
                featuredsibketlist.ItemsSource = featuredsibkets;
                if (featuredsibkets.Count > 12)
                {
                    featuredIndicator.IsVisible = false;
                }
                // Every 5 seconds the selection moves to the next item and wraps around; with 3
                // items, index 2 moves to 0. The shown code never stops this timer.
                Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                {
                    int index = featuredsibketlist.SelectedIndex + 1;
                    if (index >= featuredsibkets.Count)
                    {
                        index = 0;
                    }
                    featuredsibketlist.SelectedIndex = index;
                    return true; // True = Repeat again, False = Stop the timer
                });
            }
        }

        private void ScrollView_OnScrolled(object sender, ScrolledEventArgs e)
        {
            ScrollView scrollView = sender as ScrollView;

            if (scrollView == null)
            {
                return;
            }

            // ContentSize.Height minus Height is the largest scroll offset. With content 2000 and
            // view 800, loading starts once ScrollY reaches 1200.
            if ((scrollView.ContentSize.Height - scrollView.Height) > e.ScrollY)
            {
                return;
            }
            reloadMore();
        }

        public async void reloadMore()
        {
            // The end indicator shows while a page is on its way, so scroll events that fire
            // during the request ask for no other page.
            if (PAGE > 0 && !loadingend.IsVisible)
            {
                // The page number goes up before the request, so the next scroll event asks for
                // the following page.
                PAGE += 1;
                loadingend.IsVisible = true;
                loadingend.IsAnimationPlaying = true;
                ObservableCollection<Sibket> newSibkets = await apiServices.GetAllSibkets(null, "1", false, PAGE, false);
                loadingend.IsVisible = false;
                loadingend.IsAnimationPlaying = false;

                if (newSibkets != null && newSibkets.Count > 0)
                {
                    // These ads were placed by index into the old list. They are taken out so new
                    // positions can be chosen over the grown list. An ad that was never placed is
                    // null and is skipped, as Remove throws on null.
                    if (adview != null) this.ListAllSibkets.Children.Remove(adview);
                    if (adview2 != null) this.ListAllSibkets.Children.Remove(adview2);
                    foreach (Sibket s in newSibkets)
                    {
                        sibkets.Add(s);
                    }
                    ShowBannerAds();
                }
                else
                {
                    // After this, the guard above blocks every later call.
                    PAGE = 0;
                }
            }
        }

       
        private void ShellOpener(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }

        private async void SibketSelected(object sender, EventArgs e)
        {
            if (DependencyService.Get<ValroLia.Services.IAdManager>().IsInterAdLoaded())
            {
                DependencyService.Get<ValroLia.Services.IAdManager>().ShowInterAd();
            }

            Frame send = sender as Frame;
            // The item frame's first gesture recognizer carries the item as its CommandParameter;
            // the cast assumes it is a TapGestureRecognizer.
            if (send.GestureRecognizers.Count > 0)
            {
                var TypedGesture = (TapGestureRecognizer)send.GestureRecognizers[0];

                Sibket selected_sibket = (Sibket)TypedGesture.CommandParameter;
                if (selected_sibket != null)
                {
                    // The next page receives the featured list, not the paged list.
                    ChooseVideoAudio chooseVideoAudio = new ChooseVideoAudio(selected_sibket, featuredsibkets);
                    await Navigation.PushAsync(chooseVideoAudio);
                }
            }
        }

        private async void FeaturedSibketSelected(object sender, EventArgs e)
        {
            if (DependencyService.Get<ValroLia.Services.IAdManager>().IsInterAdLoaded())
            {
                DependencyService.Get<ValroLia.Services.IAdManager>().ShowInterAd();
            }
            StackLayout send = sender as StackLayout;

            // Featured items take the tapped item from the binding context instead of a gesture
            // parameter.
            Sibket selected_sibket = (Sibket)send.BindingContext;
            if (selected_sibket != null)
            {
                ChooseVideoAudio chooseVideoAudio = new ChooseVideoAudio(selected_sibket, featuredsibkets);
                await Navigation.PushAsync(chooseVideoAudio);
            }
        }
    }
}
