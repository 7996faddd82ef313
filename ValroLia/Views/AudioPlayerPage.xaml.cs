/*
 * Plays the selected item's media inside a web view and controls it from native buttons by running
 * JavaScript against the page's video elements. The constructor binds the item, starts a
 * one-second timer and makes a first attempt to read the total duration. On each tick, on the main
 * thread, the page reads the video's current time to move the slider and the time label. While the
 * duration is still unset and the video is not paused, the tick also retries reading it.
 * Play/pause, skip, rewind, restart and slider drags set currentTime or call play/pause through
 * Eval, and they share playStatus with the timer.
 */
using System;
using ValroLia.Models;
using ValroLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Timers;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace ValroLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioPlayerPage : ContentPage
    {
        /// <summary>
        /// The item handed in by the caller, which is also the page's binding context, so the XAML
        /// bindings read from it.
        /// </summary>
        Sibket selectedSibket;
        ApiServices apiServices = new ApiServices();
        /// <summary>
        /// Each page polls with its own timer, which runs only while the page is shown.
        /// </summary>
        System.Timers.Timer aTimer;
        /// <summary>
        /// Set to true only once setTotalPlayerTime has filled in the total label and the slider
        /// range. Until then, each tick may call it again.
        /// </summary>
        bool totalDurationSet;
        

        /// <summary>
        /// Assigned to the banner ad in the constructor.
        /// </summary>
        string APbannerAdId = "YOUR_BANNER_AD_UNIT_ID";

        /// <summary>
        /// Starts true, so the timer updates the position from the first tick. The play/pause
        /// button toggles it, and while it is false the tick skips reading the position.
        /// </summary>
        bool playStatus = true;

        public AudioPlayerPage(Sibket _selectedSibket)
        {
            InitializeComponent();
            DeviceDisplay.KeepScreenOn = true;
            selectedSibket = _selectedSibket;
            this.BindingContext = selectedSibket;
            bannerAd.AdUnitId = APbannerAdId;
            // Must run before OnAppearing, which calls aTimer.Start and would fail on a null
            // timer. SetTimer also enables the timer itself, so ticks begin straight away.
            SetTimer();
            // This is an async void call and is not awaited. If the web view has no video yet, it
            // returns early and the timer retries later.
            setTotalPlayerTime();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DeviceDisplay.KeepScreenOn = true;
            aTimer.Start();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DeviceDisplay.KeepScreenOn = false;
            aTimer.Stop();
            // Pauses every video element, not only the first, so audio stops when the page is
            // left.
            var playerCommand = @"
                var videos = document.querySelectorAll('video');  
                [].forEach.call(videos, function(video) { video.pause(); });
                ";
            playerWebView.Eval(playerCommand);
        }

        async void setTotalPlayerTime()
        {
            if (!totalDurationSet)
            {
                var commandDuration = @"
                var video = document.querySelector('video');  
                video.duration;
                ";
                var durationStr = await playerWebView.EvaluateJavaScriptAsync(commandDuration);
                // A null or empty result means no duration came back. Returning before the flag is
                // set leaves the retry to a later tick.
                if (durationStr == null || durationStr == "" )
                {
                    return; 
                }
                // If parsing fails, the value stays 0. The display then shows 00:00 and the flag
                // is still set.
                float totalDuration = 0;
                try
                {
                    totalDuration = float.Parse(durationStr, CultureInfo.InvariantCulture);
                }
                catch
                {

                }


                var formatTime = @"hh\:mm\:ss";
                // From one hour on, hh:mm:ss, as TimeSpan minutes wrap at 60: 3600 s shows
                // "01:00:00".
                if (totalDuration < 3600)
                {
                    formatTime = @"mm\:ss";
                }
                TimeSpan totalTimeSpan = TimeSpan.FromSeconds(totalDuration);
                var totalTimeFormatted = totalTimeSpan.ToString(formatTime);
                TotalDuration.Text = totalTimeFormatted;
                // The slider works in seconds, so the timer can assign currentTime to Value
                // directly.
                SliderSongPlayDisplay.Maximum = totalDuration;
                SliderSongPlayDisplay.Minimum = 0;
                totalDurationSet = true;
            }
        }

        private void SetTimer()
        {
            // Create a timer with a one second interval.
            aTimer = new System.Timers.Timer(1000);
            // Hook up the Elapsed event for the timer. 
            aTimer.Elapsed += OnTimedEvent;
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }


        /// <summary>
        /// Elapsed is raised on a thread-pool thread. The work is queued to the main thread because
        /// it touches the web view and labels, and this method returns as soon as it is queued.
        /// </summary>
        async void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {


                if (playStatus)
                {
                    var commandCurrentTime = @"
                    var video = document.querySelector('video');  
                    video.currentTime;
                    ";
                    var currentTimeStr = await playerWebView.EvaluateJavaScriptAsync(commandCurrentTime);
                    float currentTime = 0;

                    try
                    {
                        currentTime = float.Parse(currentTimeStr, CultureInfo.InvariantCulture);
                    }
                    catch
                    {

                    }
                    // A time of 0, whether at the very start or after a failed parse, leaves the
                    // label and slider as they were.
                    if (currentTime > 0)
                    {
                        var formatTime = @"hh\:mm\:ss";
                        // For example, 75.5 seconds is shown as "01:15".
                        if (currentTime < 3600)
                        {
                            formatTime = @"mm\:ss";
                        }
                        TimeSpan currentTimeSpan = TimeSpan.FromSeconds(currentTime);
                        var currentTimeFormatted = currentTimeSpan.ToString(formatTime);
                        // Setting Value raises ValueChanged and so calls OnSeek. A normal
                        // one-second advance stays under OnSeek's 2-second threshold, so it does
                        // not seek the video.
                        SliderSongPlayDisplay.Value = currentTime;
                        CurrentTimePosition.Text = currentTimeFormatted;
                    }
                }
                // The duration read is retried only while the video reports that it is not paused.
                // A failed parse leaves pauseStatus false, so the retry still happens.
                if (!totalDurationSet)
                {
                    Console.Write("HERE");
                    var commandPausedStatus = @"
                    var video = document.querySelector('video');  
                    video.paused;
                    ";
                    var pauseStatus = false;
                    var pauseStatusStr = await playerWebView.EvaluateJavaScriptAsync(commandPausedStatus);

                    try
                    {
                        // bool.Parse accepts "true" or "false" in any letter case and throws on
                        // anything else.
                        pauseStatus = bool.Parse(pauseStatusStr);
                    }
                    catch
                    {

                    }
                    if (!pauseStatus)
                    {
                        setTotalPlayerTime();
                    }
                }
            });
            return;


        }

        /// <summary>
        /// Pauses or plays every video on the page, then flips playStatus and swaps the button
        /// image to match the new state.
        /// </summary>
        async void playPauseAudioClicked(object sender, EventArgs e)
        {
            if (playStatus)
            {
                var commandPause = @"
                var videos = document.querySelectorAll('video');  
                [].forEach.call(videos, function(video) { video.pause(); });
                ";
                playerWebView.Eval(commandPause);
                playStatus = false;
                btnPlay.Source = "mediaplay.png";
            }
            else
            {
                var commandPlay = @"
                var videos = document.querySelectorAll('video');  
                [].forEach.call(videos, function(video) { video.play(); });
                ";
                playerWebView.Eval(commandPlay);
                playStatus = true;
                btnPlay.Source = "mediapause.png";

            }
        }


        async void ForwardButton_Clicked(object sender, System.EventArgs e)
        {
            var commandCurrentTime = @"
                    var video = document.querySelector('video');  
                    video.currentTime;
                    ";
            var currentTimeStr = await playerWebView.EvaluateJavaScriptAsync(commandCurrentTime);
            float currentTime = 0;

            try
            {
                currentTime = float.Parse(currentTimeStr, CultureInfo.InvariantCulture);
            }
            catch
            {

            }
            // Nothing happens while the position reads 0. Otherwise the video jumps 10 seconds
            // ahead, for example from 42.3 to 52.3.
            if (currentTime > 0)
            {
                double setTime = currentTime + 10;
                var forwardCommand = @"
                var video = document.querySelector('video');  
                video.currentTime = " + setTime.ToString(CultureInfo.InvariantCulture) + "; ";
                playerWebView.Eval(forwardCommand);
            }

        }

        async void RewindButton_Clicked(object sender, System.EventArgs e)
        {
            var commandCurrentTime = @"
                    var video = document.querySelector('video');  
                    video.currentTime;
                    ";
            var currentTimeStr = await playerWebView.EvaluateJavaScriptAsync(commandCurrentTime);
            float currentTime = 0;

            try
            {
                currentTime = float.Parse(currentTimeStr, CultureInfo.InvariantCulture);
            }
            catch
            {

            }

            double setTime = 0;
            // Clamps at the start: from 7 seconds it goes to 0, and from 25 seconds it goes to 15.
            if (currentTime <= 10)
            {
                setTime = 0;
            }
            else
            {
                setTime = currentTime - 10;
            }
            // At position 0 no command is sent, since there is nothing to rewind.
            if (currentTime > 0)
            {
                var rewindCommand = @"
                var video = document.querySelector('video');  
                video.currentTime = " + setTime.ToString(CultureInfo.InvariantCulture) + "; ";
                playerWebView.Eval(rewindCommand);
            }

        }

        async void SeekToFirst_Clicked(object sender, System.EventArgs e)
        {
            // Only the first video element is reset to 0 seconds.
            var seekToFirstCommand = @"
                var video = document.querySelector('video');  
                video.currentTime = 0;
                ";
            playerWebView.Eval(seekToFirstCommand);
        }

        async void BackButtonClicked(object sender, System.EventArgs e)
        {
            // Popping the page runs OnDisappearing, which stops the timer and pauses the videos.
            await this.Navigation.PopAsync();
        }

        async void OnSeek(object sender, ValueChangedEventArgs e)
        {
            double newValue = e.NewValue;
            double oldValue = e.OldValue;
            // A change larger than 2 seconds is treated as a user drag. For example, moving from
            // 30 to 90 seeks the video to 90, while a tick from 30 to 31 does nothing.
            if (Math.Abs(newValue - oldValue) > 2)
            {
                var commandSeek = @"
                var video = document.querySelector('video');  
                video.currentTime = " + newValue.ToString(CultureInfo.InvariantCulture) + "; ";
                playerWebView.Eval(commandSeek);
                SliderSongPlayDisplay.Value = newValue;
            }

        }



    }

}
