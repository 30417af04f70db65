using Android.Content;
using TorriTec.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TorriTec.FullScreenEnabledWebView), typeof(FullScreenEnabledWebViewRenderer))]

namespace TorriTec.Droid
{
    /// <summary>
    /// Gives the web view a chrome client that lets HTML5 video go full screen.
    /// </summary>
    public class FullScreenEnabledWebViewRenderer : WebViewRenderer
    {
        public FullScreenEnabledWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Control.SetWebChromeClient(new FullScreenEnabledWebChromeClient());
            }
        }
    }
}
