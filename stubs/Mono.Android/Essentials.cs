// Stand-in for Xamarin.Essentials' Android side: the connectivity check, and a platform with nothing to set up here.
using System.Net.NetworkInformation;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        static NetworkAccess? answer;

        /// <summary>Internet while an interface other than loopback is up, unless a test set the answer.</summary>
        public static NetworkAccess NetworkAccess
        {
            get => answer ?? (NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None);
            set => answer = value;
        }
    }

    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
