/*
 * Plays lessons through the app's player pages while headless Chromium renders the WebView. Media
 * reads the media state from each screen's "(media t / d s, state)" line. The audio test first
 * writes a 40-second tone into the server's media folder with sox. It then checks the time labels,
 * pause and play, the slider, the jump buttons, a comma-decimal culture, and that leaving the page
 * pauses the media and stops polling. The video test checks the lists of other lessons and the
 * back navigation.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using ValroLia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PhoneDevice;
using Xunit;

// The players stream from the lessons API stand-in into the WebView, here headless Chromium.
public class PlayerTests
{
    /// <summary>The media time the screen shows for the web view, and whether it plays.</summary>
    static (double Time, bool Playing) Media(string screen)
    {
        // Group 1 is the current time in seconds and group 2 is the state word. Only "playing"
        // counts as playing.
        var m = Regex.Match(screen, @"\(media ([\d.]+) / [\d.]+ s, (\w+)\)");
        Assert.True(m.Success, screen);
        // The screen writes times with a dot, so they are parsed with the invariant culture
        // whatever the thread culture is.
        return (double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), m.Groups[2].Value == "playing");
    }

    /// <summary>
    /// Puts the bounds before the value so the expected range reads first in the calls below.
    /// </summary>
    static void InRange(double low, double high, double value) => Assert.InRange(value, low, high);

    [Fact]
    public async Task Audio_player_streams_the_lesson_and_its_controls_act_on_it()
    {
        await using var app = await AppSession.LaunchAsync();
        // sox writes a 40 s, 440 Hz mono tone at 8 kHz, which leaves room for the 10 s jumps. The
        // process is awaited so the file exists before any lesson is tapped.
        Process.Start("sox", $"-n -r 8000 -c 1 {app.Server.Folder}/media/tone.wav synth 40 sine 440").WaitForExit();
        app.Tap("ስብከት 1 |");
        app.Tap("Stream Audio");
        app.Do("wait 3");
        // 00:40 is the duration label, and the elapsed label must read 1 to 4 seconds after the 3
        // s wait.
        Assert.Contains("\n00:40\n", app.Screen);
        var start = Media(app.Screen);
        Assert.True(start.Playing);
        var time = Regex.Match(app.Screen, @"^00:(\d\d)$", RegexOptions.Multiline);
        Assert.InRange(int.Parse(time.Groups[1].Value), 1, 4);
        InRange(start.Time + 1, start.Time + 4, Media(app.Do("wait 2")).Time);

        Assert.False(Media(app.Tap("mediapause.png")).Playing);
        Assert.Contains("] mediaplay.png", app.Screen);
        // Paused, the page polls no time, so no reading taken before a seek lands after it.
        InRange(20, 20.5, Media(app.Do("slide " + app.Number("slider") + " 20")).Time);
        // Starting from 20 s, forward and back each move 10 s: first to 30 and then back to 20.
        // Back-to-start then gives exactly 0.
        InRange(30, 30.5, Media(app.Tap("mediafastforward.png")).Time);
        InRange(20, 20.5, Media(app.Tap("mediafastbackward.png")).Time);
        InRange(0, 0, Media(app.Tap("mediabacktostart.png")).Time);
        Assert.True(Media(app.Tap("mediaplay.png")).Playing);
        Assert.Contains("] mediapause.png", app.Screen);
        InRange(3, 6, Media(app.Do("wait 3")).Time);
        // From a time of 3 to 6 s, a 10 s step back lands between 0 and 2, so it does not go below
        // zero.
        InRange(0, 2, Media(app.Tap("mediafastbackward.png")).Time);

        // A phone that writes decimals with a comma reads and sets the same times.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try
        {
            var now = Media(app.Do("wait 2")).Time;
            Assert.Matches(@"\n00:0\d\n", app.Screen);
            // The forward jump under de-DE must still land 10 s ahead. The range 9.5 to 12 allows
            // for playback time during the tap.
            InRange(now + 9.5, now + 12, Media(app.Tap("mediafastforward.png")).Time);
        }
        finally
        {
            // Resetting to null gives later code on new threads the default culture again.
            CultureInfo.DefaultThreadCurrentCulture = null;
        }

        // Leaving the page pauses the media before its web view closes.
        var page = (AudioPlayerPage)Platform.CurrentPage;
        var player = Phone.Descendants(page).OfType<Xamarin.Forms.WebView>().Single();
        var web = (Android.Webkit.WebView)Platform.GetRenderer(player).View;
        string paused = null;
        // The handler reads the video element's paused flag through the native WebView while the
        // page disappears, before the view is torn down. It does this on a worker thread and
        // blocks until the answer returns.
        page.Disappearing += (s, e) => paused = Task.Run(() => web.EvaluateJavascript("document.querySelector('video').paused")).Result;
        Assert.StartsWith("== ChooseVideoAudio ==", app.Tap("backarrow.png"));
        Assert.Equal("true", paused);
        // The page left polls its web view no more.
        int polls = 0;
        ((IWebViewController)player).EvaluateJavaScriptRequested += script => { polls++; return Task.FromResult<string>(null); };
        app.Do("wait 3");
        Assert.Equal(0, polls);
    }

    [Fact]
    public async Task Video_player_lists_other_lessons_and_replaces_the_choice_page()
    {
        await using var app = await AppSession.LaunchAsync();
        app.Tap("ስብከት 2 |");
        app.Tap("Stream Video");
        Assert.StartsWith("== VideoPlayerPage ==", app.Screen);
        // The video page loads the same server media file in its web view.
        Assert.Contains("web " + app.Server.Url + "/media/tone.wav (media", app.Screen);
        var lessons = Regex.Matches(app.Screen, @"^\[\d+\] (ስብከት \d+) \|.*$", RegexOptions.Multiline);
        // Entries whose line ends in 48:12 form one list and the rest form the other. Both leave
        // out lesson 2, the one playing.
        var teachers = lessons.Where(m => !m.Value.EndsWith("48:12")).Select(m => m.Groups[1].Value).ToList();
        var featured = lessons.Where(m => m.Value.EndsWith("48:12")).Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(new[] { 1, 3, 4, 5, 6, 7, 8, 9, 10 }.Select(i => "ስብከት " + i), teachers);
        Assert.Equal(Enumerable.Range(1, 25).Where(i => i != 2).Select(i => "ስብከት " + i), featured);

        // Another lesson opens its choice page. Back returns to the video page, since the video
        // page replaced the first choice page, and one more back reaches HomePage.
        app.Tap("ስብከት 5 |");
        Assert.StartsWith("== ChooseVideoAudio ==", app.Screen);
        Assert.StartsWith("== VideoPlayerPage ==", app.Tap("backarrow.png"));
        Assert.StartsWith("== HomePage ==", app.Do("back"));
    }
}
