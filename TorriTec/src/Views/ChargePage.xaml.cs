/*
 * Shows a list of charge packages with two totals, and starts a payment when the user picks one.
 * The constructor binds the list and calls LoadCharges, which posts "charge" through App.rcs and
 * fills the totals and items. Picking an item opens ChargePopup, and a chosen bank key is posted
 * to "chargelink". A returned payment link opens in the browser. Scrolling shrinks and fades the
 * top image, and the dismiss and back actions close this modal page.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup;
using TorriTec.Converter;
using TorriTec.Models;
using TorriTec.Popups;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChargePage : ContentPage
    {
        /// <summary>
        /// The same collection instance is cleared and refilled rather than replaced, so the bound
        /// view follows its change notifications.
        /// </summary>
        public ObservableCollection<ChargeListItem> ChargeListItems { get; set; } = new ObservableCollection<ChargeListItem>();

        private readonly LgC Lg = new LgC();

        public ChargePage()
        {
            InitializeComponent();
            // The items source is bound before LoadCharges runs, so every item added later appears
            // in the list.
            ChargeListDoLoop.ItemsSource = ChargeListItems;
            LoadCharges();
        }

        readonly double MemOffset = 0;
        double YOffset = 0;

        void LoadCharges()
        {
            ChargeListItems.Clear();
            Label lblNotFind = (Label)ChargeListDoLoop.FindByName("labelNotFind");
            lblNotFind.IsVisible = false;
            // The constructor returns before the response arrives. Labels and the collection are
            // updated inside the main-thread callback.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var getresp = await App.rcs.ClientPostAsync<NullRequest, ChargeListResponse>("charge", null);
                if (getresp != null && getresp.Status == true)
                {
                    if (getresp.Infos != null)
                    {
                        // Only the first info entry sets the totals, because the loop breaks after
                        // one pass.
                        foreach (var readinfo in getresp.Infos)
                        {                            
                            LabelSumOfBonosT.Text = Lg.ToPol(readinfo.SumOfBonosT);
                            LabelSumOfChargeT.Text = Lg.ToPol(readinfo.SumOfChargeT);
                            break;
                        }
                    }
                    if (getresp.Items != null)
                    {
                        foreach (var readitem in getresp.Items)
                        {
                            ChargeListItems.Add(readitem);
                        }
                    }
                    else lblNotFind.IsVisible = true;
                }
            });
        }

        protected async void OnChargeListDoLoopChanged(object sender, SelectionChangedEventArgs e)
        {
            var s = e.CurrentSelection.FirstOrDefault();
            if (s is ChargeListItem item)
            {
                // The message includes the saving as ChargePrice minus PayPrice. For example,
                // 110000 minus 100000 shows 10000.
                var popup = new ChargePopup(item.Title, "با پرداخت مبلغ انتخابی علاوه بر شارژ اعتبار حساب شما به صورت هدیه مبلغی اضافه تر شارژ خواهد شد\n\nمبلغی که حسابتان شارژ می شود : " + Lg.ToPol(item.ChargePrice) + " تومان\nمبلغ قابل پرداخت : " + Lg.ToPol(item.PayPrice) + " تومان\nسود شما از این پرداخت : " + Lg.ToPol(item.ChargePrice - item.PayPrice) + " تومان", item.BankNames);
                var result = await popup.Show();
                // A null or empty popup result means no bank was chosen. Otherwise the result is
                // sent as BankKey.
                if (!String.IsNullOrEmpty(result))
                {
                    ActivityIndicatorPage.IsVisible = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var getresp = await App.rcs.ClientPostAsync<ChargeLinkRequest, ChargeLinkResponse>("chargelink", new ChargeLinkRequest { BankKey = result, PayPrice = item.PayPrice, ChargePrice = item.ChargePrice });
                        // The indicator is hidden as soon as any response returns, whether it
                        // succeeded or failed.
                        ActivityIndicatorPage.IsVisible = false;
                        if (getresp != null && getresp.Status == true)
                        {
                            // When the link is missing or empty, nothing happens after the
                            // indicator hides.
                            if (!String.IsNullOrEmpty(getresp.PayLink))
                            {
                                await Browser.OpenAsync(getresp.PayLink, new BrowserLaunchOptions
                                {
                                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                                    TitleMode = BrowserTitleMode.Hide
                                });
                            }
                        }
                    });
                }
            }
            ((CollectionView)sender).SelectedItem = null;
        }

        void Handle_ScrollChanged(object sender, ItemsViewScrolledEventArgs e)
        {
            // MemOffset stays 0, so YOffset equals the list's vertical scroll offset.
            YOffset = e.VerticalOffset - MemOffset;
            if (YOffset > 0)
            {
                // For example, an offset of 50 gives a height of 78 and an opacity of 0.5. Past
                // 128 the image is fully hidden.
                if (YOffset <= 128)
                {
                    TopImage.HeightRequest = 128 - YOffset;
                    TopImage.Opacity = (100 - YOffset) / 100;
                }
                else
                {
                    TopImage.HeightRequest = 0;
                    TopImage.Opacity = 0;
                }
            }
            else
            {
                TopImage.HeightRequest = 128;
                TopImage.Opacity = 1;
            }
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // The pop is not awaited, and returning true stops the default back handling.
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
