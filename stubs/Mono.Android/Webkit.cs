// Stand-in for Android's WebView (Mono.Android, Android.Webkit): no renderer; its network is the folder WEBVIEW_ROOT names.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Views;

namespace Android.Webkit
{
    public enum ClientError { HostLookup = -2 }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceResponse(string mimeType, string encoding, Stream data)
    {
        public string MimeType => mimeType;
        public Stream Data => data;
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; }
    }

    public class WebChromeClient { }

    public class WebViewClient
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnLoadResource(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual void OnUnhandledInputEvent(WebView view, InputEvent e) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => ShouldInterceptRequest(view, request.Url.ToString());
    }

    public class WebView : View
    {
        class Request : IWebResourceRequest
        {
            public Android.Net.Uri Url { get; init; }
        }

        public WebSettings Settings { get; } = new();
        public WebViewClient WebViewClient { get; private set; } = new();
        public WebChromeClient WebChromeClient { get; private set; }
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void LoadUrl(string url)
        {
            // The script is printed but never run. Android's WebView evaluates it in the current
            // page.
            if (url.StartsWith("javascript:"))
            {
                Console.WriteLine($"WebView runs {url}");
                return;
            }
            // The whole load, with every client callback, finishes inside this call. Android's
            // WebView returns at once and calls the client later.
            Url = url;
            WebViewClient.OnPageStarted(this, url, null);
            var page = Fetch(url);
            if (page == null)
            {
                WebViewClient.OnReceivedError(this, ClientError.HostLookup, "net::ERR_NAME_NOT_RESOLVED", url);
                return;
            }
            var html = Encoding.UTF8.GetString(page);
            foreach (Match m in Regex.Matches(html, "src=\"([a-z]+://[^\"]*)\""))
            {
                WebViewClient.OnLoadResource(this, m.Groups[1].Value);
                Fetch(m.Groups[1].Value);
            }
            foreach (Match m in Regex.Matches(html, "http-equiv=\"refresh\" content=\"[^\"]*url=([^\"]+)\""))
            {
                if (!WebViewClient.ShouldOverrideUrlLoading(this, m.Groups[1].Value))
                {
                    LoadUrl(m.Groups[1].Value);
                    return;
                }
                Console.WriteLine($"WebView: navigation to {m.Groups[1].Value} cancelled");
            }
            WebViewClient.OnPageFinished(this, url);
        }

        /// <summary>Asks the client first, then the folder at HOST/PATH (index.html for a path ending in /); prints who answered.</summary>
        byte[] Fetch(string url)
        {
            var response = WebViewClient.ShouldInterceptRequest(this, new Request { Url = Android.Net.Uri.Parse(url) });
            var root = Environment.GetEnvironmentVariable("WEBVIEW_ROOT");
            byte[] data = null;
            if (response != null)
            {
                var buffer = new MemoryStream();
                response.Data?.CopyTo(buffer);
                data = buffer.ToArray();
                Console.WriteLine($"{url} <- app {response.MimeType}, {data.Length} bytes");
            }
            else if (root != null && System.Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && System.IO.Path.Combine(root, uri.Host + uri.AbsolutePath + (uri.AbsolutePath.EndsWith('/') ? "index.html" : "")) is var file && File.Exists(file))
            {
                data = File.ReadAllBytes(file);
                Console.WriteLine($"{url} <- network, {data.Length} bytes");
            }
            else
                Console.WriteLine($"{url} <- nothing");
            return data;
        }
    }
}
