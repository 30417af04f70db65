/*
 * Shows a modal contact page: the call button dials the shop number from MainPageInto.GetProfile
 * through the system launcher, while the dismiss button and the hardware back button both pop this
 * modal without animation.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : ContentPage
    {
        public ContactUsPage()
        {
            InitializeComponent();
        }

        protected async void ButtonTel_Clicked(object sender, EventArgs args)
        {
            string ShopTel = MainPageInto.GetProfile.ShopTel;
            // A null ShopTel concatenates to just "tel:".
            await Launcher.OpenAsync("tel:" + ShopTel);
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }
        protected override bool OnBackButtonPressed()
        {
            // The pop is not awaited because this override must return its bool synchronously.
            Navigation.PopModalAsync(false);
            return true; // true  to disable normal functionality, false to   call  normal functionality
        }
    }
}
