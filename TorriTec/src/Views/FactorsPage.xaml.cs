/*
 * Shows a paged, searchable, status-filtered list of factors fetched from the "factors" endpoint,
 * together with totals taken from the first info record of each reply. LoadFactors drives every
 * fetch: page 1 clears the list, later pages append, and CurrentPageNum advances after a reply
 * with items or becomes -1 after a reply without them, which stops further loads. Scrolling near
 * the end, the debounced search box and the status picker all call it; the search and filter paths
 * first clear the busy flag and reset the page to 1. A header image shrinks and fades as the list
 * scrolls, measured from the offset where the current list began.
 */
using Rg.Plugins.Popup.Extensions;
using TorriTec.Models;
using TorriTec.Popups;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FactorsPage : ContentPage
    {
        public ObservableCollection<FactorListItem> FactorListItems { get; set; }
        /// <summary>
        /// Stops overlapping loads; set before a request is sent and cleared once its reply has
        /// been handled.
        /// </summary>
        private bool IsPageBusy = false;
        private readonly LgC Lg = new LgC();
        /// <summary>
        /// Next page to request; -1 means the last reply had no items, and LoadFactors ignores
        /// calls until a search or filter resets it to 1.
        /// </summary>
        private int CurrentPageNum = 1;
        /// <summary>
        /// Status ID sent with every request; -1 is the first picker entry and turns the filter
        /// highlight off.
        /// </summary>
        private int statusfilter = -1;
        // The request of the latest load; the reply of an earlier one is dropped.
        private FactorListRequest LastRequest;
        public FactorsPage()
        {
            InitializeComponent();
            FactorListItems = new ObservableCollection<FactorListItem>();
            FactorListDoLoop.ItemsSource = FactorListItems;
            LoadFactors("", CurrentPageNum);


        }

        /// <summary>
        /// Scroll offset at which the current list started, so the header effect restarts for each
        /// new search; it grows by YOffset on each page-1 load.
        /// </summary>
        double MemOffset = 0;
        double YOffset = 0;
        private void LoadFactors(string searchst, int pagenum)
        {
            if (IsPageBusy || pagenum == -1)
                return;
            activityIndicator.IsVisible = true;
            labelNotFind.IsVisible = false;
            if (pagenum == 1)
            {
                FactorListItems.Clear();
                activityLoadmore.IsVisible = false;
                // Adding the last relative offset makes later scroll events measure from the new
                // list's start; e.g. MemOffset 0 and a scroll to 300 give YOffset 300, so
                // MemOffset becomes 300.
                MemOffset += YOffset;
                TopImage.HeightRequest = 128;
                TopImage.Opacity = 1;
            }
            IsPageBusy = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // RowNumber carries the page number being requested.
                FactorListRequest searchreq = new FactorListRequest() { Q = searchst, RowNumber = pagenum, FactorID = 0 , StatusID = statusfilter };
                LastRequest = searchreq;

                FactorListResponse getresp = await App.rcs.ClientPostAsync<FactorListRequest, FactorListResponse>("factors", searchreq);
                // A search or filter started meanwhile owns the list and the page number now.
                if (searchreq != LastRequest)
                    return;
                // On a null or failed reply the list and page number stay as they were; only the
                // indicator and busy flag are reset below.
                if (getresp != null && getresp.Status)
                {
                    if (getresp.Infos != null)
                    {
                        foreach (FactorListInfo readinfo in getresp.Infos)
                        {
                            // Only the first info record is read; the break skips any others.
                            LabelCountOfFactors.Text = Lg.ToPol(readinfo.CountOfFactors);
                            LabelSumOfFactors.Text = Lg.ToPol(readinfo.SumOfFactors);
                            LabelSumOfPriceT.Text = Lg.ToPol(readinfo.SumOfPriceT);
                            LabelSumOfSoodT.Text = Lg.ToPol(readinfo.SumOfSoodT);
                            break;
                        }
                    }
                    
                    if (getresp.Items != null)
                    {
                        foreach (FactorListItem readitem in getresp.Items)
                        {
                            FactorListItems.Add(readitem);
                            
                        }
                        // The page number advances only when items arrived, so the next threshold
                        // event asks for the following page.
                        CurrentPageNum += 1;
                        activityLoadmore.IsVisible = true;
                    }
                    else
                    {
                        // A reply without items also ends paging, so the not-found label can
                        // appear after earlier pages were shown.
                        labelNotFind.IsVisible = true;
                        CurrentPageNum = -1;
                        activityLoadmore.IsVisible = false;
                    }
                               
                    
                }
                activityIndicator.IsVisible = false;
                IsPageBusy = false;
            });
        }
        void Handle_ScrollChanged(object sender, ItemsViewScrolledEventArgs e)
        {
            // Offset relative to the current list; e.g. YOffset 50 gives a header height of 78 and
            // opacity 0.5, and beyond 128 the header is hidden.
            YOffset = e.VerticalOffset - MemOffset;
            if (YOffset > 0)
            {
                if(YOffset <= 128)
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
        protected void OnFactorListDoLoopRemainingItemsThresholdReached(object sender, EventArgs e)
        {
            // Passes the current search text so appended pages match the list already shown.
            LoadFactors(SearchBarBox.Text, CurrentPageNum);
        }
        protected Task Searchbartask;
        protected int Searchbartime;
        protected  void OnSearchBarTextChanged(object sender, EventArgs e)
        {              
            // Each keystroke resets a countdown of 20 ticks of 100 ms; only one background task
            // runs, so the search fires about 2 s after the last change.
            Searchbartime = 20;
            if ((Searchbartask == null) || (Searchbartask.IsCompleted))
            {
                Searchbartask = Task.Run(() =>
                {
                    while (Searchbartime > 0)
                    {
                        Thread.Sleep(100);
                        Searchbartime--;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Clearing the busy flag lets this search start while a page load is
                        // pending; that older reply is then dropped by the LastRequest check.
                        IsPageBusy = false;
                        CurrentPageNum = 1;
                        LoadFactors(SearchBarBox.Text, CurrentPageNum);
                    });
                });
            }
            
            
        }
        protected async  void OnFactorListDoLoopChanged(object sender, SelectionChangedEventArgs e)
        {
            var s = e.CurrentSelection.FirstOrDefault();
            FactorListItem item = s as FactorListItem;
            if (item != null)
            {
                // Opens the tapped factor modally without animation; clearing the selection
                // afterwards lets the same row be tapped again.
                await Navigation.PushModalAsync(new FactorPopupPage(item),false);
            }
                        // null the SelectedItem property after we push the next page 
            ((CollectionView)sender).SelectedItem = null;
        }
        private async void SearchFilter_Clicked(object sender, EventArgs e)
        {
            var data = new ObservableCollection<XPickerItem>() { 
                 new XPickerItem(){ID= -1 , Title="◼️ کل فاکتورها"}                
                , new XPickerItem(){ID= 0 , Title="◼️ درحال بررسی ها"}
                , new XPickerItem() { ID = 1, Title = "◼️ رزرو شده ها" }
                , new XPickerItem() { ID = 21, Title = "◼️ درحال بسته بندی ها" }
                , new XPickerItem() { ID = 2, Title = "◼️ تحويل به پست ها" }
                , new XPickerItem() { ID = 4, Title = "◼️ باطل شده ها" }
                };
            // A null result means the picker was cancelled and nothing changes; otherwise the
            // chosen ID becomes the status filter.
            var result = await new XPickerPopup("فیلتر فاکتورها", data,"",  "لغو").Show();
            if(result != null)
            {
                XPickerItem res = (XPickerItem)result;                
                statusfilter = res.ID;
                CurrentPageNum = 1;
                // A grey button marks an active status filter; white means all factors.
                SearchFilter.BackgroundColor = (statusfilter > -1) ? Color.FromHex("#cccccc") : Color.FromHex("#ffffff"); 
                // As for a new search, a page load still running does not hold the filter back.
                IsPageBusy = false;
                LoadFactors(SearchBarBox.Text, CurrentPageNum);
            }
        }
        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Closes this modal page itself; returning true keeps the default back handling from
            // running as well.
            Navigation.PopModalAsync(false);
            return true;
        }

    }
}
