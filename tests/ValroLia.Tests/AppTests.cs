using Com.Applovin.Mediation.Ads;
using ValroLia.CustomRenderers;
using ValroLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// Through the device stand-in, as a user starts and uses the app (sample db: lessons 1-25 are
// teacher 1's; 4 and 12 have no video, 7 no audio).
public class AppTests
{
    [Fact]
    public async Task Launch_shows_teacher_1s_first_page_with_banners_and_an_interstitial()
    {
        await using var app = await AppSession.LaunchAsync();

        Assert.StartsWith("== HomePage ==", app.Screen);
        for (int i = 1; i <= 10; i++)
            Assert.Contains("] ስብከት " + i + " | በ መምህር ዮናስ ተሾመ", app.Screen);
        Assert.DoesNotContain("ስብከት 11 |", app.Screen);
        var banners = AppSession.Descendants(Platform.CurrentPage).OfType<ALBannerView>().ToList();
        Assert.Equal(2, banners.Count);
        Assert.All(banners, b => Assert.True(((MaxAdView)Platform.GetRenderer(b).View).Loaded));
        Assert.True(DependencyService.Get<IAdManager>().IsInterAdLoaded());
    }

    [Fact]
    public async Task Menu_button_opens_the_flyout_and_About_shows_its_text_and_banner()
    {
        await using var app = await AppSession.LaunchAsync();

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
        Assert.Contains("! Browser: https://t.me/example_publisher", app.Screen);
        Assert.StartsWith("== HomePage ==", app.Screen);
    }

    [Fact]
    public async Task Tapping_a_lesson_shows_the_interstitial_then_the_choice_page()
    {
        await using var app = await AppSession.LaunchAsync();

        app.Tap("ስብከት 1 |");
        Assert.Contains("! AppLovin: interstitial YOUR_INTERSTITIAL_AD_UNIT_ID shown", app.Screen);
        Assert.StartsWith("== ChooseVideoAudio ==", app.Screen);
        Assert.Contains("] በ ቪዲዮ ተመልከቱ | Stream Video", app.Screen);
        Assert.Contains("] በ ድምጽ ያዳምጡ | Stream Audio", app.Screen);
        Assert.StartsWith("== HomePage ==", app.Tap("backarrow.png"));
    }
}
