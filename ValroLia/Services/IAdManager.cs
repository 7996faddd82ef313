/*
 * Contract for loading an interstitial ad by id, checking whether it has loaded, and showing it.
 */
namespace ValroLia.Services
{
    public interface IAdManager
    {
        void LoadInterAd(string InterAdId);
        void ShowInterAd();

        bool IsInterAdLoaded();
    }
}
