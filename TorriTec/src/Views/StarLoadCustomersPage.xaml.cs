/*
 * Shows a modal, paged list of customers fetched from the "customerlist" endpoint. Rows are
 * appended as the list scrolls near its end, and the list restarts from page one about two seconds
 * after the search text stops changing. LoadCustomer is the only loader: IsPageBusy blocks
 * overlapping loads, and CurrentPageNum holds the next page, or -1 once a reply fails or has no
 * item list. Picking a customer sends it through MessagingCenter and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorriTec.Models;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TorriTec.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StarLoadCustomersPage : ContentPage
    {
        /// <summary>
        /// Debounce state: Searchbartime counts down in 100 ms ticks, and each keystroke resets it
        /// to 20, so the search runs about 2 s after the last change.
        /// </summary>
        protected Task Searchbartask;
        protected int Searchbartime;
        public ObservableCollection<CustomerListItem> CustomerListItems { get; set; } = new ObservableCollection<CustomerListItem>();

        bool IsPageBusy = false;

        /// <summary>
        /// Set to -1 when nothing more can be loaded, which stops scroll paging until a search
        /// resets it to 1.
        /// </summary>
        int CurrentPageNum = 1;

        // The request of the latest load; the reply of an earlier one is dropped.
        CustomerListRequest LastRequest;

        public StarLoadCustomersPage()
        {
            InitializeComponent();
            CustomerListDoLoop.ItemsSource = CustomerListItems;
            LoadCustomer("", CurrentPageNum);
        }
        void LoadCustomer(string searchst, int pagenum)
        {
            // Skips the call while a load is in flight or after paging has ended.
            if (IsPageBusy || pagenum == -1) return;
            activityIndicator.IsVisible = true;
            labelNotFind.IsVisible = false;
            // Page 1 starts a fresh list, so old rows and the load-more indicator go.
            if (pagenum == 1)
            {
                CustomerListItems.Clear();
                activityLoadmore.IsVisible = false;
            }
            IsPageBusy = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                var request = new CustomerListRequest { Q = searchst, RowNumber = pagenum };
                LastRequest = request;
                var getresp = await App.rcs.ClientPostAsync<CustomerListRequest, CustomerListResponse>("customerlist", request);
                // A search started meanwhile owns the list and the page number now.
                if (request != LastRequest)
                    return;
                if (getresp != null && getresp.Status && getresp.Items != null)
                {
                    foreach (var readitem in getresp.Items)
                    {
                        CustomerListItems.Add(readitem);
                    }
                    CurrentPageNum++;
                    activityLoadmore.IsVisible = true;
                }
                else
                {
                    labelNotFind.IsVisible = true;
                    CurrentPageNum = -1;
                    activityLoadmore.IsVisible = false;
                }
                activityIndicator.IsVisible = false;
                IsPageBusy = false;
            });
        }
        protected void OnCustomerListDoLoopRemainingItemsThresholdReached(object sender, EventArgs e)
        {
            LoadCustomer(SearchBarBox.Text, CurrentPageNum);
        }
        protected void OnSearchBarTextChanged(object sender, EventArgs e)
        {
            Searchbartime = 20;
            // Only one countdown task runs at a time; later keystrokes just refill the counter it
            // is watching.
            if (Searchbartask == null || Searchbartask.IsCompleted)
            {
                Searchbartask = Task.Run(() =>
                {
                    while (Searchbartime > 0)
                    {
                        System.Threading.Thread.Sleep(100);
                        Searchbartime--;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Clears the busy flag so a load still in flight cannot block the new
                        // search; that older reply is then dropped by the LastRequest check.
                        IsPageBusy = false;
                        CurrentPageNum = 1;
                        LoadCustomer(SearchBarBox.Text, CurrentPageNum);
                    });
                });
            }
        }
        protected async void OnCustomerListDoLoopChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = e.CurrentSelection.FirstOrDefault() as CustomerListItem;
            if (item != null)
            {
                MessagingCenter.Send(this, "LoadCustomerInfo", item);
                await Task.Delay(100);
                await Navigation.PopModalAsync(false);
            }
            ((CollectionView)sender).SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the platform's default back handling after the modal is popped
            // without animation.
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
