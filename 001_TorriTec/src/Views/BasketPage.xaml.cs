using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using TorriTec.Models;
using TorriTec.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketPage : ContentPage
    {
        readonly LgC Lg = new LgC();
        public static BasketFinalItem basketfi;
        public BasketPage()
        {
            InitializeComponent();
            MessagingCenter.Subscribe<MainPageContent>(this, "RefreshBasket", (sender) =>
            {
                RefreshBasket(true, true);
            });

            MessagingCenter.Subscribe<ShopDetailPage>(this, "RefreshBasket", (sender) =>
            {
                RefreshBasket(true, true);
            });

            if (MainPageInto.BasketItems.Count == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //Check Basket Online 
                    LoadBasketResponse getresp = await App.rcs.ClientPostAsync<NullRequest, LoadBasketResponse>("loadbasket", null);
                    if (getresp != null && getresp.Status)
                    {
                        if (getresp.Items == null) { return; }
                        foreach (BasketItem readitem in getresp.Items)
                        {
                            MainPageInto.BasketItems.Add(readitem);
                        }
                        RefreshBasket(true, false); 
                    }
                });
            }

            RefreshBasket(true, false); 
        }

        public void ShowBasketDblTapped(object sender, EventArgs e)
        {
            if (MainPageInto.BasketItems.Count <= 0)
            {
                return;
            }
        }

        public void RefreshBasket(bool firemode, bool savebasket)
        {
            if (firemode)
            {
                BasketDoLoop.ItemsSource = MainPageInto.BasketItems.Where(x => x.BasketCount > 0);
            }

            basketfi = new BasketFinalItem()
            {
                ItemCount = 0,
                SumCount = 0,
                SumAllPrice = 0, 
                BasketIDs = "",
                BasketCounts = ""
            };

            foreach (BasketItem s in MainPageInto.BasketItems)
            {
                if (s.BasketCount > 0)
                {
                    basketfi.SumCount = basketfi.SumCount + s.BasketCount;
                    basketfi.ItemCount = basketfi.ItemCount + 1;
                    basketfi.SumAllPrice = basketfi.SumAllPrice + s.SumPrice;
                    basketfi.BasketIDs = basketfi.BasketIDs + (basketfi.BasketIDs != "" ? "," : "") + s.SPID;
                    basketfi.BasketCounts = basketfi.BasketCounts + (basketfi.BasketCounts != "" ? "," : "") + s.BasketCount;
                }
            }

            LabelBasketCount.Text = basketfi.SumCount + " عدد کالا در " + basketfi.ItemCount + " آیتم انتخاب شده است";

            MessagingCenter.Send(this, "NotifyBasketSum", basketfi.SumCount);

            BasketSums.Text = string.Format("جمع کل : {0} تومان", Lg.ToPol(basketfi.SumAllPrice));

            BasketTrash.IsVisible = true;

            if (basketfi.ItemCount == 0)
            {
                ClearBasket();
            }

            //Save Basket 
            if (savebasket)
            {
                SaveBasket();
            }
        }

        public void ClearBasket()
        {
            MainPageInto.BasketItems.Clear();
            BasketDoLoop.ItemsSource = MainPageInto.BasketItems.Where(x => x.BasketCount > 0);

            BasketTrash.IsVisible = false;
        }

        private async void SaveBasket()
        {
            await App.rcs.ClientPostAsync<BasketRequest, StatusResponse>("savebasket", new BasketRequest { BasketFItem = basketfi });
        }

        public void RemoveMainSelected()
        {
            if (SearchShopItemList.Items == null)
            {
                return;
            }
            else
            {
                foreach (SearchShopItem s in SearchShopItemList.Items)
                {
                    s.NotifyR.IsShowAddToBasket = false;

                    foreach (SearchShopSizeList v in s.SizesLists)
                    {
                        v.Selected = false;
                    }
                }
            }
        }

        protected async void OnTrashButtonClicked(object sender, EventArgs args)
        {
            DisplayAlertPopup Popup = new DisplayAlertPopup(" ", "آیا اطمینان دارید سبد خرید خالی شود؟", "بلی", "خیر", 5);
            bool result = await Popup.Show();
            if (result)
            {
                ClearBasket();
                RefreshBasket(false, true);

                // RESET Notify
                RemoveMainSelected();
            }
        }

        protected async void OnBasketImageTapped(object sender, EventArgs args)
        {
            CachedImage frm = (CachedImage)sender;
            if (frm.GestureRecognizers.Count > 0)
            {
                TapGestureRecognizer galleryGesture = (TapGestureRecognizer)frm.GestureRecognizers[0];
                BasketItem item = (BasketItem)galleryGesture.CommandParameter;
                if (item != null)
                {
                    SearchShopItem goitem = SearchShopItemList.Items.FirstOrDefault(x => x.PID == item.PPID);
                    if (goitem != null)
                    {
                        await Navigation.PushModalAsync(new CommentsPage(goitem));
                    }
                    else
                    {
                        SearchResponse getItems = await App.rcs.ClientPostAsync<SearchRequest, SearchResponse>("searchfinished", new SearchRequest { Q = item.Code });
                        if (getItems != null && getItems.Status)
                        {
                            SearchShopItem getit = getItems.Items.FirstOrDefault();
                            if (getit != null)
                            {
                                getit.NotifyR = new NotifyResources() { IsShowMoreInfo = Lg.GetSettingsBool("SwitchMoreInfo"), IsShowAddToBasket = false, BasketCount = 0, IsShowSizesInFirstPage = true, LongPressCount = 0 };
                                await Navigation.PushModalAsync(new CommentsPage(getit));
                            }
                        }
                    }
                }
            }
        }

        private async void OnAddToBasketTapped(object sender, EventArgs e)
        {
            await OnAddOrSubBasketInBasket(sender, 1);
        }

        private async void OnSubtractBasketTapped(object sender, EventArgs e)
        {
            await OnAddOrSubBasketInBasket(sender, -1);
        }

        private async Task OnAddOrSubBasketInBasket(object sender, int count)
        {
            Frame frm = (Frame)sender;
            frm.Opacity = 0.5;
            await Task.Delay(100);
            frm.Opacity = 1;
            if (frm.GestureRecognizers.Count > 0)
            {
                TapGestureRecognizer galleryGesture = (TapGestureRecognizer)frm.GestureRecognizers[0];
                BasketItem item = (BasketItem)galleryGesture.CommandParameter;
                if (item != null)
                {
                    if (item.BasketCount + count >= 0)
                    {
                        if (item.BasketCount + count <= Math.Min(12, item.Invoice))
                        {
                            item.BasketCount = item.BasketCount + count;
                            RefreshBasket(false, true);
                            RemoveMainSelected();
                        }
                    }
                }
            }
        }

        private async void OnButtonOkFactor(object sender, EventArgs e)
        {
            RefreshBasket(false, true);

            if (basketfi != null)
            {
                if (basketfi.ItemCount > 0 && basketfi.BasketIDs != "" && basketfi.SumAllPrice > 0)
                {
                    if (App.IsShowBasketFinalPage == false)
                    {
                        App.IsShowBasketFinalPage = true;
                        await Navigation.PushModalAsync(new BasketFinalPage(), true);
                    }
                }
                else
                {
                    DependencyService.Get<IToast>().Show("لطفاً ابتدا محصولی را به سبد خرید خود اضافه نمائید");
                }
            }
        }
    }
}
