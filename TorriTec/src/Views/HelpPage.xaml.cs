/*
 * Builds the page and then, on the main thread, asks the server for one named page. The first
 * returned item's HTML goes into the web view; a failed answer, an empty item list or blank HTML
 * shows the empty label instead. The spinner is hidden in every case once the request returns.
 * Dismiss and back both close the modal without animation.
 */
using System;
using System.Linq;
using TorriTec.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    /// <summary>
    /// Shows the help page that the server keeps under the name "HelpPage" (X-MFUNC "loadpage").
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();

            // The constructor returns before the request finishes, and the code after the await
            // updates views on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                LoadPageResponse getresp = await App.rcs.ClientPostAsync<LoadPageRequest, LoadPageResponse>("loadpage", new LoadPageRequest { Pagename = "HelpPage" });

                HelpActivityIndicator.IsVisible = false;
                HelpActivityIndicator.IsRunning = false;

                // A null answer has already shown the no-internet popup.
                var item = getresp != null && getresp.Status && getresp.LoadPageItems != null ? getresp.LoadPageItems.FirstOrDefault() : null;

                if (item != null && !string.IsNullOrWhiteSpace(item.ContentHTML))
                {
                    // Relative links and pictures inside the HTML resolve against App.ResourceUrl.
                    HelpWebView.Source = new HtmlWebViewSource { Html = item.ContentHTML, BaseUrl = App.ResourceUrl };
                    HelpWebView.IsVisible = true;
                }
                else
                {
                    LabelEmpty.IsVisible = true;
                }
            });
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(false);
            // Returning true stops the default back handling. The pop runs without being awaited.
            return true;
        }
    }
}
