/*
 * Builds a modal search page from server data: textile and color lists, plus a three-column grid
 * of image or video tiles laid out by a repeating block pattern. The constructor fills both lists
 * with 12 placeholder items and draws 12 grey tiles, then LoadContent replaces them with the
 * "searchgroup" response and rebuilds the grid from GroupBoxListItems. CreateGrid records in
 * blockti the last row it reached; OnGridSizeChanged later turns that into square row definitions.
 * Tapping a tile, a filter button or a group frame calls GoToSearch, which sends the link over
 * MessagingCenter and pops this modal.
 */
using Newtonsoft.Json;
using TorriTec.Converter;
using TorriTec.Models;
using Stormlion.ImageCropper;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPageContent : ContentPage
    {
        public ObservableCollection<TextileListItem> TextileListItems { get; set; } = new ObservableCollection<TextileListItem>();
        public ObservableCollection<ColorListItem> ColorListItems { get; set; } = new ObservableCollection<ColorListItem>();
        public ObservableCollection<GroupBoxListItem> GroupBoxListItems { get; set; } = new ObservableCollection<GroupBoxListItem>();
        
        /// <summary>
        /// Set just before another modal page is pushed, so OnDisappearing also pops a modal page.
        /// </summary>
        private Boolean Popthis = false;
        private Boolean GridSizeChanged = false;
        /// <summary>
        /// Cell pattern read three per row: 2 starts a 2x2 tile, 1 a single tile, 0 a cell left
        /// empty because a 2x2 tile covers it. Its 21 entries make exactly seven rows, so each
        /// repeat starts again at column 0.
        /// </summary>
        private readonly int[] blocktemplate = new int[] { 2, 0, 1, 0, 0, 1, 1, 1, 1, 1, 2, 0, 1, 0, 0, 1, 1, 1, 1, 1, 1 };
        /// <summary>
        /// blockti and blocktj are the current grid row and column, blocktn the position in
        /// blocktemplate, and blocktImageindex the next GroupBoxListItems entry to use.
        /// </summary>
        private int blockti = 0;
        private int blocktj = 0;
        private int blocktn = 0;
        private int blocktImageindex = 0;

        public SearchPageContent()
        {
            InitializeComponent();
            BindingContext = new RefreshViewModel("RefreshModelList");
            // When "RefreshModelList" arrives, the grid is redrawn as placeholders before the
            // lists are reloaded.
            MessagingCenter.Subscribe<RefreshViewModel>(this, "RefreshModelList", (sender) =>
            {
                CreateGrid(12);
                LoadContent();
            });
            // Twelve empty items let the lists show placeholders until the server responds.
            for (int i=0; i<12; i++)
            {
                TextileListItems.Add(new TextileListItem() {
                    Image = "",
                    Link = "",
                    Title = ""
                });
            }
            TextileListDoLoop.ItemsSource = TextileListItems;
            for (int i = 0; i < 12; i++)
            {
                ColorListItems.Add(new ColorListItem()
                {
                    Color = "#eeeeee",
                    Link = "",
                    Title = ""
                });
            }
            ColorListDoLoop.ItemsSource = ColorListItems;
            // GroupBoxListItems is still empty at this point, so CreateGrid draws 12 plain grey
            // tiles.
            CreateGrid(12);
            LoadContent();
        }
        private void LoadContent()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Sends no request body. If the response is null or Status is false, nothing
                // changes and the placeholders stay.
                SearchGroupListResponse getresp = await App.rcs.ClientPostAsync<NullRequest, SearchGroupListResponse>("searchgroup", null);
                if (getresp != null)
                {
                    if (getresp.Status)
                    {
                        // The textile and color lists are cleared even when the response carries
                        // no list for them. The grid list is replaced and redrawn only when
                        // GroupBoxLists is present.
                        TextileListItems.Clear();
                        if (getresp.TextileLists != null)
                        {
                            foreach (TextileListItem readtextile in getresp.TextileLists)
                            {
                                TextileListItems.Add(readtextile);
                            }
                        }
                        ColorListItems.Clear();
                        if (getresp.ColorLists != null)
                        {
                            foreach (ColorListItem readcolor in getresp.ColorLists)
                            {
                                ColorListItems.Add(readcolor);
                            }
                        }
                        if (getresp.GroupBoxLists != null)
                        {
                            GroupBoxListItems.Clear();
                            foreach (GroupBoxListItem readitem in getresp.GroupBoxLists)
                            {
                                GroupBoxListItems.Add(readitem);
                            }
                            CreateGrid(GroupBoxListItems.Count);
                        }
                    }
                }
            });
        }
        #region GroupBoxCreate
        /// <summary>
        /// maxcount is the number of tiles to place. The loop runs once per cell, including empty
        /// cells, and the pattern's position carries on across rows.
        /// </summary>
        protected void CreateGrid(int maxcount)
        {
            GridGroupBox.Children.Clear();
            GridGroupBox.RowDefinitions.Clear();
            // Clearing the flag lets OnGridSizeChanged add rows for the new layout.
            GridSizeChanged = false;
            blockti = 0;
            blocktj = 0;
            blocktn = 0;
            blocktImageindex = 0;
            for (int z = 0; z < maxcount; z++)
            {
                if(blocktemplate[blocktn] > 0)
                {
                    string itemPath = "";
                    string itemLink = "";
                    // Tiles beyond the end of the item list keep an empty path and no link, so
                    // they show only the grey background.
                    if (GroupBoxListItems.Count > blocktImageindex)
                    {
                        GroupBoxListItem groupBoxItem = GroupBoxListItems[blocktImageindex];
                        itemPath = groupBoxItem.Picture ?? "";
                        itemLink = groupBoxItem.Link;
                    }
                    blocktImageindex++;
                    StackLayout SLayout = new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#eeeeee"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    // Paths containing ".mp4" are shown as a muted, looping, autoplaying web
                    // video. All other paths go to a cached image.
                    if (itemPath.Contains(".mp4"))
                    {
                        WebViewVideoConverter ConvertVideo = new WebViewVideoConverter();
                        SLayout.Children.Add(new WebView
                        {
                            MinimumWidthRequest = 1080,
                            MinimumHeightRequest = 1080,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.Black,
                            Source = (HtmlWebViewSource)ConvertVideo.Convert(itemPath, null, "autoplay loop muted", null)
                        });
                    }
                    else
                    {
                        SLayout.Children.Add(new FFImageLoading.Forms.CachedImage
                        {
                            Aspect = Aspect.AspectFill,
                            MinimumWidthRequest = 1080,
                            MinimumHeightRequest = 1080,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            FadeAnimationForCachedImages = false,
                            FadeAnimationEnabled = false,
                            DownsampleToViewSize = true,
                            BitmapOptimizations = false,
                            DownsampleUseDipUnits = true,
                            CacheType = FFImageLoading.Cache.CacheType.All,
                            LoadingDelay = 1,
                            Source = itemPath
                        });
                    }
                    if (!string.IsNullOrEmpty(itemLink))
                    {
                        TapGestureRecognizer tap = new TapGestureRecognizer();
                        // The handler reads the link back from the layout's first gesture
                        // recognizer. This tap is the only recognizer added to the layout.
                        tap.Tapped += async (object sender, EventArgs e) =>
                        {
                            var layout = (StackLayout)sender;
                            // Dims the tile for 300 ms as touch feedback before navigating.
                            layout.Opacity = 0.5;
                            await Task.Delay(300);
                            layout.Opacity = 1;
                            if (layout.GestureRecognizers.Count > 0)
                            {
                                var gesture = (TapGestureRecognizer)layout.GestureRecognizers[0];
                                GoToSearch((String)gesture.CommandParameter);
                            }
                        };
                        tap.CommandParameter = itemLink;
                        SLayout.GestureRecognizers.Add(tap);
                    }
                    GridGroupBox.Children.Add(SLayout, blocktj, blockti);
                    if (blocktemplate[blocktn] == 2)
                    {
                        // Each 2 in the pattern is followed by three 0 cells, so 3 is added to
                        // keep the count of placed tiles equal to the original maxcount. For
                        // example, maxcount 12 grows to 15 and then 18, covering pattern cells
                        // 0–17 and placing 12 tiles.
                        maxcount += 3;
                        Grid.SetColumnSpan(SLayout, 2);
                        Grid.SetRowSpan(SLayout, 2);
                    }
                }
                blocktj++;
                // Wraps to the next row after column 2, giving three columns.
                if (blocktj > 2)
                {
                    blocktj = 0;
                    blockti++;
                }
                blocktn++;
                if (blocktn >= blocktemplate.Length)
                {
                    blocktn = 0;
                }
            }
        }
        /// <summary>
        /// Adds rows only once per CreateGrid call, using the width known at this point.
        /// </summary>
        protected void OnGridSizeChanged(Object sender, EventArgs args)
        {
            if (!GridSizeChanged)
            {
                // Setting row height to a third of the grid width makes every cell square.
                var gWidth = GridGroupBox.Width / 3;
                // Adds blockti + 1 rows. After 12 tiles, blockti is 6, so seven rows are added.
                for (int x = 0; x <= blockti; x++)
                {
                    GridGroupBox.RowDefinitions.Add(new RowDefinition { Height = gWidth });
                }
                GridSizeChanged = true;
            }
        }
        protected void GoGroupSearchButton(Object sender, EventArgs args)
        {
            // Expects the sender to be a Frame whose first gesture recognizer is a
            // TapGestureRecognizer carrying the link as a string.
            var frame = (Frame)sender;
            if (frame.GestureRecognizers.Count > 0)
            {
                var gesture = (TapGestureRecognizer)frame.GestureRecognizers[0];
                GoToSearch((String)gesture.CommandParameter);
            }
        }
        protected async void GoToSearch(String link)
        {
            // Listeners on "GoToSearch" receive the link before this modal page is removed.
            MessagingCenter.Send<SearchPageContent, String>(this, "GoToSearch", link);
            await Navigation.PopModalAsync(false);
        }
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            if (Popthis)
            {
                await Navigation.PopModalAsync(false);
            }
        }
        protected async void OnHomeButtonClicked(Object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }
        protected async void OnSearchButtonClicked(Object sender, EventArgs args)
        {
            Popthis = true;
            // Disabling the page while the push runs blocks repeat taps that would open several
            // pages.
            this.IsEnabled = false;
            await Navigation.PushModalAsync(new Views.SearchPageContent(), false);
            this.IsEnabled = true;
        }
        protected async void OnAddButtonClicked(Object sender, EventArgs args)
        {
            Popthis = true;
            this.IsEnabled = false;
            await Navigation.PushModalAsync(new Views.AddPageContent(), false);
            this.IsEnabled = true;
        }
        #endregion
        #region Filter
        private void ImageButtonFilter_Clicked(object sender, EventArgs e)
        {
            StackLayoutFilterShowHide.IsVisible = false;
            StackLayoutFilterButtons.IsVisible = true;
        }

        /// <summary>
        /// Each filter button sends a fixed label in place of a link.
        /// </summary>
        private void ImageButtonAZ_Clicked(object sender, EventArgs e)
        {
            GoToSearch("جدیدترین ها");
        }

        private void ImageButtonZA_Clicked(object sender, EventArgs e)
        {
            GoToSearch("قدیمی ها");
        }

        private void ImageButtonPriceUp_Clicked(object sender, EventArgs e)
        {
            GoToSearch("ارزان ترین ها");
        }

        private void ImageButtonPriceDown_Clicked(object sender, EventArgs e)
        {
            GoToSearch("گران ترین ها");
        }

        private void ImageButtonLCount_Clicked(object sender, EventArgs e)
        {
            GoToSearch("کمترین تعداد ها");
        }

        private void ImageButtonHCount_Clicked(object sender, EventArgs e)
        {
            GoToSearch("بیشترین تعداد ها");
        }

        private void ImageButtonDiscount_Clicked(object sender, EventArgs e)
        {
            GoToSearch("تخفیف دار ها");
        }

        private void ImageButtonVideos_Clicked(object sender, EventArgs e)
        {
            GoToSearch("ویدیو دار ها");
        }
        #endregion
        #region Menu
        protected async void OnElanatButtonClicked(Object sender, EventArgs args)
        {
            Popthis = true;
            this.IsEnabled = false;
            await Navigation.PushModalAsync(new Views.ElanatPageContent(), false);
            this.IsEnabled = true;
        }
        protected async void OnCStarButtonClicked(Object sender, EventArgs args)
        {
            Popthis = true;
            this.IsEnabled = false;
            await Navigation.PushModalAsync(new Views.CStarPageContent(), false);
            this.IsEnabled = true;
        }
        #endregion
        /// <summary>
        /// Returning true suppresses the default back handling. This modal page is popped instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
