using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Webkit;

namespace Myappication
{
    /// <summary>
    /// Tells ad requests by their host. The ad host list is read from the app's assets on first use,
    /// since nothing sets the blocker up beforehand.
    /// </summary>
    public static class AdBlocker
    {
        static HashSet<string> adHosts;

        /// <summary>
        /// True when the URL's host, or a domain above it, is listed; a malformed URL throws.
        /// </summary>
        public static bool isAd(string url)
        {
            if (adHosts == null)
            {
                using (var reader = new StreamReader(Application.Context.Assets.Open("adhosts.txt")))
                {
                    adHosts = new HashSet<string>(reader.ReadToEnd().Split('\n').Select(h => h.Trim()).Where(h => h.Length > 0));
                }
            }

            for (var host = new Uri(url).Host; host.Contains('.'); host = host.Substring(host.IndexOf('.') + 1))
            {
                if (adHosts.Contains(host)) return true;
            }
            return false;
        }

        /// <summary>
        /// An empty response, which the WebView takes as a blocked request.
        /// </summary>
        public static WebResourceResponse createEmptyResource()
        {
            return new WebResourceResponse("text/plain", "utf-8", new MemoryStream());
        }
    }
}
