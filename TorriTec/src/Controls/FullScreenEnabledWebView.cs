using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// A WebView whose HTML5 video may go full screen (FullScreenEnabledWebChromeClient on Android).
    /// </summary>
    public class FullScreenEnabledWebView : WebView
    {
    }
}
