// Stand-in for Rg.Plugins.Popup: popup pages kept on a stack that the device shows above the app.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// Popups sit on a static list that the device stub reads. Pushing and popping only raise
    /// Appearing and Disappearing and ignore the animate flag and the Animation settings, so
    /// nothing animates, unlike Rg.Plugins.Popup.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center }

    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => stack;

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>The back button closes the top popup.</summary>
        public static Task PopAsync(bool animate = true)
        {
            var page = stack[stack.Count - 1];
            stack.Remove(page);
            page.SendDisappearing();
            return Task.CompletedTask;
        }

        public static async Task PopAllAsync(bool animate = true)
        {
            while (stack.Count > 0)
                await PopAsync(animate);
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>The app imports this namespace; it calls none of its navigation extensions.</summary>
    public static class NavigationExtensions
    {
    }
}
