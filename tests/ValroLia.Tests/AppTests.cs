using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using Com.Applovin.Mediation.Ads;
using ValroLia;
using ValroLia.CustomRenderers;
using ValroLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PhoneDevice;
using Xunit;

// Through the device stand-in, as a user starts and uses the app (sample db: lessons 1-25 are
// teacher 1's; 4 and 12 have no video, 7 no audio).
public class AppTests
{
    /// <summary>
    /// Only the first page of ten lessons is shown at launch, so lesson 11 must be absent. The test
    /// then checks that both banners loaded and that the interstitial is ready before any tap.
    /// </summary>
    [Fact]
    public async Task Launch_shows_teacher_1s_first_page_with_banners_and_an_interstitial()
    {
        await using var app = await AppSession.LaunchAsync();

        Assert.StartsWith("== HomePage ==", app.Screen);
        for (int i = 1; i <= 10; i++)
            Assert.Contains("] ስብከት " + i + " | በ መምህር ዮናስ ተሾመ", app.Screen);
        Assert.DoesNotContain("ስብከት 11 |", app.Screen);
        // Banners are looked up in the live Forms tree of the current page rather than in the
        // screen text. This lets the test inspect their native MaxAdView renderers.
        var banners = Phone.Descendants(Platform.CurrentPage).OfType<ALBannerView>().ToList();
        Assert.Equal(2, banners.Count);
        Assert.All(banners, b => Assert.True(((MaxAdView)Platform.GetRenderer(b).View).Loaded));
        // 50 units high: 100 pixels on the device's 2x screen.
        Assert.All(banners, b => Assert.Equal(100, Platform.GetRenderer(b).View.LayoutParameters.Height));
        // The interstitial has to be loaded at launch so that the first lesson tap can show it at
        // once.
        Assert.True(DependencyService.Get<IAdManager>().IsInterAdLoaded());
    }

    [Fact]
    public async Task Menu_button_opens_the_flyout_and_About_shows_its_text_and_banner()
    {
        await using var app = await AppSession.LaunchAsync();

        // Tap returns the new screen, so the flyout header can be checked straight from its
        // result.
        Assert.StartsWith("== Flyout ==", app.Tap("navmenu.png"));
        app.Tap("ስለ");
        Assert.StartsWith("== AboutPage ==", app.Screen);
        Assert.Contains("ይህ መተግበሪያ የመምህር ዮናስ ተሾመ ትምህርቶችን", app.Screen);
        Assert.Contains("[banner ad ca-app-pub-0000000000000000/0000000000]", app.Screen);
    }

    [Fact]
    public async Task Menu_item_opens_its_page_in_the_browser()
    {
        await using var app = await AppSession.LaunchAsync();

        app.Tap("navmenu.png");
        app.Tap("Telegram");
        // The browser launch shows only as a notice line in the screen text, and the app itself
        // stays on HomePage.
        Assert.Contains("! Browser: https://t.me/example_publisher", app.Screen);
        Assert.StartsWith("== HomePage ==", app.Screen);
    }

    [Fact]
    public async Task Tapping_a_lesson_shows_the_interstitial_then_the_choice_page()
    {
        await using var app = await AppSession.LaunchAsync();

        app.Tap("ስብከት 1 |");
        // The ad notice and the choice page appear on the same screen, so one tap both shows the
        // interstitial and navigates.
        Assert.Contains("! AppLovin: interstitial YOUR_INTERSTITIAL_AD_UNIT_ID shown", app.Screen);
        Assert.StartsWith("== ChooseVideoAudio ==", app.Screen);
        Assert.Contains("] በ ቪዲዮ ተመልከቱ | Stream Video", app.Screen);
        Assert.Contains("] በ ድምጽ ያዳምጡ | Stream Audio", app.Screen);
        // The back arrow on the choice page returns to HomePage.
        Assert.StartsWith("== HomePage ==", app.Tap("backarrow.png"));
    }
}

public class HomeAndRulesTests
{
    /// <summary>
    /// Keeps only the sibkets with id up to count. Each node is deep-cloned because a JsonNode that
    /// already has a parent cannot be added to a new array.
    /// </summary>
    static Action<JsonObject> Lessons(int count) =>
        db => db["sibkets"] = new JsonArray(db["sibkets"].AsArray().Where(s => (int)s["id"] <= count).Select(s => s.DeepClone()).ToArray());

    /// <summary>
    /// Replaces appversions with a single record. The current and minimum values decide whether the
    /// app shows no prompt, an optional one or a forced one.
    /// </summary>
    static Action<JsonObject> Versions(string current, string minimum) =>
        db => db["appversions"] = JsonNode.Parse($"[{{\"id\":3,\"name\":\"ValroLia\",\"currentversion\":\"{current}\",\"mimimumversion\":\"{minimum}\"}}]");

