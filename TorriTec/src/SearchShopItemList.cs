using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TorriTec.Models;
using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// The product list of the main page and the detail page, loaded page by page through the
    /// backend's "search". Items is one collection for the app's life and is changed only on the
    /// main thread.
    /// </summary>
    public static class SearchShopItemList
    {
        private const int PageCount = 20;
        private static readonly LgC Lg = new LgC();
        private static readonly object sync = new object();
        private static int loadVersion = 0;

        public static ObservableCollection<SearchShopItem> Items { get; private set; }

        /// <summary>
        /// Raised when a load begins and after its page is in Items (on the thread of the load).
        /// </summary>
        public static event EventHandler LoadStarting, LoadFinished;

        public static bool IsBusy { get; private set; }

        /// <summary>
        /// The next page to load, 1-based; -1 once a page came back empty.
        /// </summary>
        public static int pagenum { get; private set; } = 1;

        /// <summary>
        /// The query of the list shown.
        /// </summary>
        public static string _qsearch { get; private set; } = "";

        /// <summary>
        /// Makes Items, drops the handlers of an earlier page that called Init, and loads the first
        /// page of all products.
        /// </summary>
        public static void Init()
        {
            if (Items == null)
            {
                Items = new ObservableCollection<SearchShopItem>();
            }
            LoadStarting = null;
            LoadFinished = null;
            Task.Run(async () =>
            {
                await LoadItems(true, "");
            });
        }

        /// <summary>
        /// With reset, the first page of q replaces the list (a load still running is then
        /// discarded); otherwise the next page of q is added.
        /// </summary>
        public static async Task LoadItems(bool reset, string q)
        {
            int version;
            int page;
            string query = q ?? "";
            lock (sync)
            {
                if (!reset && (IsBusy || pagenum < 1))
                {
                    return;
                }
                version = ++loadVersion;
                IsBusy = true;
                if (reset)
                {
                    pagenum = 1;
                }
                _qsearch = query;
                page = pagenum;
            }
            try
            {
                LoadStarting?.Invoke(null, EventArgs.Empty);
                SearchResponse getItems = await App.rcs.ClientPostAsync<SearchRequest, SearchResponse>("search", new SearchRequest { Q = query, OrderBy = "", RowNumber = page, PageCount = PageCount });
                List<SearchShopItem> newItems = (getItems != null && getItems.Status && getItems.Items != null) ? getItems.Items.Where(x => x != null).ToList() : new List<SearchShopItem>();
                bool showMoreInfo = Lg.GetSettingsBool("SwitchMoreInfo");
                bool showSizes = Lg.GetSettingsBool("SwitchSizeListShow") || !string.IsNullOrEmpty(query);
                foreach (SearchShopItem item in newItems)
                {
                    item.NotifyR = new NotifyResources { IsShowMoreInfo = showMoreInfo, IsShowAddToBasket = false, BasketCount = 0, IsShowSizesInFirstPage = showSizes, LongPressCount = 0 };
                    item.SizesLists = item.SizesLists?.Where(x => x != null).ToList() ?? new List<SearchShopSizeList>();
                    foreach (SearchShopSizeList size in item.SizesLists)
                    {
                        size.PPID = item.PID;
                    }
                }
                bool current = false;
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    lock (sync)
                    {
                        current = version == loadVersion;
                        if (!current)
                        {
                            return;
                        }
                        if (reset)
                        {
                            Items.Clear();
                        }
                        foreach (SearchShopItem item in newItems)
                        {
                            Items.Add(item);
                        }
                        pagenum = newItems.Count > 0 ? page + 1 : -1;
                        IsBusy = false;
                    }
                });
                if (current)
                {
                    LoadFinished?.Invoke(null, EventArgs.Empty);
                }
            }
            finally
            {
                lock (sync)
                {
                    if (version == loadVersion)
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the next page of the current query, unless a load is running or the last page was
        /// reached.
        /// </summary>
        public static Task AppearingList()
        {
            return LoadItems(false, _qsearch);
        }
    }
}
