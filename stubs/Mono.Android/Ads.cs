// Stand-in for Google Mobile Ads (Android.Gms.Ads): no ad service; ads are printed, not fetched.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Gms.Ads
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new();
        }
    }

    public class AdListener
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdClosed() { }
    }

    public class AdView : View
    {
        public string AdUnitId { get; set; }
        public string AdSize { get; set; }

        public void LoadAd(AdRequest request)
        {
            if (AdUnitId == null || AdSize == null)
                throw new InvalidOperationException("The ad size and ad unit ID must be set before loadAd is called.");
            Console.WriteLine($"AdView {AdSize} {AdUnitId} loaded");
        }

        public void Resume() => Console.WriteLine("AdView resumed");
        public void Destroy() => Console.WriteLine("AdView destroyed");
    }

    public class InterstitialAd(Context context) : IDisposable
    {
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        /// <summary>The ad loads on the main thread's next turn.</summary>
        public void LoadAd(AdRequest request)
        {
            if (AdUnitId == null)
                throw new InvalidOperationException("The ad unit ID must be set on InterstitialAd before loadAd is called.");
            // OnAdLoaded fires on the next turn without any fetch. The real SDK calls it only
            // after an ad arrives.
            new Handler().PostDelayed(() => AdListener?.OnAdLoaded(), 0);
        }

        public void Show() => Console.WriteLine($"InterstitialAd {AdUnitId} shown");
        public void Dispose() => Console.WriteLine("InterstitialAd disposed");
    }
}
