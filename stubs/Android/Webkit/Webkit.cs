// Stand-in for Android.Webkit.WebView and WebChromeClient (Mono.Android): the native web view and the
// client it tells when a page asks to show a view full screen (HTML5 video) or to leave it.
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
    }
}
