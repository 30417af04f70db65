using System;
using TorriTec.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    /// <summary>
    /// Invite friends: shows StaticsText.DostanTemplate followed by the site's address, and shares
    /// that text with any app (as SharingFunc.ShareToFriends shares a product link).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrizePage : ContentPage
    {
        private readonly string DostanText;

        public PrizePage()
        {
            InitializeComponent();

            // The template says "with this link"; the site's address is that link.
            DostanText = StaticsText.DostanTemplate + Application.Current.Resources["SiteUri"];
            LabelDostan.Text = DostanText;
        }

        protected async void OnShareButtonClicked(object sender, EventArgs args)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Title = "دعوت از دوستان",
                Text = DostanText
            });
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
