/*
 * Builds and drives the shop's main product page: a three-column product grid fed by the shared
 * SearchShopItemList, a debounced search bar, pinned messages and a long-press multi-select menu.
 * The constructor starts LoadMainViewContentAsync on a background task to build the grid, then
 * wires MessagingCenter subscriptions so other pages can start a search, update the basket badge
 * or reset the selection. Text changes reach SearchShopItemList.LoadItems through one background
 * loop that waits a countdown, and the list's LoadStarting/LoadFinished events switch the
 * empty-view indicators. Long-press selection numbers items 1 to 10 in the order picked, and the
 * floating menu built from that set shares the items' media or adds one common size of all of them
 * to MainPageInto.BasketItems.
 */
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using TorriTec.Converter;
using TorriTec.Models;
using TorriTec.Popups;
using TorriTec.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageContent : ContentPage {
        /// <summary>
        /// Helper used here for settings reads and writes, today's date string and embedded image
        /// sources.
        /// </summary>
        private readonly LgC Lg = new LgC();
        /// <summary>
        /// Set once the grid is built; item tap handlers read it to set the selected item.
        /// </summary>
        private CollectionView collectionView = null;
        /// <summary>
        /// When true, the next search-bar change waits one 100 ms tick instead of the normal delay;
        /// OnSearchBarTextChanged clears it after use, so it stays set if the text did not actually
        /// change.
        /// </summary>
        protected bool FastSearch = false;
        /// <summary>
        /// The page is its own binding context, so XAML bindings resolve against this page's
        /// members.
        /// </summary>
        public MainPageContent() {
            InitializeComponent();
            BindingContext = this;
            // Task.Run builds the grid off the constructor's thread; the finished view is attached
            // on the main thread at the end of LoadMainViewContentAsync.
            Task.Run(async () => {
                await LoadMainViewContentAsync(); // start a new task for the long lasting work
            });
            // A pinned message is kept unless its "PinnedMsg" + MsgID setting holds today's date
            // (dismissed for today) or "off" (dismissed for good);
            // PinnedMsgTapGestureRecognizer_Tapped writes those values.
            MessagingCenter.Subscribe<App, IEnumerable<PinnedMsg>>(this, "PinnedMsg", (sender, args) => {
                if (args != null && args.Count() > 0) {
                    try {
                        ObservableCollection<PinnedMsg> NewItems = new ObservableCollection<PinnedMsg>();
                        foreach (PinnedMsg mypm in args) {
                            if (Lg.GetSettingsString("PinnedMsg" + mypm.MsgID.ToString()) != Lg.TodayDate("") && Lg.GetSettingsString("PinnedMsg" + mypm.MsgID.ToString()) != "off") {
                                NewItems.Add(mypm);
                            }
                        }
                        // The strip is only made visible when at least one message survives the
                        // filter; any exception while building it is swallowed.
                        if (NewItems.Count > 0) {
                            BindableLayout.SetItemsSource(StackLayoutPinnedMsg, NewItems);
                            StackLayoutPinnedMsg.IsVisible = true;
                        }
                    } catch (Exception) { }
                }
            });
            // The same handler is registered for each page type that may ask for a search, since a
            // MessagingCenter subscription is tied to one sender type.
            MessagingCenter.Subscribe<Views.SearchPageContent, string>(this, "GoToSearch", (sender, args) => {
                GoToSearch(args);
            });
            MessagingCenter.Subscribe<ShopDetailPage, string>(this, "GoToSearch", (sender, args) => {
                GoToSearch(args);
            });
            MessagingCenter.Subscribe<Views.ElanatPageContent, string>(this, "GoToSearch", (sender, args) => {
                GoToSearch(args);
            });
            MessagingCenter.Subscribe<MainPageInto, string>(this, "GoToSearch", (sender, args) => {
                GoToSearch(args);
            });
            // Lets MainPageInto clear or refresh the long-press menu, for example with "remove" to
            // drop every selection.
            MessagingCenter.Subscribe<MainPageInto, string>(this, "ShowHideLongPressMenuLayer", (sender, args) => {
                ShowHideLongPressMenuLayer(args);
            });
            // The basket badge gets the count as text but is only shown for 1 to 999; 0 or 1000
            // and more hide it.
            MessagingCenter.Subscribe<BasketPage, int>(this, "NotifyBasketSum", (sender, args) => {
                NotifyBasketSum.Text = args.ToString();
                NotifyBasketSum.IsVisible = args > 0 && args <= 999;
            });
            // A pulse for the basket badge: the first half of each cycle scales it from 0.8 to
            // 1.1, the second half back to 0.8.
            Animation animation = new Animation();
            animation.Add(0, 0.5, new Animation(v => NotifyBasketSum.Scale = v, 0.8, 1.1, Easing.SpringIn));
            animation.Add(0.5, 1, new Animation(v => NotifyBasketSum.Scale = v, 1.1, 0.8, Easing.SpringOut));
            // 16 ms frame rate, 2000 ms per cycle, and a repeat callback that always returns true,
            // so the pulse loops for the page's lifetime.
            animation.Commit(this.NotifyBasketSum, "AnimationNotifyBasketSum", 16, 2000, null, null, () => true);
        }

        /// <summary>
        /// Number of items picked by long press, from 0 to 10. It is static, so every instance of
        /// this page shares it; while it is above 0, taps toggle selection instead of opening an
        /// item.
        /// </summary>
        public static int LongPressSelectedCount = 0;
        /// <summary>
        /// Sets the search bar text with FastSearch on, so OnSearchBarTextChanged starts the search
        /// after one tick. The special value ":" is turned into an empty query.
        /// </summary>
        public void GoToSearch(string link) {
            if (link == ":") { link = ""; }
            FastSearch = true;
            SearchBarBox.Text = link;
        }

        /// <summary>
        /// The single background loop that waits for typing to pause and then searches; a new one
        /// is started only when none exists or the last one finished.
        /// </summary>
        protected Task Searchbartask;
        /// <summary>
        /// Countdown in 100 ms ticks before a search runs. Each text change resets it, so typing
        /// during the wait delays the search. For example, 20 gives 2 seconds.
        /// </summary>
        protected int Searchbartime = 0;
        /// <summary>
        /// Builds the grid, empty view, footer and pull-to-refresh, and subscribes to the list's
        /// load events. It awaits nothing and returns an already-completed task; only the final
        /// attach to BodyContent is posted to the main thread.
        /// </summary>
        private Task<bool> LoadMainViewContentAsync() {
            // Refreshment
            ActivityIndicator IndicatorWait = new ActivityIndicator {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = 30,
                Color = Color.LightGray,
                IsVisible = true,
                IsRunning = true
            };
            // Loading
            ActivityIndicator IndicatorFooterLoading = new ActivityIndicator {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.LightGray,
                IsVisible = false,
                IsRunning = true
            };
            // Message shown inside the empty view when a search returns nothing; LoadFinished
            // fills in its text.
            Label NotFind = new Label {
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 11,
                Padding = 10,
                IsVisible = false
            };
            // Three columns per row. RemainingItemsThreshold = 3 raises
            // RemainingItemsThresholdReached when three items are left to scroll into view, which
            // loads the next page.
            collectionView = new CollectionView {
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical),
                ItemTemplate = new DataTemplate(() => {
                    // One cell in one 175-unit row; every view below is added at (0,0), so they
                    // stack and later children are drawn on top of earlier ones.
                    Grid GridShopItem = new Grid {
                        Padding = 1,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                        RowDefinitions =
                        {
                            new RowDefinition { Height = 175 }
                        }
                    };
                    // Product thumbnail, cached in memory and on disk with fades off. The same
                    // PictureSmall binding is used as its own loading placeholder.
                    CachedImage itemImage = new CachedImage {
                        Aspect = Aspect.AspectFit,
                        MinimumWidthRequest = 140.0,
                        MinimumHeightRequest = 175,
                        BackgroundColor = Color.FromHex("#eeeeee"),
                        FadeAnimationForCachedImages = false,
                        FadeAnimationEnabled = false,
                        DownsampleToViewSize = true,
                        BitmapOptimizations = false,
                        DownsampleUseDipUnits = true,
                        CacheType = CacheType.All,
                        LoadingDelay = 1
                    };
                    itemImage.SetBinding(CachedImage.LoadingPlaceholderProperty, "PictureSmall");
                    itemImage.SetBinding(CachedImage.SourceProperty, "PictureSmall");
                    GridShopItem.Children.Add(itemImage, 0, 0);

                    // A see-through overlay that takes taps and long presses for the cell. Its
                    // CommandParameter is bound to the whole item so the handlers can tell which
                    // product was touched.
                    LongPressImage itemImagetouch = new LongPressImage {
                        Source = Lg.EmbededImage("free.png"),
                        MinimumWidthRequest = 140.0,
                        MinimumHeightRequest = 175
                    };
                    itemImagetouch.SetBinding(LongPressImage.CommandParameterProperty, new Binding("."));
                    // Background tint follows the item's selection number; the converter gets two
                    // colors joined by "|" as its parameter.
                    itemImagetouch.SetBinding(VisualElement.BackgroundColorProperty, new Binding("NotifyR.LongPressCount", BindingMode.Default, new CountToReturnConverter(), "#99eeeeee|#00000000"));
                    // While any item is selected, a tap toggles that item's selection; otherwise
                    // it sets SelectedItem, which raises SelectionChanged and opens the detail
                    // page.
                    itemImagetouch.Tapped += (sender, e) => {
                        if ((sender as LongPressImage).CommandParameter is SearchShopItem item) {
                            if (LongPressSelectedCount > 0) {
                                AddOrRemoveLongPressSelect(item);
                            } else {
                                collectionView.SelectedItem = item;
                            }
                        }
                    };
                    // A long press always toggles selection; it is the only way to start a
                    // selection while the count is 0.
                    itemImagetouch.LongPressed += (sender, e) => {
                        if ((sender as LongPressImage).CommandParameter is SearchShopItem item) {
                            AddOrRemoveLongPressSelect(item);
                        }
                    };
                    GridShopItem.Children.Add(itemImagetouch, 0, 0);
                    // Round badge in the top-left corner showing the item's selection number; its
                    // visibility comes from the same count through CountToBooleanConverter.
                    Button NotifyLongPress = new Button {
                        BackgroundColor = Color.FromHex("#0097f9"),
                        TextColor = Color.White,
                        WidthRequest = 24,
                        HeightRequest = 24,
                        CornerRadius = 12,
                        BorderColor = Color.White,
                        BorderWidth = 1,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = 5,
                        Padding = 0,
                        FontSize = 11
                    };
                    NotifyLongPress.SetBinding(Button.TextProperty, "NotifyR.LongPressCount");
                    NotifyLongPress.SetBinding(Button.IsVisibleProperty, new Binding("NotifyR.LongPressCount", BindingMode.Default, new CountToBooleanConverter(), ""));
                    GridShopItem.Children.Add(NotifyLongPress, 0, 0);

                    // Row of size chips at the bottom of the cell, built from the item's
                    // SizesLists and shown only when NotifyR.IsShowSizesInFirstPage is true.
                    StackLayout IndicatorInShelves = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };
                    IndicatorInShelves.SetBinding(BindableLayout.ItemsSourceProperty, "SizesLists");
                    IndicatorInShelves.SetBinding(VisualElement.IsVisibleProperty, "NotifyR.IsShowSizesInFirstPage");
                    BindableLayout.SetItemTemplate(IndicatorInShelves, new DataTemplate(() => {
                        Label SizeTitle = new Label {
                            FontFamily = null,
                            FontSize = 9,
                            TextColor = Color.FromHex("#262626"),
                            VerticalOptions = LayoutOptions.Center,
                            FlowDirection = FlowDirection.LeftToRight,
                            HorizontalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.NoWrap
                        };
                        SizeTitle.SetBinding(Label.TextProperty, "SizeTitle");
                        // When a size's Stock is false, the trigger greys and strikes through its
                        // title; the trigger further on darkens the chip frame.
                        DataTrigger OutOfStock = new DataTrigger(typeof(Label)) {
                            Binding = new Binding("Stock"),
                            Value = false
                        };
                        OutOfStock.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = "#cccccc" });
                        OutOfStock.Setters.Add(new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.Strikethrough });
                        SizeTitle.Triggers.Add(OutOfStock);
                        Frame FrameForSize = new Frame {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HasShadow = false,
                            CornerRadius = 3,
                            BorderColor = Color.FromHex("#9c9c9c"),
                            BackgroundColor = Color.FromHex("#ffffff"),
                            Padding = 1,
                            Margin = 1,
                            Opacity = 0.8,
                            Content = SizeTitle
                        };
                        DataTrigger IfOutOfStock = new DataTrigger(typeof(Frame)) {
                            Binding = new Binding("Stock"),
                            Value = false
                        };
                        IfOutOfStock.Setters.Add(new Setter { Property = Frame.BackgroundColorProperty, Value = "#afafaf" });
                        FrameForSize.Triggers.Add(IfOutOfStock);
                        return FrameForSize;
                    }));
                    GridShopItem.Children.Add(IndicatorInShelves, 0, 0);

                    // The three 48-unit badges (new, charge, festival) share the top-right corner,
                    // so when several flags are true they are drawn over each other.
                    Image NotifyNew = new Image {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        Source = Lg.EmbededImage("new192.png"),
                        WidthRequest = 48,
                        HeightRequest = 48,
                    };
                    NotifyNew.SetBinding(VisualElement.IsVisibleProperty, "IsNew");
                    GridShopItem.Children.Add(NotifyNew, 0, 0);

                    Image NotifyCharge = new Image {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        Source = Lg.EmbededImage("charge192.png"),
                        WidthRequest = 48,
                        HeightRequest = 48,
                    };
                    NotifyCharge.SetBinding(VisualElement.IsVisibleProperty, "IsCharge");
                    GridShopItem.Children.Add(NotifyCharge, 0, 0);

                    Image NotifyFestival = new Image {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        Source = Lg.EmbededImage("festival192.png"),
                        WidthRequest = 48,
                        HeightRequest = 48,
                    };
                    NotifyFestival.SetBinding(VisualElement.IsVisibleProperty, "IsFestival");
                    GridShopItem.Children.Add(NotifyFestival, 0, 0);

                    return GridShopItem;
                }),
                RemainingItemsThreshold = 3
            };
            // The empty view holds the loading spinner and the not-found text; the LoadStarting
            // and LoadFinished handlers switch between the two.
            collectionView.EmptyView = new StackLayout {
                Children = { IndicatorWait, NotFind }
            };
            // OnCollectionViewRemainingItemsThresholdReached casts this footer to Grid and its
            // Children[0] to ActivityIndicator, so the footer must keep that layout.
            collectionView.Footer = new Grid {
                HeightRequest = 60,
                Children = { IndicatorFooterLoading }
            };
            SearchShopItemList.Init();
            // The list events may come from a background load, so each handler posts its view
            // changes to the main thread.
            SearchShopItemList.LoadStarting += (sender, e) => {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    try {
                        IndicatorWait.IsVisible = true;
                        NotFind.IsVisible = false;
                    } catch (Exception) { }
                });
            };
            SearchShopItemList.LoadFinished += (sender, e) => {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                    try {
                        IndicatorWait.IsVisible = false;
                        IndicatorFooterLoading.IsVisible = false;
                        // An empty result can mean a sold-out product, so short single-word
                        // queries get one more lookup before the not-found text is shown.
                        if (SearchShopItemList.Items.Count == 0) {
                            bool isShownotfind = true;
                            // Only non-empty queries under 7 characters with no space qualify:
                            // "1234" is checked, "1234567" and "12 34" are not.
                            if (!string.IsNullOrEmpty(SearchBarBox.Text) && SearchBarBox.Text.Length < 7 && SearchBarBox.Text.IndexOf(" ") == -1) {
                                SearchResponse getItems = await App.rcs.ClientPostAsync<SearchRequest, SearchResponse>("searchfinished", new SearchRequest { Q = SearchBarBox.Text });
                                if (getItems != null && getItems.Status && getItems.Items != null && getItems.Items.Any()) {
                                    // Only the first returned item is used. It replaces the whole
                                    // list and gets display flags like a normal row: sizes shown,
                                    // no basket control, not selected.
                                    SearchShopItem sr = getItems.Items.FirstOrDefault();
                                    sr.NotifyR = new NotifyResources { IsShowMoreInfo = Lg.GetSettingsBool("SwitchMoreInfo"), IsShowAddToBasket = false, BasketCount = 0, IsShowSizesInFirstPage = true, LongPressCount = 0 };
                                    SearchShopItemList.Items.Clear();
                                    SearchShopItemList.Items.Add(sr);
                                    // The sold-out popup is skipped when the
                                    // SwitchShowAlertFinished setting is on; accepting it opens
                                    // CommentsPage for that item.
                                    if (!Lg.GetSettingsBool("SwitchShowAlertFinished")) {
                                        bool result = await new DisplayAlertPopup("توجه", "متاسفانه کد " + sr.Code + " تمام شده است و موجود نیست\nاگر می خواهید هنگام شارژ و موجود شدن این کد شما را مطلع کنیم لطفاً به ما اطلاع دهید", "بله مطلع کنید", "نه نیازی نیست", 5).Show();
                                        if (result) {
                                            await Navigation.PushModalAsync(new CommentsPage(sr), false);
                                        }
                                    }
                                    isShownotfind = false;
                                }
                                // A null response moves the carousel to its second page through
                                // OnMenuButtonClicked.
                                if (getItems == null) {
                                    OnMenuButtonClicked(sender, e);
                                }
                            }
                            // Stays true when the query did not qualify or the lookup found
                            // nothing, so the help text is shown.
                            if (isShownotfind) {
                                NotFind.Text = "متاسفانه برای جستجوی شما هیچ موردی یافت نشد\n\nبرای جستجوی دقیق کد محصول را بنویسید \nبرای جستجوی (یا) کلمات یا کدها را با فاصله ( ) تایپ کنید\nبرای جستجوی (و) کلمات یا کدها را با خط تیره (-) جدا کنید\n\nهمچنین می توانید گروه، بخشی از عنوان، رنگ و ... را نیز برای جستجو بکار ببرید\n\nبرای جستجوی دقیق تر مانند رنگ : قرمز ، جنس : کرپ یا گروه : محصولات چوبی و ... بنویسید";
                                NotFind.IsVisible = true;
                            }
                        } else {
                            NotFind.Text = "";
                            NotFind.IsVisible = false;
                        }
                    } catch (Exception) { }
                });
            };
            // The grid is bound straight to the shared Items collection, so list changes made by
            // SearchShopItemList or by this page show up without rebinding.
            collectionView.ItemsSource = SearchShopItemList.Items;
            collectionView.RemainingItemsThresholdReached += OnCollectionViewRemainingItemsThresholdReached;
            collectionView.SelectionChanged += OnCollectionViewSelectionChanged;
            // Pull-to-refresh
            RefreshView refreshView = new RefreshView { Margin = new Thickness(0, 106, 0, 46) };
            // A pull only reloads when no load is running and nothing is selected, so the
            // selection numbers are not lost on a reload.
            refreshView.Command = new Command(() => {
                // IsRefreshing is true at this point.
                // Asynchronously update the UI
                if (!SearchShopItemList.IsBusy && LongPressSelectedCount == 0) {
                    _ = Task.Run(async () => {
                        await SearchShopItemList.LoadItems(true, SearchBarBox.Text);
                    }); // start a new task for the long lasting work
                }
                // Cleared at once rather than after the load; progress is shown by the list's own
                // indicators.
                refreshView.IsRefreshing = false;
            });
            // Views must join the visual tree on the main thread, and this method runs on a
            // background task.
            Device.BeginInvokeOnMainThread(() => {
                refreshView.Content = collectionView;
                BodyContent.Children.Add(refreshView);
            });
            return Task.FromResult(true);
        }

        /// <summary>
        /// Loads the next page when the user nears the end of the grid, but only when no load is
        /// running and SearchShopItemList.pagenum is above 1.
        /// </summary>
        protected async void OnCollectionViewRemainingItemsThresholdReached(object sender, EventArgs e) {
            if (!SearchShopItemList.IsBusy && SearchShopItemList.pagenum > 1) {
                CollectionView collectionView = (CollectionView)sender;
                // Finds the footer spinner through the footer's structure set up in
                // LoadMainViewContentAsync; LoadFinished hides it again.
                Grid GridFooterLoading = (Grid)collectionView.Footer;
                ActivityIndicator IndicatorFooterLoading = (ActivityIndicator)GridFooterLoading.Children[0];
                IndicatorFooterLoading.IsVisible = true;
                await SearchShopItemList.AppearingList();
            }
        }

        /// <summary>
        /// Opens the detail page for a tapped item while no long-press selection is active.
        /// </summary>
        protected async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (LongPressSelectedCount == 0) {
                // Disabling the page while the modal is pushed blocks a second tap from opening a
                // second page. Clearing SelectedItem afterwards allows the same item to be opened
                // again, and the extra SelectionChanged it raises has no current item, so nothing
                // is opened.
                if (e.CurrentSelection.FirstOrDefault() is SearchShopItem item) {
                    this.IsEnabled = false;
                    await Task.Delay(100);
                    await Navigation.PushModalAsync(new ShopDetailPage(item), false);
                    this.IsEnabled = true;
                }
                ((CollectionView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// Clears the query with FastSearch on, so the unfiltered list reloads after one tick.
        /// </summary>
        protected void OnHomeButtonClicked(object sender, EventArgs args) {
            FastSearch = true;
            SearchBarBox.Text = "";
        }

        /// <summary>
        /// Each of these buttons pushes a new modal page and keeps the page disabled until the push
        /// completes, so a double tap cannot open it twice.
        /// </summary>
        protected async void OnSearchButtonClicked(object sender, EventArgs args) {
            this.IsEnabled = false;
            await Navigation.PushModalAsync(new SearchPageContent(), false);
            this.IsEnabled = true;
        }

        protected async void OnAddButtonClicked(object sender, EventArgs args) {
            this.IsEnabled = false;
            await Navigation.PushModalAsync(new AddPageContent(), false);
            this.IsEnabled = true;
        }

        protected async void OnElanatButtonClicked(object sender, EventArgs args) {
            this.IsEnabled = false;
            await Navigation.PushModalAsync(new ElanatPageContent(), false);
            this.IsEnabled = true;
        }

        protected async void OnCStarButtonClicked(object sender, EventArgs args) {
            this.IsEnabled = false;
            await Navigation.PushModalAsync(new CStarPageContent(), false);
            this.IsEnabled = true;
        }

        /// <summary>
        /// Opens the side menu, but only when the app's main page is a FlyoutPage; otherwise
        /// nothing happens.
        /// </summary>
        public static void ShowBasketMenu() {
            if (Application.Current.MainPage is FlyoutPage menu) {
                menu.IsPresented = true;
            }
        }
        protected void OnBasketButtonClicked(object sender, EventArgs args) {
            ShowBasketMenu();
        }

        /// <summary>
        /// Assumes the page sits inside a CarouselPage with at least two children and switches to
        /// the second one.
        /// </summary>
        protected void OnMenuButtonClicked(object sender, EventArgs args) {
            (this.Parent as CarouselPage).CurrentPage = (this.Parent as CarouselPage).Children[1];
        }

        /// <summary>
        /// Unlike the other buttons, this push is animated and does not disable the page.
        /// </summary>
        protected async void OnDirectClicked(object sender, EventArgs args) {
            await Navigation.PushModalAsync(new DirectPage(), true);
        }

        /// <summary>
        /// Typing first cancels any long-press selection, then sets how long to wait before
        /// searching.
        /// </summary>
        protected void OnSearchBarTextChanged(object sender, EventArgs e) {
            if (LongPressSelectedCount > 0) {
                ShowHideLongPressMenuLayer("remove");
            }
            // The default wait is 20 ticks of 100 ms, that is 2 seconds.
            Searchbartime = 20;
            // A 4-character text that parses as an integer after Lg.FarsiProblem, such as "1234",
            // waits only 2 ticks (0.2 s).
            if ((SearchBarBox.Text.Length == 4) && int.TryParse(Lg.FarsiProblem(SearchBarBox.Text), out _)) { Searchbartime = 2; }
            // Searches from GoToSearch, the home button or the filter wait one tick and use up the
            // flag.
            if (FastSearch) { Searchbartime = 1; FastSearch = false; }
            // While the loop is running, a text change only refills Searchbartime and the running
            // loop picks up the new text; a second loop is never started alongside it.
            if (Searchbartask == null || Searchbartask.IsCompleted) {
                Searchbartask = Task.Run(async () => {
                    // Text typed while a search loads refills the wait, so the loop searches again for it.
                    do {
                        // Blocks the background thread in 100 ms steps until the countdown reaches
                        // 0; the main thread can reset the count at any time.
                        while (Searchbartime > 0) { System.Threading.Thread.Sleep(100); Searchbartime--; }
                        // The search bar and the filter button are views: they are read and set on the main thread.
                        string q = await Device.InvokeOnMainThreadAsync(() => {
                            SearchFilter.BackgroundColor = (!string.IsNullOrEmpty(SearchBarBox.Text) ? Color.FromHex("#cccccc") : Color.FromHex("#ffffff"));
                            return SearchBarBox.Text;
                        });
                        // Runs the search with the text read on the main thread, with the same
                        // first argument true as the pull-to-refresh reload.
                        await SearchShopItemList.LoadItems(true, q);
                    } while (Searchbartime > 0);
                });
            }
        }

        /// <summary>
        /// Lets the user pick a product group from the server's menu and searches for it; if the
        /// request fails, no picker is shown.
        /// </summary>
        private async void SearchFilter_Clicked(object sender, EventArgs e) {
            SearchFilter.BackgroundColor = Color.FromHex("#cccccc");
            // The first entry, ID -1, stands for all products and clears the search.
            ObservableCollection<XPickerItem> xpikeritem = new ObservableCollection<XPickerItem> {
                new XPickerItem { ID = -1, Title = "◼️ کل محصولات" }
            };
            // The "loadmenufull" request sends no body; each returned group becomes a picker entry
            // with the same marker prefix.
            MenuFullIResponse getresp = await App.rcs.ClientPostAsync<NullRequest, MenuFullIResponse>("loadmenufull", null);
            if (getresp != null && getresp.Status && getresp.Items != null) {
                foreach (MenuFullItem readitem in getresp.Items) {
                    xpikeritem.Add(new XPickerItem { ID = readitem.ID, Title = "◼️ " + readitem.Title });
                }
                object xpickerresult = await new XPickerPopup("گروه بندی محصولات", xpikeritem, "جستجوی گروه", "لغو").Show();
                if (xpickerresult != null) {
                    XPickerItem xpres = (XPickerItem)xpickerresult;
                    FastSearch = true;
                    // For a group, the marker prefix is swapped for the text prefix the search bar
                    // uses for groups; the ID -1 entry gives an empty query.
                    SearchBarBox.Text = (xpres.ID > -1) ? xpres.Title.Replace("◼️ ", "گروه : ") : "";
                }
                // Runs whether or not a choice was made, so the button stays highlighted only
                // while the search bar holds text.
                SearchFilter.BackgroundColor = (!string.IsNullOrEmpty(SearchBarBox.Text) ? Color.FromHex("#cccccc") : Color.FromHex("#ffffff"));
            }
        }

        /// <summary>
        /// Toggles one item in or out of the long-press selection and keeps the numbers 1..N
        /// without gaps.
        /// </summary>
        protected void AddOrRemoveLongPressSelect(SearchShopItem item) {
            if (item.NotifyR.LongPressCount == 0) {
                // At most 10 items can be selected; an 11th long press does nothing, though the
                // menu is still refreshed.
                if (LongPressSelectedCount < 10) {
                    LongPressSelectedCount++;
                    item.NotifyR.LongPressCount = LongPressSelectedCount;
                    item.NotifyR.IsShowSizesInFirstPage = true;
                }
            } else {
                // On deselect, every item numbered above the removed one moves down by one.
                // Example: A=1, B=2, C=3; removing B leaves A=1, C=2 and a count of 2.
                IEnumerable<SearchShopItem> Lps = SearchShopItemList.Items.Where(x => x.NotifyR.LongPressCount > 0);
                foreach (SearchShopItem rl in Lps) {
                    if (rl.NotifyR.LongPressCount > item.NotifyR.LongPressCount) {
                        rl.NotifyR.LongPressCount = rl.NotifyR.LongPressCount - 1;
                    }
                }
                LongPressSelectedCount--;
                item.NotifyR.LongPressCount = 0;
                // A deselected item shows its size row again only if the SwitchSizeListShow
                // setting is on or a search is active.
                item.NotifyR.IsShowSizesInFirstPage = (Lg.GetSettingsBool("SwitchSizeListShow") || !string.IsNullOrEmpty(SearchBarBox.Text));
            }
            ShowHideLongPressMenuLayer("");
        }

        /// <summary>
        /// Rebuilds the floating long-press menu from the current selection, or hides it when
        /// nothing is selected. "remove" first clears every selection.
        /// </summary>
        protected void ShowHideLongPressMenuLayer(string Act = "") {
            if (Act == "remove") {//and clear
                IEnumerable<SearchShopItem> Lps = SearchShopItemList.Items.Where(x => x.NotifyR.LongPressCount > 0);
                foreach (SearchShopItem rl in Lps) {
                    rl.NotifyR.LongPressCount = 0;
                    rl.NotifyR.IsShowSizesInFirstPage = (Lg.GetSettingsBool("SwitchSizeListShow") || !string.IsNullOrEmpty(SearchBarBox.Text));
                }
                LongPressSelectedCount = 0;
            }
            // The menu gets a fresh collection on each call, so stale size entries from an earlier
            // selection are dropped.
            if (LongPressSelectedCount > 0) {
                ObservableCollection<MenuList> BasketSizeList = new ObservableCollection<MenuList>();
                CollectionViewLongPressMenu.ItemsSource = BasketSizeList;
                CollectionViewLongPressMenu.SelectedItem = new Binding("Key");
                // The four fixed actions always come first; their Keys are the cases handled in
                // OnLongPressMenuChanged.
                BasketSizeList.Add(new MenuList() { Key = "PostInistagram", Picture = "instagram96g.png", Description = "پست به اینستاگرام" });
                BasketSizeList.Add(new MenuList() { Key = "StoreInistagram", Picture = "instagram96g.png", Description = "استوری به اینستاگرام" });
                BasketSizeList.Add(new MenuList() { Key = "ShareAll", Picture = "share96g.png", Description = "اشتراک گذاری ..." });
                BasketSizeList.Add(new MenuList() { Key = "RemoveFromList", Picture = "remove96g.png", Description = "حذف از لیست" });
                // Counts every size entry that is in stock with Invoice above 0 across the
                // selected items.
                IEnumerable<SearchShopItem> Lps = SearchShopItemList.Items.Where(x => x.NotifyR.LongPressCount > 0);
                Dictionary<string, int> AllsizestitleCount = new Dictionary<string, int>();
                foreach (SearchShopItem lpchild in Lps) {
                    foreach (SearchShopSizeList ssls in lpchild.SizesLists) {
                        if (ssls.Stock && ssls.Invoice > 0) {
                            if (AllsizestitleCount.ContainsKey(ssls.SizeTitle)) {
                                AllsizestitleCount[ssls.SizeTitle] = AllsizestitleCount[ssls.SizeTitle] + 1;
                            } else {
                                AllsizestitleCount.Add(ssls.SizeTitle, 1);
                            }
                        }
                    }
                }
                // Only sizes whose count equals the selection count are offered. Example: two
                // selected, A has S and M, B has M; M counts 2 and is offered, S counts 1 and is
                // not.
                foreach (KeyValuePair<string, int> sizeCount in AllsizestitleCount) {
                    if (sizeCount.Value == LongPressSelectedCount) {
                        // A size entry's Key is the size title itself, which
                        // OnLongPressMenuChanged passes to AddAllToBasket.
                        BasketSizeList.Add(new MenuList() { Key = sizeCount.Key, Picture = "basket96g.png", Description = sizeCount.Key });
                    }
                }
                LongPressMenuLayer.IsVisible = true;
                LongPressactivityIndicator.IsVisible = false;
            } else {
                LongPressMenuLayer.IsVisible = false;
                LongPressactivityIndicator.IsVisible = false;
            }
        }

        /// <summary>
        /// Removes the selected items from the grid only, then clears the selection state.
        /// </summary>
        protected void RemoveSelectedFromList() {
            IEnumerable<SearchShopItem> Lsitems = SearchShopItemList.Items.Where(x => x.NotifyR.LongPressCount > 0);
            // The Where query is lazy, so the items are copied out first; removing from Items
            // while enumerating that query would fail.
            List<SearchShopItem> toRemove = new List<SearchShopItem>();
            foreach (SearchShopItem item in Lsitems) {
                toRemove.Add(item);
            }
            foreach (SearchShopItem rm in toRemove) {
                SearchShopItemList.Items.Remove(rm);
            }
            ShowHideLongPressMenuLayer("remove");
        }

        /// <summary>
        /// Runs the chosen long-press menu action on the selected items.
        /// </summary>
        protected async void OnLongPressMenuChanged(object sender, SelectionChangedEventArgs e) {
            // Setting SelectedItem to null at the end raises this event again; this check makes
            // that second call do nothing.
            if (((CollectionView)sender).SelectedItem != null) {
                string SelectedKey = (e.CurrentSelection.FirstOrDefault() as MenuList)?.Key;
                if (!string.IsNullOrEmpty(SelectedKey)) {
                    SharingFunc SFunc = new SharingFunc();
                    await Task.Delay(100);
                    // Items are taken in the order they were picked, so the media lists and share
                    // text follow that order; the query is evaluated again each time it is
                    // enumerated.
                    IOrderedEnumerable<SearchShopItem> allselectedItem = SearchShopItemList.Items.Where(x => x.NotifyR.LongPressCount > 0).OrderBy(o => o.NotifyR.LongPressCount);
                    List<List<string>> imagepathsList = new List<List<string>>();
                    foreach (SearchShopItem slchild in allselectedItem) {
                        // One list per item, always starting with its main picture; the settings
                        // below add its other pictures and videos.
                        List<string> PictureList = new List<string> {
                            slchild.Picture
                        };
                        // OtherPicA is left out when SwitchNoSaveChart is on.
                        if (!Lg.GetSettingsBool("SwitchNoSaveChart")) {
                            if (!string.IsNullOrEmpty(slchild.OtherPicA)) {
                                PictureList.Add(slchild.OtherPicA);
                            }
                        }
                        // OtherPicB to OtherPicD are left out when SwitchNoSaveBazshodeh is on;
                        // empty paths are always skipped.
                        if (!Lg.GetSettingsBool("SwitchNoSaveBazshodeh")) {
                            if (!string.IsNullOrEmpty(slchild.OtherPicB)) {
                                PictureList.Add(slchild.OtherPicB);
                            }
                            if (!string.IsNullOrEmpty(slchild.OtherPicC)) {
                                PictureList.Add(slchild.OtherPicC);
                            }
                            if (!string.IsNullOrEmpty(slchild.OtherPicD)) {
                                PictureList.Add(slchild.OtherPicD);
                            }
                        }
                        // SettingsPage stores SwitchNoSaveClip negated: true saves the clips.
                        if (Lg.GetSettingsBool("SwitchNoSaveClip")) {
                            if (!string.IsNullOrEmpty(slchild.Video)) {
                                PictureList.Add(slchild.Video);
                            }
                            if (!string.IsNullOrEmpty(slchild.Video2)) {
                                PictureList.Add(slchild.Video2);
                            }
                        }
                        imagepathsList.Add(PictureList);
                    }
                    // The shared caption is built from the same ordered selection.
                    string GroupPostText = SFunc.CreateGroupShareText(allselectedItem);
                    // The three sharing actions differ only in the last argument to
                    // SendToSocialNetwork and show the spinner while it runs.
                    switch (SelectedKey) {
                        case "PostInistagram":
                            LongPressactivityIndicator.IsVisible = true;
                            await SFunc.SendToSocialNetwork(imagepathsList, Application.Current.Resources["AppNameEN"] as string, "ShareTo", GroupPostText, 5);
                            LongPressactivityIndicator.IsVisible = false;
                            break;
                        case "StoreInistagram":
                            LongPressactivityIndicator.IsVisible = true;
                            await SFunc.SendToSocialNetwork(imagepathsList, Application.Current.Resources["AppNameEN"] as string, "ShareTo", GroupPostText, 2);
                            LongPressactivityIndicator.IsVisible = false;
                            break;
                        case "ShareAll":
                            LongPressactivityIndicator.IsVisible = true;
                            await SFunc.SendToSocialNetwork(imagepathsList, Application.Current.Resources["AppNameEN"] as string, "ShareTo", GroupPostText, 0);
                            LongPressactivityIndicator.IsVisible = false;
                            break;
                        // Any Key that is not one of the four fixed actions is a size title built
                        // in ShowHideLongPressMenuLayer.
                        case "RemoveFromList":
                            RemoveSelectedFromList();
                            break;
                        default:
                            AddAllToBasket(SelectedKey);
                            break;
                    }
                }
                ((CollectionView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// For each selected item, puts its first size with the given title and Invoice above 0
        /// into the shared basket with a count of at least 1.
        /// </summary>
        protected void AddAllToBasket(string sizeSt) {
            if (LongPressSelectedCount > 0 && !string.IsNullOrEmpty(sizeSt)) {
                IOrderedEnumerable<SearchShopItem> allselectedItem = SearchShopItemList.Items.Where(x => x.NotifyR.LongPressCount > 0).OrderBy(o => o.NotifyR.LongPressCount);
                foreach (SearchShopItem LPM in allselectedItem) {
                    foreach (SearchShopSizeList sssl in LPM.SizesLists) {
                        if (sssl.Invoice > 0) {
                            if (sssl.SizeTitle == sizeSt) {
                                // Matches existing basket rows by SPID, so an item already in the
                                // basket is reused rather than added twice.
                                BasketItem SSLInBasket = MainPageInto.BasketItems.FirstOrDefault(x => x.SPID == sssl.SPID);
                                if (SSLInBasket != null) {
                                    LPM.NotifyR.BasketCount = SSLInBasket.BasketCount;
                                } else {
                                    // A new row starts at a count of 0 and an UpdatedInvoice of
                                    // -1, and takes its code, title, picture and price from the
                                    // item.
                                    SSLInBasket = new BasketItem {
                                        PPID = sssl.PPID,
                                        SPID = sssl.SPID,
                                        BasketCount = 0,
                                        Invoice = sssl.Invoice,
                                        Code = LPM.Code,
                                        Title = LPM.Title,
                                        PictureSmall = LPM.PictureSmall,
                                        SizeTitle = sssl.SizeTitle,
                                        Price = LPM.Price,
                                        BackColor = "#FFFFFF",
                                        UpdatedInvoice = -1
                                    };
                                    MainPageInto.BasketItems.Add(SSLInBasket);
                                    LPM.NotifyR.BasketCount = 0;
                                }
                                LPM.CurrentSizeSelected = sssl;
                                LPM.NotifyR.IsShowAddToBasket = true;
                                // Raises the count only when it is 0: a new row becomes 1 and an
                                // existing count such as 3 stays 3.
                                SSLInBasket.BasketCount = Math.Max(SSLInBasket.BasketCount, 1);
                                LPM.NotifyR.BasketCount = SSLInBasket.BasketCount;
                                // Stops after the first matching size of this item, so each item
                                // adds at most one row.
                                break;
                            }
                        }
                    }
                }
                // Tells listeners to reload the basket, then opens the basket menu through
                // MainPageInto.
                MessagingCenter.Send<MainPageContent>(this, "RefreshBasket");
                MainPageInto.ShowBasketMenu();
            }
        }

        /// <summary>
        /// Handles a tap on a pinned message: records its dismissal, then runs its search or opens
        /// its linked page, and hides the message.
        /// </summary>
        private async void PinnedMsgTapGestureRecognizer_Tapped(object sender, EventArgs e) {
            Grid pinnedMsgGrid = (Grid)sender;
            if (pinnedMsgGrid.GestureRecognizers.Count > 0) {
                TapGestureRecognizer gesture = (TapGestureRecognizer)pinnedMsgGrid.GestureRecognizers[0];
                // The message comes from the first gesture recognizer's binding context, which is
                // the PinnedMsg bound to that grid.
                PinnedMsg PMsg = (PinnedMsg)gesture.BindingContext;
                // Mode 1 hides the message for good ("off"); any other mode hides it until the
                // date changes, matching the filter in the constructor.
                if (PMsg.Mode == 1) {
                    Lg.SetSettings("PinnedMsg" + PMsg.MsgID.ToString(), "off");
                } else {
                    Lg.SetSettings("PinnedMsg" + PMsg.MsgID.ToString(), Lg.TodayDate(""));
                }
                // A search query takes priority over a link; the search uses GoToSearch's fast
                // path.
                if (!string.IsNullOrEmpty(PMsg.SearchQ)) {
                    GoToSearch(PMsg.SearchQ);
                } else if (!string.IsNullOrEmpty(PMsg.Link)) {
                    // "ClubPage" is mapped to AddPageContent before the type lookup.
                    if (PMsg.Link == "ClubPage") {
                        PMsg.Link = "AddPageContent";
                    }
                    // The link is looked up as a type name in this page's assembly; if no type is
                    // found, nothing opens and the message is still hidden.
                    Type TargetType = TypeHelper.GetTypeByString(PMsg.Link, GetType().GetTypeInfo().Assembly);
                    if (TargetType != null) {
                        // The target must have a parameterless constructor and be a Page, or
                        // creating or casting it throws.
                        Page page = (Page)Activator.CreateInstance(TargetType);
                        await Task.Delay(100);
                        await Navigation.PushModalAsync(page, false);
                    }
                }
                pinnedMsgGrid.IsVisible = false;
            }
        }
    }
}
