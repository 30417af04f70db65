/*
 * Code-behind for a modal page that opens a rules web page in the system browser and closes
 * itself, without animation, from a button or the back key.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views {
    
    
    /// <summary>
    /// AboutPage
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage {
        
        public AboutPage() {
            InitializeComponent();
        }
        
        private async void OpenUri_Clicked(object sender, EventArgs e) {
            // Plain concatenation, so App.ResourceUrl must end with a path separator.
            await Browser.OpenAsync(App.ResourceUrl + "Rules.aspx", BrowserLaunchMode.SystemPreferred);
        }
        
        protected async void OnDismissButtonClicked(object sender, EventArgs args) {
            await Navigation.PopModalAsync(false);
        }
        
        protected override bool OnBackButtonPressed() {
            Navigation.PopModalAsync(false);
            // Returning true suppresses the default back handling, leaving only the modal pop.
            return true;
        }
    }
}
