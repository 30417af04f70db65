// Stand-in for Xamarin.Essentials: Browser, opening a link in the phone's browser (printed as `[browser] URL`).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, new BrowserLaunchOptions());

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) =>
            OpenAsync(uri, new BrowserLaunchOptions { LaunchMode = launchMode });

        // Launch and title modes shape the browser window, which the phone does not draw.
        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            Phone.Show("[browser]", uri);
            return Task.CompletedTask;
        }
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserTitleMode TitleMode { get; set; }
    }

    // The project uses SystemPreferred only.
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    // The project uses Hide only.
    public enum BrowserTitleMode
    {
        Hide
    }
}
