using TorriTec.DataModels;
using TorriTec.Helpers;
using TorriTec.PopupPages;
using TorriTec.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketPage : ContentPage
    {
        private Factor factor = new Factor();
        private Product product = new Product();

        public BasketPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ShowFactorItems();
        }

        private async Task ShowFactorItems()
        {
            await Task.Run(() => GetFactorItemsInBasket());
            UiRefresh();
        }

        private void GetFactorItemsInBasket()
        {
            var helper = new SqliteHelper();
            try
            {
                product = helper.GetFactorItemsInBasket();
                ButtonOkFactor.BindingContext = product;
            }
            catch (Exception ex)
            {
            }
        }

        private void UiRefresh()
        {
            BasketDoLoop.ItemsSource = product.Factors;
        }

        private SqliteHelper _sqliteHelper = new SqliteHelper();

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            bool a = await DisplayAlert("حذف اطلاعات", "آیا مایلید اطلاعات حذف شود؟", "بله", "نه");
            if (a == true)
            {
                await Task.Run(() =>
                {
                    _sqliteHelper.DeleteFactorsTable();
                    _sqliteHelper.DeleteBasketTable();
                });
                LabelBasketCount.Text = "";
                product.Factors = new List<Factor>();
                UiRefresh();
            }
        }

        private void DoLoop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            factor = (Factor)e.CurrentSelection.FirstOrDefault();
            ((CollectionView)sender).SelectedItems.Clear();
            BasketDoLoop.SelectedItem = null;
        }
    }
}
