/*
 * The log-out button clears the stored sign-in properties, saves them and replaces the whole main
 * page with a new LoginPage. Dismissing, or the back key, closes this modal page and changes
 * nothing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    /// <summary>
    /// Asks for confirmation, then forgets the sign-in (as a rejected token does in
    /// MenuPageContent) and shows the login page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogOutPage : ContentPage
    {
        public LogOutPage()
        {
            InitializeComponent();
        }

        protected async void OnLogOutButtonClicked(object sender, EventArgs args)
        {
            // Disabled first so a repeat tap during the save cannot run the log-out again.
            ButtonLogOut.IsEnabled = false;

            Application.Current.Properties["InitKey"] = "";
            Application.Current.Properties["Token"] = "";
            Application.Current.Properties["GUID"] = "";
            Application.Current.Properties["LoggedIn"] = false;
            await Application.Current.SavePropertiesAsync();

            Application.Current.MainPage = new LoginPage();
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(false);
            // Returning true stops the back key's default handling; the pop runs without being
            // awaited.
            return true;
        }
    }
}
