/*
 * Starts the app the way the launcher does, through Application.Launch, with WEBVIEW_ROOT pointing
 * at a new temporary folder that serves as the network. Launch writes the given page as index.html
 * under the game URL's host, so the first load succeeds; with null the folder stays empty and the
 * load fails. The tests capture Console output, because the Android types report by printing, and
 * they advance app time with Handler.Run on the one static message queue.
 */
using System;
using System.IO;
using Android.App;
using Android.Gms.Ads;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Myappication;
using Xamarin.Essentials;
using Xunit;

// The app started as the launcher starts it, its game page coming from a folder of the test's own.
// One class, so the tests, which share the main thread, run one at a time.
public class AppTests
{
    /// <summary>
    /// Copies WebView's private Request so a test can call the client's ShouldInterceptRequest
    /// directly, without loading a page.
    /// </summary>
    class Request : IWebResourceRequest
    {
        public Android.Net.Uri Url { get; init; }
    }

    /// <summary>
    /// Offline passes null, so Launch never reads Game while Game is still being set. The load
    /// fails, but WebView sets Url before fetching, so Url still holds the first URL the app loads.
    /// </summary>
    static readonly string Game = Offline().Url;
    readonly StringWriter output = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a new writer. The connectivity
    /// answer is static, so it is set back to Internet here after a test that set None.
    /// </summary>
    public AppTests()
    {
        Console.SetOut(output);
        Connectivity.NetworkAccess = NetworkAccess.Internet;
    }

