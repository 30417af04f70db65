// Stand-in for Android.Webkit.WebView and WebChromeClient (Mono.Android): the native web view and the
// client it tells when a page asks to show a view full screen (HTML5 video) or to leave it: the video's
// full-screen button and the back key, as the phone presses them.
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebChromeClient : Java.Lang.Object
    {
        public interface ICustomViewCallback
        {
        }

        public virtual void OnShowCustomView(View view, ICustomViewCallback callback)
        {
        }

        public virtual void OnHideCustomView()
        {
        }
    }

    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        internal WebChromeClient WebChromeClient { get; private set; }

        public void SetWebChromeClient(WebChromeClient client)
        {
            WebChromeClient = client;
        }

        View fullscreen;

        // The full-screen button of the page's video: the view that plays it full screen goes to the chrome client.
        public void PressFullscreen(string video)
        {
            fullscreen = new FullscreenVideoView(Context, video);
            WebChromeClient?.OnShowCustomView(fullscreen, null);
        }

        // The back key while the video is full screen: the page leaves full screen and tells the chrome client;
        // false when nothing is full screen.
        public bool ExitFullscreen()
        {
            if (fullscreen == null)
                return false;
            fullscreen = null;
            WebChromeClient?.OnHideCustomView();
            return true;
        }
    }

    // The view in which a page's video plays full screen.
    public class FullscreenVideoView : View
    {
        public FullscreenVideoView(Context context, string video) : base(context)
        {
            Video = video;
        }

        public string Video { get; }
    }
}
