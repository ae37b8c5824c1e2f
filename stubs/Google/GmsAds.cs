// Stand-in for Android.Gms.Ads (AdMob interstitials): no ad ever fills, so the game's house ad shows.
using Android.Content;

namespace Android.Gms.Ads
{
    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClosed() { }
        public virtual void OnAdFailedToLoad(int errorCode) { }
        public virtual void OnAdLeftApplication() { }
        public virtual void OnAdLoaded() { }
        public virtual void OnAdOpened() { }
    }

    public class AdRequest : Java.Lang.Object
    {
        public const int ErrorCodeNoFill = 3;

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        /// <summary>No ad network here: the load fails at once with "no fill".</summary>
        public void LoadAd(AdRequest request)
        {
            if (AdListener != null)
                AdListener.OnAdFailedToLoad(AdRequest.ErrorCodeNoFill);
        }

        /// <summary>Never loaded, so there is nothing to show.</summary>
        public void Show() { }
    }
}