    /// <summary>
    /// Application.Launch clears the message queue, so messages left by an earlier launch never
    /// run. Fetch appends the URL's AbsolutePath to the host folder, so ROOT/HOST/index.html is
    /// found only when Game's path is /.
    /// </summary>
    static Activity Launch(string page)
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        if (page != null)
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(root, new Uri(Game).Host)).FullName, "index.html"), page);
        Environment.SetEnvironmentVariable("WEBVIEW_ROOT", root);
        return Application.Launch(typeof(AdBlocker).Assembly);
    }

    static WebView Offline() => Web(Launch(null));
    static WebView Web(Activity activity) => activity.FindViewById<WebView>(Resource.Id.webview);
    static WebResourceResponse Ask(WebView web, string url) => web.WebViewClient.ShouldInterceptRequest(web, new Request { Url = Android.Net.Uri.Parse(url) });

    static byte[] Read(WebResourceResponse response)
    {
        var buffer = new MemoryStream();
        response.Data.CopyTo(buffer);
        return buffer.ToArray();
    }

    [Fact]
    public void Start_ShowsTheGamePageFullScreen()
    {
        var activity = Launch("<p>game</p>");
        var web = Web(activity);
        Assert.False(((AppCompatActivity)activity).SupportActionBar.IsShowing);
        Assert.Contains("Window flags Fullscreen", output.ToString());
        Assert.True(web.Settings.JavaScriptEnabled && web.Settings.DomStorageEnabled && web.Settings.AllowFileAccess && web.Settings.AllowContentAccess);
        Assert.NotNull(web.WebChromeClient);
        Assert.IsNotType<WebViewClient>(web.WebViewClient);
        // 11 bytes is the UTF-8 length of <p>game</p>, the page written by Launch.
        Assert.Contains($"{Game} <- network, 11 bytes", output.ToString());
        Assert.NotNull(activity.FindViewById<ProgressBar>(Resource.Id.progressBar));
        Assert.NotNull(activity.FindViewById<AdView>(Resource.Id.adView));
        Assert.False(activity.IsFinishing);
    }

    [Fact]
    public void Resume_WithoutNetwork_ToastsAndFinishes()
    {
        Connectivity.NetworkAccess = NetworkAccess.None;
        var activity = Launch(null);
        Assert.Contains("Toast: Make sure to connect to the Internet", output.ToString());
        Assert.True(activity.IsFinishing);
    }

    [Fact]
    public void BundledImages_AreAnsweredFromAssets()
    {
        var web = Offline();
        foreach (var image in new[] { "linelogo.png", "bg-pattern-pow2-ARENA.png" })
        {
            var response = Ask(web, $"{Game}images/{image}");
            Assert.Equal("image/png", response.MimeType);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Assets", image)), Read(response));
            Assert.Null(Ask(web, $"{Game}images/{image}?v=2"));
        }
    }

    [Fact]
    public void AdHosts_GetAnEmptyResponse_OthersGoToTheNetwork()
    {
        var web = Offline();
        Assert.Empty(Read(Ask(web, "https://doubleclick.net/ad.js")));
        // isAd tries stats.g.doubleclick.net, then g.doubleclick.net, then doubleclick.net. It
        // stops before a name with no dot, such as net.
        Assert.Empty(Read(Ask(web, "https://stats.g.doubleclick.net/ad.js")));
        // The host list is read only on the first isAd call, so a repeated request must get the
        // same empty answer.
        Assert.Empty(Read(Ask(web, "https://doubleclick.net/ad.js")));
        Assert.Null(Ask(web, Game));
        Assert.Null(Ask(web, Game));
    }

    [Fact]
    public void AdHostRules_MatchWholeDomains_AndAMalformedUrlGoesToTheNetwork()
    {
        var web = Offline();
        // isAd tries notdoubleclick.net and then net. Net has no dot and is never looked up, so a
        // listed doubleclick.net does not match here as a suffix.
        Assert.False(AdBlocker.isAd("https://notdoubleclick.net/ad.js"));
        // The client must return null here, although isAd throws UriFormatException for this
        // string.
        Assert.Null(Ask(web, "not a url"));
    }

    [Fact]
    public void PageLoad_HidesPanels_ThenShowsThePageAndDropsTheSpinner()
    {
        var activity = Launch("<p>game</p>");
        var web = Web(activity);
        var spinner = activity.FindViewById<ProgressBar>(Resource.Id.progressBar);
        Assert.Equal(ViewStates.Invisible, web.Visibility);
        Assert.Matches("WebView runs javascript:.*'column-left'", output.ToString());
        // Handler.Run leaves the clock at its end even when no message is due, so the runs add up.
        // The WebView is invisible at 1499 ms and visible at 1500 ms. The spinner is gone at 1500
        // + 2500 = 4000 ms.
        Handler.Run(1499);
        Assert.Equal(ViewStates.Invisible, web.Visibility);
        Handler.Run(1);
        Assert.Equal(ViewStates.Visible, web.Visibility);
        Handler.Run(2499);
        Assert.Equal(ViewStates.Visible, spinner.Visibility);
        Handler.Run(1);
        Assert.Equal(ViewStates.Gone, spinner.Visibility);
    }

    [Fact]
    public void NavigationStartedByThePage_IsCancelled()
    {
        var web = Web(Launch("<meta http-equiv=\"refresh\" content=\"0; url=https://example.org/\">"));
        // The meta refresh goes through ShouldOverrideUrlLoading, and a true answer keeps the
        // WebView on Game.
        Assert.Equal(Game, web.Url);
        Assert.Contains("navigation to https://example.org/ cancelled", output.ToString());
    }

    [Fact]
    public void LoadError_HidesTheWebView() => Assert.Equal(ViewStates.Gone, Offline().Visibility);

    [Fact]
    public void Ads_BannerAtStart_InterstitialAfterAMinute_BothEndWithTheActivity()
    {
        var activity = Launch(null);
        Assert.Contains("AdView BANNER ca-app-pub-3940256099942544/6300978111 loaded", output.ToString());
        Assert.Contains("AdView resumed", output.ToString());
        Handler.Run(59_999);
        Assert.DoesNotContain("InterstitialAd", output.ToString());
        Handler.Run(1);
        Assert.Contains($"InterstitialAd {activity.GetString(Resource.String.intertitialAdId2)} shown", output.ToString());
        activity.Stop();
        Assert.Contains("AdView destroyed", output.ToString());
        Assert.Contains("InterstitialAd disposed", output.ToString());
        // Clearing the output limits the last check to the second launch. That launch is stopped
        // before any app time passes, and Stop does not clear the queue, so no message it queued
        // may show an interstitial.
        output.GetStringBuilder().Clear();
        Launch(null).Stop();
        Handler.Run(60_000);
        Assert.DoesNotContain("InterstitialAd", output.ToString());
    }

    [Fact]
    public void MainThreadException_IsLoggedAsACrashReport()
    {
        Launch(null);
        new Handler().PostDelayed(() => throw new InvalidOperationException("boom"), 0);
        // Run(0) still runs the messages that are due now. If no handler marks the exception
        // handled, the filter is false and the exception leaves Run.
        Assert.Throws<InvalidOperationException>(() => Handler.Run(0));
        Assert.Matches("(?s)E/Crash Report: .*AndroidEnvironmentUnhandledExceptionRaiser.*boom", output.ToString());
    }
}
