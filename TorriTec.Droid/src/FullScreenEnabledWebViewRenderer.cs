using System;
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
                var client = new FullScreenEnabledWebChromeClient();
                client.EnterFullscreenRequested += OnEnterFullscreenRequested;
                client.ExitFullscreenRequested += OnExitFullscreenRequested;
                Control.SetWebChromeClient(client);
            }
        }

        // The view the page shows full screen goes over the app on a page of its own, which leaving full screen closes.
        void OnEnterFullscreenRequested(object sender, EnterFullScreenRequestedEventArgs e) =>
            Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage { Content = e.View.ToView() });

        void OnExitFullscreenRequested(object sender, EventArgs e) => Application.Current.MainPage.Navigation.PopModalAsync();
    }
}
