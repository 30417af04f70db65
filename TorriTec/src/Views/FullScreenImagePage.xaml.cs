using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    /// <summary>
    /// The given pictures, one a page, to swipe through; null and empty sources (a product without
    /// OtherPicA..D) are left out.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullScreenImagePage : ContentPage
    {
        public FullScreenImagePage(List<ImageSource> sources, string title)
        {
            InitializeComponent();

            PageTitle.Text = title;
            ImagesCarousel.ItemsSource = sources.Where(source => source != null && !source.IsEmpty).ToList();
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
