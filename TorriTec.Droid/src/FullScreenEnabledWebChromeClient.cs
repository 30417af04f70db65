/*
 * Extends the Xamarin.Forms web chrome client so that fullscreen requests from web content reach
 * subscribers as events. The base handling always runs first. EnterFullscreenRequested then
 * carries the view to show, and ExitFullscreenRequested signals that the view is gone.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;
using System;
using Xamarin.Forms.Platform.Android;

namespace TorriTec.Droid
{
    class FullScreenEnabledWebChromeClient : FormsWebChromeClient
    {
        public event EventHandler<EnterFullScreenRequestedEventArgs> EnterFullscreenRequested;
        public event EventHandler ExitFullscreenRequested;

        public override void OnHideCustomView()
        {
            base.OnHideCustomView();

            ExitFullscreenRequested?.Invoke(this, EventArgs.Empty);
        }

        public override void OnShowCustomView(View view, ICustomViewCallback callback)
        {
            base.OnShowCustomView(view, callback);

            EnterFullscreenRequested?.Invoke(this, new EnterFullScreenRequestedEventArgs(view));
        }
    }

    /// <summary>
    /// Carries the view the WebView asks to show in fullscreen.
    /// </summary>
    class EnterFullScreenRequestedEventArgs : EventArgs
    {
        public EnterFullScreenRequestedEventArgs(View view)
        {
            View = view;
        }

        public View View { get; }
    }
}
