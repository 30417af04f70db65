/*
 * Shows a paged list of bank payment items from the "bankpaylist" request, along with three
 * summary totals, and shrinks and fades a header image as the list scrolls. The constructor binds
 * the collection to the list and loads page 1. Reaching the list's remaining-items threshold loads
 * the next page. IsPageBusy stops overlapping loads, and CurrentPageNum becomes -1 once a response
 * has no Items, which ends paging. The page-1 reset and the scroll handler share MemOffset and
 * YOffset, so the header collapse is measured from the current scroll position.
 */
using System;
using System.Collections.ObjectModel;
using TorriTec.Converter;
using TorriTec.Models;
using TorriTec.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BankPayPage : ContentPage
    {

        public ObservableCollection<BankPayListItem> BankPayListItems { get; set; } = new ObservableCollection<BankPayListItem>();
        /// <summary>
        /// Set before the request is queued and cleared after the response is handled, so threshold
        /// events that arrive in between are ignored.
        /// </summary>
        private bool IsPageBusy = false;
        readonly LgC Lg = new LgC();
        /// <summary>
        /// The row number sent with the next request; -1 means no further pages.
        /// </summary>
        private int CurrentPageNum = 1;



        /// <summary>
        /// MemOffset is the scroll offset treated as zero for the header animation, and YOffset is
        /// the last offset measured from it.
        /// </summary>
        private double MemOffset = 0.0;
        private double YOffset = 0.0;


        public BankPayPage()
        {
            InitializeComponent();

            BankPayListDoLoop.ItemsSource = BankPayListItems;

            LoadBankPay(CurrentPageNum);
        }




        private void LoadBankPay(int pagenum)
        {

            if (IsPageBusy == true || pagenum == -1)
            {
                return;

            }

            activityIndicator.IsVisible = true;
            labelNotFind.IsVisible = false;

            // Page 1 starts over. Adding YOffset to MemOffset makes the current position the new
            // zero: for example, MemOffset 0 and YOffset 300 give 300, so a later offset of 350
            // yields YOffset 50.
            if (pagenum == 1)
            {
                BankPayListItems.Clear();
                activityLoadmore.IsVisible = false;
                /*نگهداشن موقعیت اسکرول قبلی در حالت رفرش*/
                MemOffset = MemOffset + YOffset;
                TopImage.HeightRequest = 128;
                TopImage.Opacity = 1.0;
            }

            IsPageBusy = true;

            // activityIndicator and IsPageBusy are reset after the awaited response whether or not
            // Status is true.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var getresp = await App.rcs.ClientPostAsync<BankPayListRequest, BankPayListResponse>("bankpaylist", new BankPayListRequest()
                {
                    RowNumber = pagenum
                });

                if (getresp != null && getresp.Status == true)
                {


                    if (getresp.Infos != null)
                    {
                        // Only the first Infos entry supplies the totals, because the break stops
                        // after it.
                        foreach (var readinfo in getresp.Infos)
                        {

                            LabelSumOfBestankariT.Text = Lg.ToPol(readinfo.SumOfBestankariT);
                            LabelSumOfBedehkariT.Text = Lg.ToPol(readinfo.SumOfBedehkariT);
                            LabelSumOfMandehT.Text = Lg.ToPol(readinfo.SumOfMandehT);
                            break;
                        }

                    }


                    if (getresp.Items != null)
                    {



                        foreach (var readitem in getresp.Items)
                        {


                            BankPayListItems.Add(readitem);

                        }

                        // The page advances whenever Items is non-null, even if it is empty.
                        CurrentPageNum++;
                        activityLoadmore.IsVisible = true;

                    }
                    else
                    {
                        labelNotFind.IsVisible = true;
                        // A null Items shows the not-found label, and -1 makes later LoadBankPay
                        // calls return at once.
                        CurrentPageNum = -1;
                        activityLoadmore.IsVisible = false;

                    }
                }
                activityIndicator.IsVisible = false;
                IsPageBusy = false;
            });

        }

        protected void OnBankPayListDoLoopRemainingItemsThresholdReached(object sender, EventArgs e)
        {
            LoadBankPay(CurrentPageNum);
        }


        void Handle_ScrollChanged(object sender, ItemsViewScrolledEventArgs e)
        {
            // For example, a YOffset of 50 gives a height of 78 and an opacity of 0.5. Past 128
            // both are 0, and at zero or below the header is restored.
            YOffset = e.VerticalOffset - MemOffset;
            if (YOffset > 0)
            {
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
                TopImage.Opacity = 1.0;
            }
        }


        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, and the modal is popped without animation.
            Navigation.PopModalAsync(false);
            return true;
        }


    }
}
