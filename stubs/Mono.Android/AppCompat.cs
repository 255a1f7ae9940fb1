// Stand-in for AppCompat (Android.Support.V7.App): the activity's support action bar.
using System;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar { get; } = new();
    }

    public class ActionBar
    {
        public bool IsShowing { get; private set; } = true;

        public void Hide()
        {
            IsShowing = false;
            Console.WriteLine("ActionBar hidden");
        }
    }
}
