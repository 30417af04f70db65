// Stand-in for the Android part of Xamarin.Essentials (Xamarin.Essentials.Platform): the start-up call
// from the activity and the app's context the other calls use.
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Context AppContext => Application.Context;

        // On Android this registers for the activity's lifecycle; the stand-in needs only the activity's
        // app, which AppContext already is.
        public static void Init(Activity activity, Bundle bundle)
        {
            Application.AppAssembly ??= activity.GetType().Assembly;
        }
    }
}
