// The Resource class as Xamarin.Android generates it from Resources/ (no Android build here regenerates it).
namespace Myappication
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int adView = 2131230720;
            public const int progressBar = 2131230721;
            public const int webview = 2131230722;
        }

        public partial class Layout
        {
            public const int activity_main = 2131296256;
        }

        public partial class String
        {
            public const int app_name = 2131361792;
            public const int intertitialAdId2 = 2131361793;
        }
    }
}
