/*
 * Shows one shop search item in a modal page and opens a tapped picture full screen. Dismissing
 * the page or pressing back closes the modal without animation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TorriTec.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentsPage : ContentPage
    {
        public CommentsPage(SearchShopItem item = null)
        {
            InitializeComponent();

            BindingContext = this;
            // The item is wrapped in a one-element collection so the bindable layout can render
            // it. The default null still becomes one null entry.
            ObservableCollection<SearchShopItem> list = new ObservableCollection<SearchShopItem>();
            list.Add(item);
            BindableLayout.SetItemsSource(SearchItemPop, list);
        }  

        private async void OnOtherPicTapped(object sender, EventArgs e)
        {
            FFImageLoading.Forms.CachedImage cimg = (FFImageLoading.Forms.CachedImage)sender;

            // Images with no source or an empty source open nothing.
            if (cimg != null && cimg.Source != null && !cimg.Source.IsEmpty)
            {                
                await Navigation.PushModalAsync(new FullScreenImagePage(new List<ImageSource> { cimg.Source }, ""), false);
            }
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // This call is not awaited. Returning true stops the platform's default back handling.
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
