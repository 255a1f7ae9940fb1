/*
 * Hosts a web game in a full-screen landscape WebView, with a banner ad and a delayed interstitial
 * ad. OnCreate sets up crash logging, configures the WebView and its nested client, and loads the
 * site. It also loads the banner and, after one minute, creates an interstitial that the nested
 * listener shows as soon as it loads. The client serves two page images from app assets, blanks
 * requests that AdBlocker judges to be ads, and caches each verdict per URL; it also hides the
 * page while loading, injects a script that hides panels, and later reveals the page and hides the
 * shared spinner. OnResume closes the activity when there is no internet, and OnDestroy releases
 * what OnCreate set up.
 */
using Android.App;
using Android.Content.PM;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Gms.Ads;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.App;
using System.Threading.Tasks;
using System.Timers;
using Android.Webkit;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;
using Android.Content;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Debug = System.Diagnostics.Debug;
using Myappication;

namespace Wormate
{
    /// <summary>
    /// The orientation is fixed to landscape, and orientation or screen-size changes are declared
    /// as handled here. The activity is therefore not recreated on those changes, so OnCreate does
    /// not run again and the page is not reloaded.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = true, HardwareAccelerated = true
        , ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, 
        ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Landscape )]
    public class MainActivity : AppCompatActivity
    {
        Timer timer;
        /// <summary>
        /// The spinner is static so the nested client can hide it without holding a view reference;
        /// OnCreate assigns it before any page can finish loading.
        /// </summary>
        public static ProgressBar spinner;

        protected override void OnPause()
        {
            // The timer is assigned in OnCreate, which always runs before OnPause, so it is not
            // null here.
            timer.Stop();
            base.OnPause();
        }
        protected override void OnResume()
        {
            base.OnResume();
            if(Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Toast.MakeText(this, "Make sure to connect to the Internet", ToastLength.Short).Show();
                // Finish only asks for the activity to close and does not return from this method,
                // so adView?.Resume below still runs.
                this.Finish();
            }
            adView?.Resume();
         
        }
        AdView adView;
        InterstitialAd mInterstitialAd;
        Handler handler;

        /// <summary>
        /// Both ads are null-checked because the interstitial only exists once the one-minute delay
        /// in OnCreate has run; a delay still pending is cancelled, and the crash handlers removed.
        /// </summary>
        protected override void OnDestroy()
        {
            handler?.RemoveCallbacksAndMessages(null);
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            adView?.Destroy();
            mInterstitialAd?.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// This listener shows the interstitial the moment its load completes, so the ad appears as
        /// soon as the network delivers it rather than at a chosen point.
        /// </summary>
        class AdListener : Android.Gms.Ads.AdListener
        {
            MainActivity _mainActivity;
            InterstitialAd _interstitialAd;

            public AdListener(MainActivity mainActivity,Android.Gms.Ads.InterstitialAd interstitialAd)
            {
                this._mainActivity = mainActivity;
                this._interstitialAd = interstitialAd;
            }         

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();
                _interstitialAd.Show();
            }

            /// <summary>
            /// Nothing happens when the ad closes; no new interstitial is requested, so at most one
            /// is shown per activity.
            /// </summary>
            public override void OnAdClosed()
            {
            }
        }

        /// <summary>
        /// The WebView client controls what the page may load and how it is shown: asset
        /// substitution, ad filtering, blocked navigation, hidden loading and delayed reveal.
        /// </summary>
        class client : WebViewClient
        {

            InterstitialAd _interstitialAd;
            MainActivity _mainActivity;

            /// <summary>
            /// This flag is read only by the request-based ShouldInterceptRequest overload;
            /// OnCreate passes true.
            /// </summary>
            private readonly bool mAdBlockEnabled;


            String url = "";

            /// <summary>
            /// Holds one verdict per exact URL string, so AdBlocker.isAd runs once per URL; it
            /// grows with every distinct URL for the life of this client. Concurrent, as the WebView
            /// asks from several background threads at once.
            /// </summary>
            private readonly IDictionary<string, bool> mLoadedUrls = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();


            public client(String url, InterstitialAd interstitialAd, MainActivity mainActivity, bool adBlockEnabled)
            {
                this.url = url;
                this._interstitialAd = interstitialAd;
                this._mainActivity = mainActivity;
                mAdBlockEnabled = adBlockEnabled;
            }


            public override void OnReceivedError(WebView view, [GeneratedEnumAttribute] ClientError errorCode, string description, string failingUrl)
            {
                failingUrl = "";
                description = "";
                // Gone removes the WebView from layout. The delayed reveal in OnPageFinished only
                // restores views that are not Gone, so a failed load stays hidden.
                view.Visibility = ViewStates.Gone;

                base.OnReceivedError(view, errorCode, description, failingUrl);
            }

            /// <summary>
            /// This string-based overload runs on WebView background threads. It returns a
            /// replacement response to answer the request itself, or the base result to let the
            /// WebView fetch normally.
            /// </summary>
            public override Android.Webkit.WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, string url)
            {
                try
                {
                    // Two specific image URLs of the site are answered with files of the same name
                    // from the app's assets, before any ad check.
                    if (url == "https://wormate.io/images/linelogo.png")

                    {
                        return new Android.Webkit.WebResourceResponse("image/png", "UTF-8", _mainActivity.Assets.Open("linelogo.png"));
                    }

                    else if (url == "https://wormate.io/images/bg-pattern-pow2-ARENA.png")

                    {
                        return new Android.Webkit.WebResourceResponse("image/png", "UTF-8", _mainActivity.Assets.Open("bg-pattern-pow2-ARENA.png"));
                    }



                    // On first sight the verdict is computed and stored; storing by index keeps a
                    // duplicate key from throwing.
                    if(!mLoadedUrls.ContainsKey(url))
                    {
                        
                        bool ad = AdBlocker.isAd(url);
                        mLoadedUrls[url] = ad;
                        
                        // An empty resource stands in for the blocked request, so the page
                        // receives a response but no ad content.
                        return ad ? AdBlocker.createEmptyResource() : base.ShouldInterceptRequest(view, url); 
                                 
                    }

                    else
                    {
                        // The verdict is found by scanning the entries for the exact key. For
                        // example, if the first request for a URL was judged an ad, true was
                        // stored, and this repeat request also gets the empty resource without
                        // calling isAd. If no entry matches, false is used.
                        bool ad = mLoadedUrls.Where(h => h.Key == url).Count() > 0 ? mLoadedUrls.Where(h => h.Key == url).FirstOrDefault().Value : false;
                        return ad ? AdBlocker.createEmptyResource() : base.ShouldInterceptRequest(view, url);
                    }
                }

                catch (Exception ex)
                {

                    // Any failure, such as an asset that cannot be opened, falls back to the
                    // WebView's normal loading of the URL.
                    return base.ShouldInterceptRequest(view, url);

                }

             
            }

            /// <summary>
            /// The request-based overload reads the URL from the request and otherwise follows the
            /// same steps as the string overload, except for the ad-block switch below.
            /// </summary>
            public override Android.Webkit.WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
            {
                try
                {
                    var url = request.Url.ToString();

                    if (url == "https://wormate.io/images/linelogo.png")

                    {
                        return new Android.Webkit.WebResourceResponse("image/png", "UTF-8", _mainActivity.Assets.Open("linelogo.png"));
                    }

                    else if (url == "https://wormate.io/images/bg-pattern-pow2-ARENA.png")

                    {
                        return new Android.Webkit.WebResourceResponse("image/png", "UTF-8", _mainActivity.Assets.Open("bg-pattern-pow2-ARENA.png"));
                    }


                    // With ad blocking off, requests go straight to normal loading and nothing is
                    // added to the verdict cache.
                    if (!mAdBlockEnabled) return base.ShouldInterceptRequest(view, request);
                    if (!mLoadedUrls.ContainsKey(url))
                    {
                        

                        bool ad = AdBlocker.isAd(url);
                        mLoadedUrls[url] = ad;
                        return ad ? AdBlocker.createEmptyResource() : base.ShouldInterceptRequest(view, request); 
                                                 
                    }
                    else
                    {
                        bool ad = mLoadedUrls.Where(h => h.Key == url).Count() > 0 ? mLoadedUrls.Where(h => h.Key == url).FirstOrDefault().Value : false;
                        return ad ? AdBlocker.createEmptyResource() : base.ShouldInterceptRequest(view, request);
                    }
                }

                catch (Exception ex)
                {
                    // Errors fall back to normal loading, as in the string overload.
                    return base.ShouldInterceptRequest(view, request);
                }


            }





            /// <summary>
            /// Returning true tells the WebView the host handled the navigation. Since nothing else
            /// is done, links that would open another page are ignored and the game page stays
            /// loaded.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {


                return true;
            }

            public override void OnLoadResource(WebView view, string url)
            {
                base.OnLoadResource(view, url);
            }


             public override void OnUnhandledInputEvent(WebView view, InputEvent e)
            {
                base.OnUnhandledInputEvent(view, e);

                
            }

            public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
            {

                // Invisible keeps the WebView's layout space, so the page can render hidden while
                // the script below removes panels. The base method is not called.
                view.Visibility = ViewStates.Invisible;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);

                
                // The script hides elements by class and by id in one function. The statements run
                // in order, so if the page lacks an element reached through [0] or getElementById,
                // that statement throws and the later ones do not run.
                view.LoadUrl("javascript:(function() {var x=document.getElementsByClassName('mm-merchant');for (var i = 0; i < x.length; i++) {  x.item(i).style.display   = 'none';} x=document.getElementsByClassName('link');for (var i = 0; i < x.length; i++) {  x.item(i).style.display   = 'none';} document.getElementsByClassName('column-left')[0].style.display  = 'none'; document.getElementsByClassName('column-right')[0].style.display  = 'none'; document.getElementById('mm-skin-over').style.display  = 'none'; document.getElementById('mm-advice-cont').style.display  = 'none'; document.getElementById('final-share-vk').style.display  = 'none'; document.getElementById('final-share-fb').style.display  = 'none'; document.getElementsByClassName('settings-line')[0].style.display  = 'none'; document.getElementsByClassName('popup-sep')[0].style.display  = 'none'; })()");

                // The page is shown 1500 ms after loading finishes, giving the script time to hide
                // the panels first; a load error's Gone stays, as Android finishes a failed page too.
                Handler handler = new Handler();
                
                handler.PostDelayed(() =>
                {
                    if (view.Visibility != ViewStates.Gone) view.Visibility = ViewStates.Visible;
                    // Each page finish creates its own handler; it clears and disposes itself
                    // after its single posted action runs.
                    handler.RemoveCallbacksAndMessages(null);
                    handler.Dispose();
                    handler = null;
                }, 1500);


               

                // A second handler hides the shared spinner 4000 ms after each page finish, which
                // is 2500 ms after the page is revealed.
                Handler spinnerHandler = new Handler();

                spinnerHandler.PostDelayed(() =>
                {
                    MainActivity.spinner.Visibility = ViewStates.Gone;
                    spinnerHandler.RemoveCallbacksAndMessages(null);
                    spinnerHandler.Dispose();
                    spinnerHandler = null;
                }, 4000);


            }




        }





        /// <summary>
        /// Each of the three crash handlers wraps the original exception as the inner exception of
        /// a new one. The new one's message names the event that caught it, and then it is logged.
        /// </summary>
        public void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            
                Exception exception = new Exception("AndroidEnvironmentUnhandledExceptionRaiser", e.Exception);
                 LogUnhandledException(exception);
        }

        public void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            
                Exception exception = new Exception("TaskSchedulerOnUnobservedTaskException", e.Exception);
               LogUnhandledException(exception);
        }

        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            
                // If the exception object is not an Exception, the as cast yields null, and the
                // wrapper gets no inner exception.
                var exception = new Exception("CurrentDomainOnUnhandledException", e.ExceptionObject as Exception);
               LogUnhandledException(exception);
        }

        /// <summary>
        /// The report is written at error level under the tag "Crash Report".
        /// </summary>
        void LogUnhandledException(Exception exception)
        {
            try
            {
                // The report combines the time, the full wrapper text, its message and the inner
                // exception's text. When the inner exception is null, reading it throws, the empty
                // catch absorbs that, and nothing is logged.
                var errorMessage = String.Format( "Time: {0}\r\nError: Unhandled Exception\r\n{1}\n{2}\n{3}",
                    DateTime.Now, exception.ToString(), exception.Message, exception.InnerException.ToString());
                Android.Util.Log.Error("Crash Report", errorMessage);
            }
            catch (Exception)
            {

            }
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials must be initialised before OnResume reads Connectivity and before
            // permission results are forwarded.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            SupportActionBar.Hide();

            Window.AddFlags(WindowManagerFlags.Fullscreen);
            SetContentView(Resource.Layout.activity_main);

            // These are process-wide events, so OnDestroy removes this instance's handlers again.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            spinner = FindViewById<ProgressBar>(Resource.Id.progressBar);


            var web = FindViewById<WebView>(Resource.Id.webview);
            // Enable JavaScript
            web.Settings.JavaScriptEnabled = true;

            web.Settings.DomStorageEnabled = true;

            // A plain WebChromeClient is set so that browser features handled by the chrome client
            // reach the page.
            web.SetWebChromeClient(new WebChromeClient());



            web.Settings.AllowFileAccess = true;
            web.Settings.AllowContentAccess = true;

            // Set a Web Client with the app context
            String url = "https://wormate.io/";
            // The client receives the interstitial field as it is at this moment. The interstitial
            // itself is created later by the delayed action below.
            web.SetWebViewClient(new client(url,mInterstitialAd,this,true));

            // Load a Website
            web.LoadUrl("https://wormate.io/");

           

            // The timer is only created here; OnPause stops it.
            timer = new System.Timers.Timer();
           
             adView = this.FindViewById<AdView>(Resource.Id.adView);
                   // The banner loads immediately, while the interstitial waits for the one-minute
                   // delay below.
                   adView.LoadAd(new AdRequest.Builder().Build());
                   
                  // The handler is kept in a field so OnDestroy can cancel the delay if the
                  // activity ends within the minute.
                  handler = new Handler();
                  handler.PostDelayed(() =>
                  {
                      //start intertitial ad

                      RunOnUiThread(() =>
                      {


                          // The interstitial is created only when the delay fires; until then the
                          // field is null, which OnDestroy's null check allows for.
                          mInterstitialAd = new InterstitialAd(this);
                          mInterstitialAd.AdUnitId = GetString(Resource.String.intertitialAdId2);
                          mInterstitialAd.LoadAd(new AdRequest.Builder().Build());
                          // The listener is set right after LoadAd. It shows the ad from
                          // OnAdLoaded, so the ad appears whenever the load completes.
                          mInterstitialAd.AdListener = new AdListener(this, mInterstitialAd);




                      });




                      // After the single delayed action runs, the handler is cleared, disposed and
                      // nulled, so OnDestroy's handler?. call then has nothing to cancel.
                      handler.RemoveCallbacksAndMessages(null);

                      handler.Dispose();
                      handler = null;

                  }, 60_000);
        
        }


        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Results are passed to Xamarin.Essentials so that permission requests it started can
            // complete, then to the base activity.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);


           
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        void FabOnClick(object sender, EventArgs eventArgs)
        {
        }
    }
}
