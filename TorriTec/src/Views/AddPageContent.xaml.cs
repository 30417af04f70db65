/*
 * Shows a web view whose address carries App.XToken in its query string, with buttons that open
 * other pages as modals. Any button that opens another page sets Popthis first, so the later
 * OnDisappearing call also requests a modal pop.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPageContent : ContentPage
    {
        /// <summary>
        /// Stays false until a button opens another page, so that leaving by Home or Back does not
        /// pop a second time.
        /// </summary>
        bool Popthis = false;
        public AddPageContent()
        {
            InitializeComponent();

            Loadhtml();
        }
        private void Loadhtml()
        {
            webView.Source = "https://webapp.example/?token=" + App.XToken + "&gotp=ClubPage";
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Popthis)
            {
                await Navigation.PopModalAsync(false);
            }
        }
        protected async void OnHomeButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }
        protected async void OnSearchButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            // Disables the page while the push is awaited, so a repeated tap cannot start a second
            // push.
            IsEnabled = false;
            await Navigation.PushModalAsync(new SearchPageContent(), false);
            IsEnabled = true;
        }
        protected async void OnAddButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;
            await Navigation.PushModalAsync(new AddPageContent(), false);
            IsEnabled = true;
        }
        protected async void OnElanatButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;
            await Navigation.PushModalAsync(new ElanatPageContent(), false);
            IsEnabled = true;
        }
        protected async void OnCStarButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;
            await Navigation.PushModalAsync(new CStarPageContent(), false);
            IsEnabled = true;
        }
        protected override bool OnBackButtonPressed()
        {
            // Not awaited; returning true stops the default back handling from running as well.
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
