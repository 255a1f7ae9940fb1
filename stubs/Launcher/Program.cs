// Stand-in for Android starting the app: runs the MainLauncher activity for SECONDS of app time (70 by default).
using System.Reflection;
using Android.App;
using Android.OS;

var activity = Application.Launch(Assembly.Load("Myappication"));
if (!activity.IsFinishing)
    Handler.Run((long)(double.Parse(args.Length > 0 ? args[0] : "70") * 1000));
activity.Stop();
