/*
 * Loads grouped notice items from the "elanat" endpoint through App.rcs and shows them in a
 * grouped CollectionView. The constructor binds the collection, adds a placeholder group, then
 * starts the load, which replaces the groups on the main thread. Selecting an item sends its IDKey
 * over MessagingCenter and closes this modal page; the buttons open other modal pages. The Popthis
 * flag links those pushes to OnDisappearing.
 */
using TorriTec.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElanatPageContent : ContentPage
    {
        /// <summary>
        /// Set to true by each button handler that pushes another modal page, and never cleared;
        /// once it is true, OnDisappearing calls PopModalAsync.
        /// </summary>
        private bool Popthis = false;
        /// <summary>
        /// Bound as the ItemsSource in the constructor, so each Add and Clear updates the list on
        /// screen directly.
        /// </summary>
        public ObservableCollection<ElanatGroup> ElanatListItems { get; set; } = new ObservableCollection<ElanatGroup>();

        public ElanatPageContent()
        {
            InitializeComponent();
            // The collection is bound before the placeholder group is added, so that group appears
            // while the request is still running.
            ElanatListDoLoop.ItemsSource = ElanatListItems;
            ElanatListItems.Add(new ElanatGroup("جدیدترین بروزرسانی ها", new List<ElanatListItem>()));
            LoadElanat();
        }
        void LoadElanat()
        {
            // Both spinners show before the request and are hidden once it returns, whether or not
            // it succeeded.
            activityIndicator.IsVisible = true;
            labelNotFind.IsVisible = false;
            activityLoadmore.IsVisible = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                var getresp = await App.rcs.ClientPostAsync<NullRequest, ElanatListResponse>("elanat", null);
                // Clear runs for every response, so a null or failed response leaves an empty list
                // with the not-found label still hidden.
                ElanatListItems.Clear();
                if (getresp != null && getresp.Status == true)
                {
                    // The not-found label shows only when all three lists are null; lists that are
                    // empty but not null still add their groups.
                    if ((getresp.NewItems == null && getresp.TodayItems == null && getresp.YesterdayItems == null) == false)
                    {
                        // Groups are added in a fixed order (new, today, yesterday), and a null
                        // list skips its group.
                        if (getresp.NewItems != null)
                        {
                            ElanatListItems.Add(new ElanatGroup("جدیدترین بروزرسانی ها", getresp.NewItems));
                        }
                        if (getresp.TodayItems != null)
                        {
                            ElanatListItems.Add(new ElanatGroup("امروز", getresp.TodayItems));
                        }
                        if (getresp.YesterdayItems != null)
                        {
                            ElanatListItems.Add(new ElanatGroup("دیروز", getresp.YesterdayItems));
                        }
                    }
                    else
                    {
                        labelNotFind.IsVisible = true;
                    }
                }
                activityIndicator.IsVisible = false;
                activityLoadmore.IsVisible = false;
            });
        }
        protected async void OnElanatListDoLoopChanged(object sender, SelectionChangedEventArgs e)
        {
            var s = e.CurrentSelection.FirstOrDefault();
            // Only ElanatListItem selections act; any other selected object falls through to
            // clearing the selection.
            var item = s as ElanatListItem;
            if (item != null)
            {
                // Subscribers to "GoToSearch" receive the IDKey, and this page closes after a 300
                // ms pause.
                MessagingCenter.Send<ElanatPageContent, string>(this, "GoToSearch", item.IDKey);
                await Task.Delay(300);
                await Navigation.PopModalAsync(false);
            }
            ((CollectionView)sender).SelectedItem = null;
        }
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            if (Popthis == true)
            {
                await Navigation.PopModalAsync(false);
            }
        }
        protected async void OnHomeButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }
        protected async void OnSearchButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            // Disabling the page during the push blocks further taps until the push completes.
            IsEnabled = false;
            await Navigation.PushModalAsync(new SearchPageContent(), false);
            IsEnabled = true;
        }
        protected async void OnAddButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;
            await Navigation.PushModalAsync(new AddPageContent(), false);
            IsEnabled = true;
        }
        protected async void OnElanatButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;
            await Navigation.PushModalAsync(new ElanatPageContent(), false);
            IsEnabled = true;
        }
        protected async void OnCStarButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;
            await Navigation.PushModalAsync(new CStarPageContent(), false);
            IsEnabled = true;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page closes itself through a
            // modal pop that is not awaited.
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
