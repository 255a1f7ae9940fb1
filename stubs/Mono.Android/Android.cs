// Stand-in for Mono.Android: the Android types the app calls, its lifecycle, resources and main thread, with no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android.App
{
    public sealed class ActivityAttribute : Attribute
    {
        public string Label, Theme;
        public bool MainLauncher, HardwareAccelerated;
        public ConfigChanges ConfigurationChanges;
        public ScreenOrientation ScreenOrientation;
    }

    public class Application : Context
    {
        public static Context Context { get; private set; }

        /// <summary>Android's part of a start: creates and resumes the app's MainLauncher activity on an empty main thread.</summary>
        public static Activity Launch(Assembly app)
        {
            Handler.Clear();
            Context = new Application();
            var activity = (Activity)Activator.CreateInstance(app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            // OnCreate gets null, as on a first start. There is no OnStart, whereas Android calls
            // onStart between onCreate and onResume.
            activity.OnCreate(null);
            activity.OnResume();
            return activity;
        }
    }

    public class Activity : Context
    {
        readonly Dictionary<string, View> views = new();
        public Window Window { get; } = new();
        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>Android's part of an end: pauses and destroys the activity.</summary>
        public void Stop()
        {
            OnPause();
            OnDestroy();
        }

        /// <summary>
        /// This only sets the flag. Android would go on to pause, stop and destroy the activity.
        /// </summary>
        public void Finish() => IsFinishing = true;
        public void RunOnUiThread(Action action) => action();

        static string Path(params string[] parts) => System.IO.Path.Combine([AppContext.BaseDirectory, "Resources", .. parts]);

        string Name(string kind, int id) =>
            GetType().Assembly.GetTypes().Single(t => t.Name == "Resource").GetNestedType(kind).GetFields().Single(f => (int)f.GetValue(null) == id).Name;

        public void SetContentView(int layoutResID)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android", ads = "http://schemas.android.com/apk/res-auto";
            foreach (var e in XDocument.Load(Path("layout", Name("Layout", layoutResID) + ".xml")).Descendants())
            {
                // Only WebView, ProgressBar and the Google AdView become views that FindViewById
                // can find. Android inflates every element of the layout.
                View view = e.Name.LocalName switch
                {
                    "WebView" => new WebView(),
                    "ProgressBar" => new ProgressBar(),
                    "com.google.android.gms.ads.AdView" => new AdView { AdUnitId = (string)e.Attribute(ads + "adUnitId"), AdSize = (string)e.Attribute(ads + "adSize") },
                    _ => null
                };
                if (view != null)
                    views[((string)e.Attribute(android + "id")).Split('/')[1]] = view;
            }
        }

        public T FindViewById<T>(int id) where T : View => views.GetValueOrDefault(Name("Id", id)) as T;

        public string GetString(int resId) =>
            XDocument.Load(Path("values", "strings.xml")).Root.Elements("string").Single(e => (string)e.Attribute("name") == Name("String", resId)).Value;
    }
}

namespace Android.Content
{
    public class Context
    {
        public Res.AssetManager Assets { get; } = new();
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    public enum ScreenOrientation { Landscape }
    public enum Permission { Denied = -1, Granted }
}

namespace Android.Graphics
{
    public class Bitmap { }
}

namespace Android.Net
{
    public class Uri
    {
        string text;
        public static Uri Parse(string uriString) => new Uri { text = uriString };
        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public class Bundle { }

    /// <summary>The main thread: one queue of timed messages on a clock that jumps to each message's time.</summary>
    public class Handler : IDisposable
    {
        static readonly List<(long At, Handler Owner, Action Run)> queue = new();
        static long now;

        public void PostDelayed(Action action, long delayMillis) => queue.Add((now + delayMillis, this, action));
        /// <summary>
        /// The token is ignored and every message from this handler is removed. Android does that
        /// only for a null token; for any other token it removes only the messages that carry it.
        /// </summary>
        public void RemoveCallbacksAndMessages(object token) => queue.RemoveAll(m => m.Owner == this);
        public void Dispose() { }
        internal static void Clear() => queue.Clear();

        /// <summary>Runs the main thread for the given app time; a message that throws goes to the crash hook.</summary>
        public static void Run(long millis)
        {
            long end = now + millis;
            while (queue.Count > 0)
            {
                var m = queue.OrderBy(x => x.At).First();
                if (m.At > end)
                    break;
                queue.Remove(m);
                now = m.At;
                try
                {
                    m.Run();
                }
                catch (Exception e) when (AndroidEnvironment.Raise(e)) { }
            }
            now = end;
        }
    }
}

namespace Android.Runtime
{
    public class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public Exception Exception { get; init; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>True when a handler marked the exception handled; else it is thrown on and the app crashes.</summary>
        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs { Exception = e };
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Error(string tag, string msg) => Console.WriteLine($"E/{tag}: {msg}");
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowManagerFlags { Fullscreen = 0x400 }
    public class InputEvent { }

    public class View
    {
        ViewStates visibility;
        public ViewStates Visibility
        {
            get => visibility;
            set => Console.WriteLine($"{GetType().Name} {visibility = value}");
        }
    }

    public class Window
    {
        public void AddFlags(WindowManagerFlags flags) => Console.WriteLine($"Window flags {flags}");
    }
}

namespace Android.Widget
{
    public class ProgressBar : View { }
    public enum ToastLength { Short, Long }

    public class Toast
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Console.WriteLine($"Toast: {text}");
    }
}
