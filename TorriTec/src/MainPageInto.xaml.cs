using TorriTec.Models;
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace TorriTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageInto : CarouselPage
    {
        //global basiket items
        public static ObservableCollection<BasketItem> BasketItems { get; set; }
        public static ProfileResponse GetProfile { get; set; }

        /// <summary>
        /// Each new instance replaces the shared static basket with an empty collection, so items
        /// from an earlier instance are lost.
        /// </summary>
        public MainPageInto()
        {
            
            InitializeComponent();
            BindingContext = this;
            
            //create basiketItems
            BasketItems = new ObservableCollection<BasketItem>();
            
            //add pages to carousel
            Children.Add(new MainPageContent());
            
            Children.Add(new MenuPageContent());
        }
        

        /// <summary>
        /// Checks run in order: return to the first page, then clear a long-press selection, then
        /// close search. True consumes the back press; false leaves it to the platform.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //Get Position Record on the stack page
            int position = Children.IndexOf(CurrentPage);

            //if not the first page
            if (position > 0)
            {
                //go to first page
                CurrentPage = Children[0];

                return true;
            }//Hide long press menu if something has been selected
            else if (MainPageContent.LongPressSelectedCount > 0)
            {
                MessagingCenter.Send<MainPageInto, string>(this, "ShowHideLongPressMenuLayer", "remove");

                return true;
            }
            
            //Close any search textboxes
            else if (!string.IsNullOrEmpty(SearchShopItemList._qsearch))
            {
                //close any search textbox
                MessagingCenter.Send<MainPageInto, string>(this, "GoToSearch", "");
                
                return true;
            }
            else
                //allow navigation to previous page
                return false;
        }

        public static void ShowBasketMenu()
        {
            // The cast yields null when the main page is not a FlyoutPage; nothing opens then.
            var theFlyoutPage = Application.Current.MainPage as FlyoutPage;
            if (theFlyoutPage != null)
                theFlyoutPage.IsPresented = true;
        }
    }
}
