// Stand-in for Xamarin.Essentials: Launcher, handing a URI to the app that opens its scheme (printed as
// `[activity] android.intent.action.VIEW URI`, as Android starts it).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Phone.Show("[activity]", "android.intent.action.VIEW " + uri);
            return Task.CompletedTask;
        }
    }
}