    /// <summary>The lines of HomePage's lesson list: lessons and the banner ads placed among them.</summary>
    static List<string> List(string screen) =>
        screen.Split('\n').SkipWhile(l => l != "ሌሎች ትምህርቶች").Skip(1).TakeWhile(l => l.Contains("ስብከት") || l.StartsWith("[banner")).ToList();

    /// <summary>
    /// Gives the positions of banner lines within List's result. With two lessons the list reads
    /// lesson, banner, lesson, so the result is [1].
    /// </summary>
    static List<int> AdIndexes(string screen) =>
        List(screen).Select((line, i) => (line, i)).Where(x => x.line.StartsWith("[banner")).Select(x => x.i).ToList();

    [Fact]
    public async Task Version_check_forces_offers_or_skips_the_update()
    {
        // The sample db's version record produces no prompt, so launch goes straight to HomePage.
        await using (var upToDate = await AppSession.LaunchAsync())
            Assert.StartsWith("== HomePage ==", upToDate.Screen);

        // With current 1.2 and minimum 1.0 the prompt is optional and offers a "later" button.
        // Tapping OK opens the store link and then returns to HomePage.
        await using (var optional = await AppSession.LaunchAsync(Versions("1.2", "1.0")))
        {
            Assert.StartsWith("== Alert ==", optional.Screen);
            Assert.Contains("] ሌላ ጊዜ", optional.Screen);
            optional.Tap("እሺ");
            Assert.Contains("! Browser: https://play.google.com/store/apps/details?id=com.example.sermons", optional.Screen);
            Assert.StartsWith("== HomePage ==", optional.Screen);
        }
        // A three-part current version of 1.0.1 still brings up the optional prompt.
        await using (var threeParts = await AppSession.LaunchAsync(Versions("1.0.1", "1.0")))
            Assert.Contains("] ሌላ ጊዜ", threeParts.Screen);

        // The forced update ends the process, so the device runs as a child process here.
        await using var server = await LessonsServer.StartAsync(Versions("1.6", "1.5"));
        // Device.dll sits beside the test assembly. The server URL reaches the child through
        // VALROLIA_BASE_URL, because setting App.baseUrl in this process would not affect the
        // child.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
        { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["VALROLIA_BASE_URL"] = server.Url;
        using var device = Process.Start(start);
        // stderr is read concurrently from the start so a full error pipe cannot stall the child
        // while stdout is being read. It is awaited only after the child exits.
        var stderr = device.StandardError.ReadToEndAsync();
        var screen = await ReadScreen(device.StandardOutput);
        Assert.StartsWith("== Alert ==", screen);
        Assert.DoesNotContain("ሌላ ጊዜ", screen);
        // DisplayAlert with a cancel button alone: one button, as on a phone.
        Assert.Contains("\n[1] እሺ\n", screen);
        Assert.DoesNotContain("[2]", screen);
        // Answering the alert with item 1 must end the child within 30 s with a nonzero exit code.
        // The store link must then appear in its log output.
        device.StandardInput.WriteLine("1");
        Assert.True(device.WaitForExit(30000));
        Assert.NotEqual(0, device.ExitCode);
        Assert.Contains("I/Browser: https://play.google.com/store/apps/details?id=com.example.sermons", await stderr);
    }

    /// <summary>
    /// Collects lines until the first empty line or the end of the stream. That empty line marks
    /// where one screen's text ends in the child's output.
    /// </summary>
    static async Task<string> ReadScreen(StreamReader reader)
    {
        var text = new StringBuilder();
        for (string line; !string.IsNullOrEmpty(line = await reader.ReadLineAsync());)
            text.AppendLine(line);
        return text.ToString();
    }

    [Fact]
    public async Task Featured_carousel_advances_every_5_seconds_and_wraps()
    {
        // With three lessons, Shown reads the line after the carousel heading. Three 5-second
        // waits step it through lessons 1, 2 and 3 and then back to 1.
        await using var app = await AppSession.LaunchAsync(Lessons(3));
        string Shown() => app.Screen.Split('\n').SkipWhile(l => l != "በብዛት የተጎበኙ").ElementAt(1);

        Assert.Contains("ስብከት 1 |", Shown());
        app.Do("wait 5");
        Assert.Contains("ስብከት 2 |", Shown());
        app.Do("wait 5");
        Assert.Contains("ስብከት 3 |", Shown());
        app.Do("wait 5");
        Assert.Contains("ስብከት 1 |", Shown());
    }

    [Fact]
    public async Task Endless_scroll_appends_pages_replaces_the_ads_and_stops_at_an_empty_page()
    {
        await using var app = await AppSession.LaunchAsync();
        // At launch the list holds 10 lessons plus one banner, 11 lines in all, and the banner
        // sits at an index from 1 to 9.
        Assert.Equal(11, List(app.Screen).Count);
        Assert.InRange(Assert.Single(AdIndexes(app.Screen)), 1, 9);

        // The finger reaches the bottom, moves up a little and back while page 2 is on its way.
        var scroll = Phone.Descendants(Platform.CurrentPage).OfType<ScrollView>().First(s => s.Orientation != ScrollOrientation.Horizontal);
        // The positions are set on the main looper, as real touch handling would set them. The
        // list hits the bottom, moves 10 units up and hits the bottom again before page 2 arrives,
        // yet it must grow by exactly one page.
        Android.OS.Looper.MainLooper.Send(_ =>
        {
            foreach (int up in new[] { 0, 10, 0 })
                ((IScrollViewController)scroll).SetScrolledPosition(0, scroll.ContentSize.Height - scroll.Height - up);
        }, null);
        // wait 0 lets pending work finish. The 22 lines are 20 lessons and 2 banners: the first
        // banner is re-placed at index 4 to 9, and a second one is added at 11 to 19.
        app.Do("wait 0");
        Assert.Equal(22, List(app.Screen).Count);
        Assert.Contains("ስብከት 20 |", app.Screen);
        var ads = AdIndexes(app.Screen);
        Assert.Equal(2, ads.Count);
        Assert.InRange(ads[0], 4, 9);
        Assert.InRange(ads[1], 11, 19);

        // Page 3 adds lessons 21 to 25, which makes 27 lines (25 lessons and 2 banners). Page 4 is
        // empty, so the next scroll adds nothing.
        Assert.Equal(27, List(app.Do("scroll")).Count);
        Assert.Equal(27, List(app.Do("scroll")).Count);
        // Page 4 was empty, so more lessons on the server are no longer asked for.
        File.WriteAllText(Path.Combine(app.Server.Folder, "db.json"), File.ReadAllText(Path.Combine(app.Server.Folder, "db.json")).Replace("\"teacherid\":2", "\"teacherid\":1"));
        Assert.Equal(27, List(app.Do("scroll")).Count);
        Assert.False(app.Phone.Ended);
    }

    [Fact]
    public async Task Banner_ads_are_placed_by_the_number_of_lessons()
    {
        // A single lesson gets no banner, while two lessons get one banner between them at index
        // 1.
        await using (var one = await AppSession.LaunchAsync(Lessons(1)))
            Assert.Empty(AdIndexes(one.Screen));
        await using var two = await AppSession.LaunchAsync(Lessons(2));
        Assert.Equal(new[] { 1 }, AdIndexes(two.Screen));
    }

    /// <summary>
    /// Lesson 4 has no video, so its option is dimmed and tapping it stays on the choice page.
    /// Lesson 7 has no audio, so its audio option is gone while video stays enabled.
    /// </summary>
    [Fact]
    public async Task Choice_page_dims_a_missing_video_and_hides_a_missing_audio()
    {
        await using var app = await AppSession.LaunchAsync();
        app.Tap("ስብከት 4 |");
        Assert.Contains("] (dimmed) በ ቪዲዮ ተመልከቱ", app.Screen);
        Assert.StartsWith("== ChooseVideoAudio ==", app.Tap("Stream Video"));
        app.Tap("backarrow.png");
        app.Tap("ስብከት 7 |");
        Assert.DoesNotContain("Stream Audio", app.Screen);
        Assert.Contains("] በ ቪዲዮ ተመልከቱ", app.Screen);
    }

    /// <summary>
    /// Turning the network off switches to the offline page. Retry keeps that page up until the
    /// network is back on, and then leads to HomePage.
    /// </summary>
    [Fact]
    public async Task Offline_screen_stays_until_the_network_is_back()
    {
        await using var app = await AppSession.LaunchAsync();
        Assert.StartsWith("== ConnectionDropped ==", app.Do("net off"));
        Assert.StartsWith("== ConnectionDropped ==", app.Tap("Retry"));
        Assert.Contains("] Retry", app.Screen);
        app.Do("net on");
        Assert.StartsWith("== HomePage ==", app.Tap("Retry"));
    }

    /// <summary>
    /// With adverts kept, the popup comes before HomePage. Closing it must send exactly one
    /// OnMyAdClosed message. The test unsubscribes afterwards so the static MessagingCenter keeps
    /// no handler into later tests.
    /// </summary>
    [Fact]
    public async Task Advert_popup_opens_its_link_and_closes()
    {
        await using var app = await AppSession.LaunchAsync(adverts: true);
        int closed = 0;
        MessagingCenter.Subscribe<App>(this, "OnMyAdClosed", _ => closed++);
        Assert.StartsWith("== MyAdvertPopup ==", app.Screen);
        app.Tap("Download");
        Assert.Contains("! Browser: https://play.google.com/store/apps/details?id=com.example.other", app.Screen);
        Assert.StartsWith("== HomePage ==", app.Tap("close.png"));
        Assert.Equal(1, closed);
        MessagingCenter.Unsubscribe<App>(this, "OnMyAdClosed");
    }
}
