/*
 * Builds a modal product detail page whose item list is a CollectionView created in code, giving
 * each product in the shared SearchShopItemList.Items a header, a picture/video carousel, details,
 * a size picker and basket controls. The constructor starts LoadMainViewContentAsync on a
 * background task, which builds the item template and adds the list to BodyContent on the main
 * thread, then scrolls to the product passed in. Size taps and the plus/minus frames share the
 * basket kept in MainPageInto.BasketItems. A size tap finds or creates the basket entry by SPID
 * and records the size as CurrentSizeSelected, and OnAddOrSubBasket then changes that entry's
 * count within a cap. MenuSelecteditem is shared state: it is both the scroll target and the
 * product acted on by the share popup, and several paths reset it to null.
 */
using Xamarin.Essentials;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using FFImageLoading.Forms;
using System.ComponentModel;
using TorriTec.Converter;

namespace TorriTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShopDetailPage : ContentPage
    {
        /// <summary>
        /// Chooses the carousel cell for a slide by its Type: 0 gets ImageTemplate and any other
        /// value gets VideoTemplate. The item is cast directly to Models.SliderItem, so every entry
        /// in the bound PicList must be of that type or template selection throws.
        /// </summary>
        public class SlideDataTemplateSelector : DataTemplateSelector
        {
            public DataTemplate ImageTemplate { get; set; }
            public DataTemplate VideoTemplate { get; set; }
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                return ((Models.SliderItem)item).Type == 0 ? ImageTemplate : VideoTemplate;
            }
        }
        /// <summary>
        /// One LgC instance serves the whole page, both for embedded image lookups in the template
        /// and for the boolean settings read by the basket and share handlers.
        /// </summary>
        private readonly LgC Lg = new LgC();
        /// <summary>
        /// Holds the product the list should scroll to, and later the product whose share popup is
        /// open. The constructor and PopMenuSeDotOnClicked set it. The pinch handler, the popup
        /// dismiss paths, the back button and the end of OnpopupListSelectionChanged clear it.
        /// </summary>
        Models.SearchShopItem MenuSelecteditem = null;
        /// <summary>
        /// Stays null until LoadMainViewContentAsync has built the list on its background task,
        /// which is why OnAppearing checks it before scrolling.
        /// </summary>
        CollectionView collectionView = null;
        /// <summary>
        /// item is optional; when given, it becomes the initial scroll target once the list exists.
        /// BindingContext is the page itself, so XAML bindings resolve against members of this
        /// class.
        /// </summary>
        public ShopDetailPage(Models.SearchShopItem item = null)
        {
            InitializeComponent();
            BindingContext = this;
            MenuSelecteditem = item;
            PageTitle.Text = "برگشت";
            // The list is built inside Task.Run rather than in the constructor.
            // LoadMainViewContentAsync returns an already completed task and marshals only the
            // final insertion into BodyContent onto the main thread.
            Task.Run(async () =>
            {
                await LoadMainViewContentAsync();
            });
        }
        /// <summary>
        /// Creates the product CollectionView, its per-item template and the loading footer, binds
        /// it to SearchShopItemList.Items, hooks paging, and finally adds it to BodyContent and
        /// scrolls to MenuSelecteditem. All of this runs synchronously, and the returned task is
        /// already complete.
        /// </summary>
        private Task<bool> LoadMainViewContentAsync()
        {
            // Actvity Indicator For Loding
            var IndicatorFooterLoading = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.LightGray,
                IsVisible = false,
                IsRunning = true
            };
            // Each product fills one full-width row of a single-column vertical grid. Selection is
            // off because every interaction goes through tap recognizers and buttons inside the
            // template, which read their item from a CommandParameter bound to the item itself.
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0, 46, 0, 0),
                ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical),
                ItemTemplate = new DataTemplate(() =>
                {

                    var MarkSpan = new Span
                    {
                        FontFamily = null,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Xamarin.Forms.Color.FromHex("#262626")
                    };
                    // The product's Mark goes through ToCaseConverter with parameter "Lower" and
                    // the "{0}." format, so in the header label it runs directly into the
                    // SiteNowww resource text held by SiteSpan.
                    MarkSpan.SetBinding(Span.TextProperty, new Binding("Mark", BindingMode.Default, new Converter.ToCaseConverter(),"Lower", "{0}."));
                    var SiteSpan = new Span
                    {
                        Text = Application.Current.Resources["SiteNowww"] as string,
                        FontFamily = null,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Xamarin.Forms.Color.FromHex("#262626")

                    };
                    var SiteLabel = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        FormattedText = new FormattedString
                        {
                            Spans = { MarkSpan, SiteSpan, }
                        }
                    };
                    // The header's menu button. It uses Clicked rather than a command, so its
                    // CommandParameter, bound to the whole item, serves only as storage that
                    // PopMenuSeDotOnClicked reads back.
                    var MenuSe = new ImageButton
                    {
                        Source = Lg.EmbededImage("sedot72.png"),
                        BackgroundColor = Color.FromHex("#ffffff"),
                        WidthRequest = 46,
                        HeightRequest = 46,
                        Padding = 11,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    
                    MenuSe.Clicked += PopMenuSeDotOnClicked;
                    MenuSe.SetBinding(ImageButton.CommandParameterProperty, ".");

                    // NewImg, ChargeImg and FestivalImg are 96-unit badges at the top end of the
                    // picture area, each shown only while its flag (IsNew, IsCharge, IsFestival)
                    // is true. They share one grid cell, so when several flags are true they are
                    // drawn over one another, with the last one added on top.
                    var NewImg = new Image()
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start
                    };
                    NewImg.Source = Lg.EmbededImage("new192.png");
                    NewImg.WidthRequest = 96;
                    NewImg.HeightRequest = 96;
                    NewImg.SetBinding(Image.IsVisibleProperty, "IsNew");
                    var ChargeImg = new Image()
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start
                    };
                    ChargeImg.Source = Lg.EmbededImage("charge192.png");
                    ChargeImg.WidthRequest = 96;
                    ChargeImg.HeightRequest = 96;
                    ChargeImg.SetBinding(Image.IsVisibleProperty, "IsCharge");
                    var FestivalImg = new Image()
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start
                    };
                    FestivalImg.Source = Lg.EmbededImage("festival192.png");
                    FestivalImg.WidthRequest = 96;
                    FestivalImg.HeightRequest = 96;
                    FestivalImg.SetBinding(Image.IsVisibleProperty, "IsFestival");
                    // Both slide templates size themselves to Width / 4 * 5 of the main page, a
                    // height of five quarters of the width (450 for a width of 360). This matches
                    // the PictureSlide grid, so the slides fill it exactly.
                    var pageTemplateSelector = new SlideDataTemplateSelector
                    {
                        ImageTemplate = new DataTemplate(() =>
                        {
                            // The image is downsampled to its view size in device-independent
                            // units and cached at every cache level, which keeps large product
                            // photos light. The placeholder comes from PictureLoading and the
                            // image itself from Picture.
                            var image = new CachedImage()
                            {
                                Aspect = Aspect.AspectFit,
                                HeightRequest = Application.Current.MainPage.Width / 4 * 5,
                                FadeAnimationForCachedImages = false,
                                FadeAnimationEnabled = false,
                                DownsampleToViewSize = true,
                                BitmapOptimizations = false,
                                DownsampleUseDipUnits = true,
                                CacheType = FFImageLoading.Cache.CacheType.All,
                                LoadingDelay = 1,
                            };
                            image.SetBinding(CachedImage.LoadingPlaceholderProperty, "PictureLoading");
                            image.SetBinding(CachedImage.SourceProperty, "Picture");
                            var pinchGesture = new PinchGestureRecognizer();
                            // Only the Started phase is handled, so each pinch opens the zoom page
                            // once instead of once per update. MenuSelecteditem is cleared first
                            // so that OnAppearing, which scrolls to it, does not move the list
                            // when this page appears again after the zoom page closes.
                            pinchGesture.PinchUpdated += async (sender, e) =>
                            {
                                if (e.Status != GestureStatus.Started) return;
                                MenuSelecteditem = null;
                                
                                // The zoom page receives this CachedImage's current Source, which
                                // is the bound Picture value as an ImageSource.
                                await Navigation.PushModalAsync(new TorriTec.Views.ImageZoomPage(image.Source), false);

                            };
                            image.GestureRecognizers.Add(pinchGesture);
                            return image;

                        }),
                        VideoTemplate = new DataTemplate(() =>
                        {
                            var VideoWebView = new FullScreenEnabledWebView
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                BackgroundColor = Color.Black,
                                HeightRequest = Application.Current.MainPage.Width / 4 * 5
                            };
                            // Video slides play in a FullScreenEnabledWebView on a black
                            // background. Its Source is produced from the Picture field by
                            // WebViewVideoConverter, which receives the attribute string "controls
                            // autoplay loop muted" as its parameter; the Grid wrapper is the
                            // template's root view.
                            VideoWebView.SetBinding(WebView.SourceProperty, new Binding("Picture",BindingMode.Default, new Converter.WebViewVideoConverter(), "controls autoplay loop muted"));
                            var VideoGrid= new Grid
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Children =
                                {
                                    VideoWebView
                                }
                            };
                            return VideoGrid;
                        })
                    };
                    IndicatorView indicatorView;
                    // Swipes snap exactly one slide at a time, centred, with no gap. The
                    // IndicatorView is assigned to the local indicatorView in the same expression
                    // so it can also be added to PictureSlide. The carousel only links to its
                    // indicator and does not place it on screen, and at most 6 dots are shown.
                    var SlideView = new CarouselView()
                    {
                        ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
                        {
                            SnapPointsAlignment = SnapPointsAlignment.Center,
                            SnapPointsType = SnapPointsType.MandatorySingle,
                            ItemSpacing = 0
                        },
                        ItemTemplate =  pageTemplateSelector,
                        IndicatorView = indicatorView = new IndicatorView()
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.End,
                            IndicatorColor = Color.DarkGray,
                            SelectedIndicatorColor = Xamarin.Forms.Color.FromHex("#009bff"),
                            IndicatorSize = 6,
                            MaximumVisible = 6,
                            Margin = new Thickness(0, 0, 0, 5)
                        }
                    };
                    SlideView.SetBinding(ItemsView.ItemsSourceProperty, "PicList");
                    // LoadingImg is the first child of PictureSlide, so it is drawn beneath the
                    // carousel in the same cell.
                    var LoadingImg = new Image()
                    {
                        Source = Lg.EmbededImage("loading.gif"),
                        WidthRequest = 128,
                        HeightRequest = 128,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                    };
                    // Stacks the loader, carousel, dots and the three badges in one cell; later
                    // children are drawn above earlier ones, so the badges stay over the slides.
                    // Its height uses the same five-to-four rule as the slide templates.
                    var PictureSlide = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = Application.Current.MainPage.Width / 4 * 5,
                        Margin = new Thickness(0, 0, 0, 5),
                        Children =
                        {
                            LoadingImg,
                            SlideView,
                            indicatorView,
                            NewImg,
                            ChargeImg,
                            FestivalImg
                        }
                    };
                    var TitleTopLabel = new Label
                    {
                        BackgroundColor = Color.FromHex("#ffe617"),
                        FontSize = 12,
                        Padding = 2,

                    };
                    // The format string has no {0}, so the label shows the fixed hint text rather
                    // than Title's value.
                    TitleTopLabel.SetBinding(Label.TextProperty, "Title", BindingMode.Default, null, "👇 برای مشاهده رنگ یا طرحهای دیگر روی عنوان بزنید");
                    var TitleLabel = new Label();
                    TitleLabel.SetBinding(Label.TextProperty, "Title", BindingMode.Default, null, "{0}  🔍");
                    var TitleLabelTap = new TapGestureRecognizer();

                    // Turns the displayed title back into a search term: the "  🔍" suffix added by
                    // the format is removed and the remaining spaces become hyphens, so "Red Shirt
                    // 🔍" becomes "Red-Shirt". The term is sent from this page as GoToSearch, and
                    // then the page closes.
                    TitleLabelTap.Tapped += async (object sender, EventArgs e) =>
                    {

                        var ctext = (Label)sender;
                        MessagingCenter.Send<ShopDetailPage, string>(this, "GoToSearch", ctext.Text.Replace("  🔍", "").Replace(" ","-"));
                        await Navigation.PopModalAsync(false);
                    };
                    TitleLabel.GestureRecognizers.Add(TitleLabelTap);
                    var MainGrid = new Grid
                    {
                        RowDefinitions = {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star), },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star), },
                        },
                    };
                    var CodeSpan = new Span { FontSize = 12 };
                    // CodeSpan and GroupSpanMain join into one label: the Code in its captioned
                    // format, followed by the Mark in parentheses.
                    CodeSpan.SetBinding(Span.TextProperty, "Code", BindingMode.Default, null, "کد محصول : {0}");
                    var GroupSpanMain = new Span { FontSize = 12 };
                    GroupSpanMain.SetBinding(Span.TextProperty, "Mark", BindingMode.Default, null, " ({0})");
                    var CodeLabel = new Label()
                    {
                        VerticalOptions = LayoutOptions.Start,
                        FormattedText = new FormattedString
                        {
                            Spans = { CodeSpan, GroupSpanMain }
                        }
                    };
                    var ColorLabel = new Label()
                    {

                        VerticalOptions = LayoutOptions.Start,
                        FontSize = 12
                    };
                    ColorLabel.SetBinding(Label.TextProperty, "Color", BindingMode.Default, null, "رنگ : {0}");
                    var ColorImage = new Frame
                    {
                        VerticalOptions = LayoutOptions.Center,
                        BorderColor = Color.Black,
                        Margin = new Thickness(10, 0, 10, 0),
                        HasShadow = false,
                        WidthRequest = 12,
                        HeightRequest =12
                    };
                    // The 12-unit square Frame takes the item's ColorRGB as its background, giving
                    // a colour swatch beside the caption.
                    ColorImage.SetBinding(Frame.BackgroundColorProperty, "ColorRGB", BindingMode.Default);
                    var ColorStack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Start,
                        Children = { ColorLabel ,ColorImage}
                    };
                    var ColorTap = new TapGestureRecognizer();
                    // Reads the caption from ColorStack.Children[0], so ColorLabel must stay the
                    // first child of the stack. The text sent as GoToSearch is the full formatted
                    // caption with its prefix, not Color alone, and the page then closes.
                    ColorTap.Tapped += async (object sender, EventArgs e) => {

                        var ctext = (Label)ColorStack.Children[0];
                        MessagingCenter.Send<ShopDetailPage, string>(this, "GoToSearch", ctext.Text);
                        await Navigation.PopModalAsync(false);
                    };
                    ColorStack.GestureRecognizers.Add(ColorTap);
                    // A fixed heading with a smaller grey request to choose a size; nothing in it
                    // is bound.
                    var SizeTitle = new Label
                    {
                        VerticalOptions = LayoutOptions.Start,
                        FormattedText = new FormattedString
                        {
                            Spans = {
                            new Span { Text = "سایزبندی : ", FontSize = 12 },
                            new Span { Text = "(لطفاً انتخاب نمائید)",FontSize = 10, TextColor = Color.Gray}
                        }
                        }
                    };
                    // SalePrice is shown in red and struck through, with the currency word struck
                    // the same way. It goes through LgConverter with parameter "ToPol", the same
                    // conversion used by the main price further down.
                    var PriceSpan = new Span { FontSize = 12,TextColor = Color.Red,TextDecorations = TextDecorations.Strikethrough};
                    PriceSpan.SetBinding(Span.TextProperty, new Binding("SalePrice", BindingMode.Default, new Converter.LgConverter(),"ToPol"));
                    var PriceLabel = new Label()
                    {
                        VerticalOptions = LayoutOptions.Start,
                        FormattedText = new FormattedString
                        {
                            Spans = {
                            new Span { Text = "قیمت : ", FontSize = 12 },
                            PriceSpan,
                            new Span { Text = " تومان",FontSize = 12, TextColor = Color.Red,TextDecorations = TextDecorations.Strikethrough},
                        }
                        }
                    };
                    // The size strip runs left to right even though its enclosing details section
                    // is right to left. One VSize cell is created for each entry of SizesLists.
                    var Sizes = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        FlowDirection = FlowDirection.LeftToRight,
                    };
                    Sizes.SetBinding(BindableLayout.ItemsSourceProperty, "SizesLists");
                    BindableLayout.SetItemTemplate(Sizes, new DataTemplate(() =>
                    {
                        var LSize = new Label
                        {
                            VerticalOptions = LayoutOptions.Center,
                            FlowDirection = FlowDirection.LeftToRight,
                            FontFamily = null,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Color.FromHex("#262626"),
                            LineBreakMode = LineBreakMode.NoWrap
                        };
                        LSize.SetBinding(Label.TextProperty, "SizeTitle");
                        // Out-of-stock sizes (Stock false) get grey, struck-through text. The tap
                        // handler below also ignores them, so those cells are display only.
                        LSize.Triggers.Add(new DataTrigger(typeof(Label))
                        {
                            Binding = new Binding("Stock", BindingMode.Default),
                            Value = false,
                            Setters =
                                {
                                       new Setter
                                           {
                                                   Property =Label.TextColorProperty,Value="#cccccc",
                                                   
                                           },
                                       new Setter
                                           {
                                                   Property =Label.TextDecorationsProperty,Value=TextDecorations.Strikethrough,
                                                   
                                           }
                                }
                        });
                        // The two Selected triggers give white text on the dark selected frame and
                        // black text otherwise.
                        LSize.Triggers.Add(new DataTrigger(typeof(Label))
                        {
                            Binding = new Binding("Selected", BindingMode.Default),
                            Value = true,
                            Setters =
                                {
                                    new Setter
                                    {
                                        Property = Label.TextColorProperty,Value="#ffffff"
                                    }
                                }
                        });
                        LSize.Triggers.Add(new DataTrigger(typeof(Label))
                        {
                            Binding = new Binding("Selected", BindingMode.Default),
                            Value = false,
                            Setters =
                                {
                                    new Setter
                                    {
                                        Property = Label.TextColorProperty,Value="#000000"
                                    }
                                }
                        });
                        var FSize = new Frame
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HasShadow = false,
                            CornerRadius=3,
                            BorderColor= Color.FromHex("#9c9c9c"),
                            BackgroundColor= Color.FromHex("#ffffff"),
                            Padding = 5,
                            HeightRequest=24,
                            Content = LSize
                        };
                        // The frame background follows the same flags: dark when selected, white
                        // when not, and grey when out of stock.
                        FSize.Triggers.Add(new DataTrigger(typeof(Frame))
                        {
                            Binding = new Binding("Selected", BindingMode.Default),
                            Value = true,
                            Setters =
                                {
                                       new Setter
                                           {
                                                   Property =Frame.BackgroundColorProperty,Value="#262626",
                                                   
                                           }
                                }
                        });
                        FSize.Triggers.Add(new DataTrigger(typeof(Frame))
                        {
                            Binding = new Binding("Selected", BindingMode.Default),
                            Value = false,
                            Setters =
                                {
                                       new Setter
                                           {
                                                   Property =Frame.BackgroundColorProperty,Value="#ffffff",
                                                   
                                           }
                                }
                        });
                        FSize.Triggers.Add(new DataTrigger(typeof(Frame))
                        {
                            Binding = new Binding("Stock", BindingMode.Default),
                            Value = false,
                            Setters =
                                {
                                       new Setter
                                           {
                                                   Property =Frame.BackgroundColorProperty,Value="#afafaf",
                                                   
                                           }
                                }
                        });
                        var LInvoice = new Label
                        {
                            HorizontalTextAlignment = TextAlignment.Center
                        };
                        // Invoice goes through ToShowInvoiceConverter with parameter "5" and
                        // appears under the size box, in the cell's second row.
                        LInvoice.SetBinding(Label.TextProperty, new Binding("Invoice", BindingMode.Default, new Converter.ToShowInvoiceConverter(), "5"));
                        var VSize = new Grid
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Padding = 5,
                            RowDefinitions = {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star), },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star), }
                        }
                        };
                        // Handles a size tap. The size item is read back from the grid's first
                        // recognizer, whose CommandParameter is bound to the SearchShopSizeList
                        // entry. The owning product is found in SearchShopItemList.Items by a PID
                        // equal to the size's PPID.
                        var VSizeTap = new TapGestureRecognizer();
                        VSizeTap.Tapped += (sender, e) =>
                        {
                            var LayerSizeGrid = (Grid)sender;
                            if (LayerSizeGrid.GestureRecognizers.Count > 0)
                            {
                                var gesture = (TapGestureRecognizer)LayerSizeGrid.GestureRecognizers[0];
                                var SelectedSizeItem = (Models.SearchShopSizeList)gesture.CommandParameter;
                                if (SelectedSizeItem.Stock)
                                {
                                    // NowSelect is captured before every size of the product is
                                    // cleared, so the toggle works on the old state. Tapping an
                                    // unselected size selects only that size; tapping the selected
                                    // one leaves none selected.
                                    var NowSelect = SelectedSizeItem.Selected;
                                    var ParentItem = SearchShopItemList.Items.FirstOrDefault(x => x.PID == SelectedSizeItem.PPID);
                                    foreach (var item in ParentItem.SizesLists)
                                    {
                                        item.Selected = false;
                                    }
                                    SelectedSizeItem.Selected = !NowSelect;
                                    // On selection, the basket entry is looked up by SPID. An
                                    // existing entry supplies its count to the display. Otherwise
                                    // a new entry with BasketCount 0 and UpdatedInvoice -1 is
                                    // added to MainPageInto.BasketItems, because OnAddOrSubBasket
                                    // only changes the counts of entries that already exist.
                                    if (!NowSelect)
                                    {
                                        var BasKetItem = MainPageInto.BasketItems.FirstOrDefault(x => x.SPID == SelectedSizeItem.SPID);
                                        if (BasKetItem != null)
                                        {
                                            ParentItem.NotifyR.BasketCount = BasKetItem.BasketCount;
                                        }
                                        else
                                        {
                                            BasKetItem = new Models.BasketItem()
                                            {
                                                PPID = SelectedSizeItem.PPID,
                                                SPID = SelectedSizeItem.SPID,
                                                BasketCount = 0,
                                                Invoice = SelectedSizeItem.Invoice,
                                                Code = ParentItem.Code,
                                                Title = ParentItem.Title,
                                                PictureSmall = ParentItem.PictureSmall,
                                                SizeTitle = SelectedSizeItem.SizeTitle,
                                                Price = ParentItem.Price,
                                                BackColor = "#FFFFFF",
                                                UpdatedInvoice = -1
                                            };
                                            MainPageInto.BasketItems.Add(BasKetItem);
                                            ParentItem.NotifyR.BasketCount = 0;
                                        }
                                        // CurrentSizeSelected is what OnAddOrSubBasket uses to
                                        // find the basket entry. IsShowAddToBasket shows the
                                        // basket buttons and, through the negating converter,
                                        // hides the choose-a-size note.
                                        ParentItem.CurrentSizeSelected = SelectedSizeItem;
                                        ParentItem.NotifyR.IsShowAddToBasket = true;
                                        // With SwitchAddToBasketFast, one unit is added at once
                                        // under the same cap as OnAddOrSubBasket: the new count
                                        // must not exceed the smaller of 12 and the size's
                                        // Invoice. With Invoice 3 and count 3, a new count of 4 is
                                        // refused without a message. With Invoice 20 and count 12,
                                        // 13 is refused and a toast is shown because Invoice
                                        // exceeds 12.
                                        if (Lg.GetSettingsBool("SwitchAddToBasketFast"))
                                        {
                                            if (((BasKetItem.BasketCount + 1) >= 0) && ((BasKetItem.BasketCount + 1) <= Math.Min(12, ParentItem.CurrentSizeSelected.Invoice)))
                                            {
                                                BasKetItem.BasketCount += 1;
                                                ParentItem.NotifyR.BasketCount = BasKetItem.BasketCount;
                                                MessagingCenter.Send(this, "RefreshBasket");
                                                if (Lg.GetSettingsBool("SwitchAddToBasketGo"))
                                                {
                                                    MainPageInto.ShowBasketMenu();
                                                    // This handler is not async, so closing the page is
                                                    // queued on the main thread after the basket menu is
                                                    // shown.
                                                    Device.BeginInvokeOnMainThread(async () =>
                                                    {
                                                        await Navigation.PopModalAsync(false);

                                                    });
                                                }
                                            }
                                            else if (ParentItem.CurrentSizeSelected.Invoice > 12)
                                            {
                                                DependencyService.Get<IToast>().Show("برای خریدهای تعداد بالا با پشتیبانی تماس بگیرید");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Deselecting hides the basket buttons and the
                                        // BasketBallon. The basket entry and its count stay in
                                        // MainPageInto.BasketItems.
                                        ParentItem.NotifyR.IsShowAddToBasket = false;
                                        BasketBallon.IsVisible = false;
                                    }
                                }

                            }
                        };
                        // Binds the size entry itself as the parameter the handler reads back. The
                        // frame takes row 0 of the cell and the invoice label row 1.
                        VSizeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                        VSize.GestureRecognizers.Add(VSizeTap);
                        VSize.Children.Add(FSize, 0, 0);
                        VSize.Children.Add(LInvoice, 0, 1);
                        return VSize;
                    }));
                    var NoteRequiredSizeLabel = new Label()
                    {
                        Text = "👉 برای سفارش این محصول\nلطفاً سایز مورد نظر را انتخاب نمائید",
                        TextColor = Color.FromHex("#34a853"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize= 10
                        
                    };
                    // Shown only while IsShowAddToBasket is false, the opposite of BasketButtons,
                    // so exactly one of the two is visible.
                    NoteRequiredSizeLabel.SetBinding(Label.IsVisibleProperty, "NotifyR.IsShowAddToBasket", BindingMode.Default, new Converter.NegateBooleanConverter());
                    var LabelPrice = new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 20,
                        TextColor = Color.Green,
                    };
                    // The main price: Price goes through LgConverter with "ToPol" and is then
                    // formatted with the currency word.
                    LabelPrice.SetBinding(Label.TextProperty, new Binding("Price", BindingMode.Default, new Converter.LgConverter(), "ToPol", "{0} تومان"));
                    // The first add button. AddToBascketStack and BasketList both take their
                    // visibility from NotifyR.BasketCount through CountToBooleanConverter, the
                    // first with parameter "N" and the second without. Which of the two appears
                    // therefore depends on the count and on that parameter.
                    var AddToBascket = new Frame
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions= LayoutOptions.FillAndExpand,
                        BackgroundColor= Color.FromHex("#34a853"),
                        BorderColor= Color.FromHex("#34a853"),
                        CornerRadius= 5,
                        Padding = 5,
                        HeightRequest=24,
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Spacing = 5,
                            Children = {
                                new Image()
                                {
                                    Source = Lg.EmbededImage("addtocard96.png"),
                                    WidthRequest =24,
                                    HeightRequest=24,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center
                                },
                                new Label
                                {
                                    Text = "افزودن به سبد خرید",
                                    TextColor = Xamarin.Forms.Color.White,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    LineBreakMode = LineBreakMode.NoWrap
                                },
                            }
                        }
                    };
                    // All four basket frames bind their item as CommandParameter and delegate to
                    // OnAddOrSubBasket, which reads the parameter from the frame's first
                    // recognizer. This recognizer must therefore stay first on its frame.
                    var OnAddToBascket = new TapGestureRecognizer();
                    OnAddToBascket.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    OnAddToBascket.Tapped += async (object sender, EventArgs e) => {
                        await OnAddOrSubBasket(sender, +1);
                    };
                    AddToBascket.GestureRecognizers.Add(OnAddToBascket);
                    var AddToBascketStack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    AddToBascketStack.Children.Add(AddToBascket);
                    AddToBascketStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotifyR.BasketCount", BindingMode.Default, new CountToBooleanConverter(), "N"));
                    var AddToBascketInFrame = new Frame
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Xamarin.Forms.Color.FromHex("#34a853"),
                        BorderColor= Color.FromHex("#34a853"),
                        CornerRadius = 5,
                        Padding=5,
                        WidthRequest=24,
                        HeightRequest=24,
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Spacing=5,
                            Children = {
                                new Image()
                                {
                                    Source = Lg.EmbededImage("plusw96.png"),
                                    WidthRequest =24,
                                    HeightRequest=24,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center
                                }
                            }
                        }
                    };
                    var OnAddToBascketInFrame = new TapGestureRecognizer();
                    OnAddToBascketInFrame.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    OnAddToBascketInFrame.Tapped += async (object sender, EventArgs e) => {
                        await OnAddOrSubBasket(sender, +1);
                    };
                    AddToBascketInFrame.GestureRecognizers.Add(OnAddToBascketInFrame);
                    var CountLabel = new Label
                    {
                        TextColor = Color.Black,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.NoWrap
                    };
                    // Shows the count with a unit word. Tapping the count frame also adds one,
                    // just like the plus frame.
                    CountLabel.SetBinding(Label.TextProperty, "NotifyR.BasketCount", stringFormat:"{0} عدد");
                    var CountInFrame = new Frame
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Xamarin.Forms.Color.White,
                        BorderColor = Color.White,
                        CornerRadius = 5,
                        Margin=new Thickness(5,0,5,0),
                        Padding = 5,
                        WidthRequest = 80,
                        HeightRequest = 24,
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Spacing = 5,
                            Children = {
                                            CountLabel
                                       }
                        }
                    };
                    var OnCountInFrame = new TapGestureRecognizer();
                    OnCountInFrame.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    OnCountInFrame.Tapped += async (object sender, EventArgs e) => {
                        await OnAddOrSubBasket(sender, +1);
                    };
                    CountInFrame.GestureRecognizers.Add(OnCountInFrame);
                    var SubFromBasket = new Frame
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("#ea4235"),
                        BorderColor = Color.FromHex("#ea4235"),
                        CornerRadius = 5,
                        Padding = 5,
                        WidthRequest = 24,
                        HeightRequest = 24,
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Spacing = 5,
                            Children = {
                                new Image()
                                {
                                    Source = Lg.EmbededImage("minesw96.png"),
                                    WidthRequest =24,
                                    HeightRequest=24,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center
                                }
                            }
                        }
                    };
                    var OnSubFromBasket = new TapGestureRecognizer();
                    OnSubFromBasket.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    // The red frame is the only control that passes -1.
                    OnSubFromBasket.Tapped += async (object sender, EventArgs e) => {
                        await OnAddOrSubBasket(sender, -1);
                    };
                    SubFromBasket.GestureRecognizers.Add(OnSubFromBasket);
                    var BasketList = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            AddToBascketInFrame,
                            CountInFrame,
                            SubFromBasket
                        }
                    };
                    BasketList.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotifyR.BasketCount", BindingMode.Default, new Converter.CountToBooleanConverter()));
                    var BasketButtons = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                                       AddToBascketStack,
                                       BasketList
                                   }
                    };
                    // BasketButtons stays hidden until a size is selected.
                    BasketButtons.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotifyR.IsShowAddToBasket", BindingMode.Default));
                    var BasketSection = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children= {
                                       LabelPrice,
                                       NoteRequiredSizeLabel,
                                       BasketButtons
                                   }
                    };
                    // A double tap anywhere on the basket section copies the item's share text,
                    // built in mode 1, to the clipboard and confirms with a toast. The item comes
                    // from this recognizer, the only one on BasketSection.
                    var CopyTap = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 2
                    };
                    CopyTap.Tapped += async (sender, e) =>
                    {
                        var layer = (StackLayout)sender;
                        if (layer.GestureRecognizers.Count > 0)
                        {
                            var gesture = (TapGestureRecognizer)layer.GestureRecognizers[0];
                            var item = (Models.SearchShopItem)gesture.CommandParameter;
                            SharingFunc SFunc = new SharingFunc();
                            await Clipboard.SetTextAsync(SFunc.CreateShareText(item, 1));
                            DependencyService.Get<IToast>().Show("مشخصات به حافظه کپی گردید");
                        }
                    };
                    CopyTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    BasketSection.GestureRecognizers.Add(CopyTap);

                    MainGrid.Children.Add(CodeLabel, 0, 0);
                    MainGrid.Children.Add(ColorStack, 1, 0);
                    MainGrid.Children.Add(SizeTitle, 0, 1);
                    MainGrid.Children.Add(PriceLabel, 1, 1);
                    MainGrid.Children.Add(Sizes, 0, 2);
                    MainGrid.Children.Add(BasketSection, 1, 2);

                    // btMoreInfoComments, btMoreInfoHint and btMoreInfoFirstLine show only while
                    // IsShowMoreInfo is false, and btMoreInfoAll shows only while it is true.
                    // Toggling the flag therefore swaps the one-line summary, hint and feedback
                    // link for the full attribute text.
                    var btMoreInfoComments = new Label
                    {
                        Text = "📝 بازخوردها",
                        TextColor = Color.Black,
                        Padding = new Thickness(0, 0, 0, 10),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.End,
                        FontSize= 11
                    };
                    btMoreInfoComments.SetBinding(VisualElement.IsVisibleProperty, "NotifyR.IsShowMoreInfo", BindingMode.Default, new NegateBooleanConverter());
                    var btMoreInfoTap = new TapGestureRecognizer();
                    btMoreInfoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    // Dims the label for 100 ms as tap feedback, then opens CommentsPage for the
                    // item read from the label's own first recognizer. A null item opens nothing.
                    btMoreInfoTap.Tapped += async (sender, e) =>
                    {
                        var label = (Label)sender;
                        label.Opacity = 0.5;
                        await Task.Delay(100);
                        label.Opacity = 1;
                        if (label.GestureRecognizers.Count > 0)
                        {
                            var gesture = (TapGestureRecognizer)label.GestureRecognizers[0];
                            var goitem = (Models.SearchShopItem)gesture.CommandParameter;
                            if (goitem != null)
                            {
                                await Navigation.PushModalAsync(new TorriTec.Views.CommentsPage(goitem), false);
                            }
                        }
                    };
                    btMoreInfoComments.GestureRecognizers.Add(btMoreInfoTap);
                    var btMoreInfoAll = new Label
                    {
                        FontSize = 11,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    // The full attribute text comes from OtherAttr through
                    // OtherAttrFormatConverter with an empty parameter. The first-line label uses
                    // the same converter with "Satr1".
                    btMoreInfoAll.SetBinding(Label.TextProperty, new Binding("OtherAttr", BindingMode.Default, new TorriTec.Converter.OtherAttrFormatConverter(), ""));
                    btMoreInfoAll.SetBinding(VisualElement.IsVisibleProperty, "NotifyR.IsShowMoreInfo", BindingMode.Default);

                    var btMoreInfoHint = new Label
                    {
                        Text = " اطلاعات بیشتر...",
                        FontSize = 11,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        HeightRequest = 18,
                        TextColor = Color.Gray
                    };
                    btMoreInfoHint.SetBinding(VisualElement.IsVisibleProperty, "NotifyR.IsShowMoreInfo", BindingMode.Default, new NegateBooleanConverter());
                    var btMoreInfoFirstLine = new Label
                    {
                        FontSize = 11,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Start,
                        HeightRequest = 18,
                        TextColor = Color.Black
                    };
                    btMoreInfoFirstLine.SetBinding(VisualElement.IsVisibleProperty, "NotifyR.IsShowMoreInfo", BindingMode.Default, new NegateBooleanConverter());
                    // The first summary line is formatted with a trailing space so that it sits
                    // apart from the grey hint beside it.
                    btMoreInfoFirstLine.SetBinding(Label.TextProperty, new Binding("OtherAttr", BindingMode.Default, new TorriTec.Converter.OtherAttrFormatConverter(), "Satr1", "{0} "));

                    var btMoreInfoStack = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Start };
                    btMoreInfoStack.Children.Add(btMoreInfoFirstLine);
                    btMoreInfoStack.Children.Add(btMoreInfoHint);
                    btMoreInfoStack.Children.Add(btMoreInfoComments);
                    btMoreInfoStack.Children.Add(btMoreInfoAll);
                    // btMoreInfoStack carries two recognizers: this single tap at index 0 and the
                    // double-tap CopyInfoTap at index 1.
                    var MoreInfoTap = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1
                    };
                    // Flips IsShowMoreInfo on the item, which swaps the visible labels through the
                    // bindings above.
                    MoreInfoTap.Tapped += (sender, e) =>
                    {
                        var layer = (StackLayout)sender;
                        if (layer.GestureRecognizers.Count > 0)
                        {
                            var gesture = (TapGestureRecognizer)layer.GestureRecognizers[0];
                            var item = (Models.SearchShopItem)gesture.CommandParameter;
                            item.NotifyR.IsShowMoreInfo = !item.NotifyR.IsShowMoreInfo;
                        }
                    };
                    MoreInfoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    btMoreInfoStack.GestureRecognizers.Add(MoreInfoTap);
                    var CopyInfoTap = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 2
                    };
                    // Both stack handlers read GestureRecognizers[0], the single-tap recognizer,
                    // because only its CommandParameter is bound; CopyInfoTap never gets one.
                    // Moving CopyInfoTap ahead of MoreInfoTap would give these handlers a null
                    // item. The copy uses share-text mode 0, unlike mode 1 in the basket section.
                    CopyInfoTap.Tapped += async (sender, e) =>
                    {
                        var layer = (StackLayout)sender;
                        if (layer.GestureRecognizers.Count > 0)
                        {
                            var gesture = (TapGestureRecognizer)layer.GestureRecognizers[0];
                            var item = (Models.SearchShopItem)gesture.CommandParameter;
                            SharingFunc SFunc = new SharingFunc();
                            await Clipboard.SetTextAsync(SFunc.CreateShareText(item, 0));
                            DependencyService.Get<IToast>().Show("مشخصات کالا به حافظه کپی گردید");
                        }
                    };
                    btMoreInfoStack.GestureRecognizers.Add(CopyInfoTap);
                    // The item root holds a 50-unit header with the round framed icon, SiteLabel
                    // and MenuSe, then the slide section between 1-unit dividers, the
                    // right-to-left details section and a closing divider. PopMenuSeDotOnClicked
                    // climbs three parents from MenuSe, so the header must stay a direct child of
                    // this root.
                    return new StackLayout { 
                        HorizontalOptions= LayoutOptions.FillAndExpand,
                        Children = {
                        new StackLayout
                        {
                            HeightRequest=50,
                            HorizontalOptions= LayoutOptions.FillAndExpand,
                            BackgroundColor=Xamarin.Forms.Color.FromHex("#ffffff"),
                            Spacing=5,
                            Padding=new Thickness(5,0,2,0),
                            Orientation=StackOrientation.Horizontal,
                            Children =
                            {
                                new Frame
                                {
                                    // The nested frames have corner radii of half their size (16
                                    // for 32, 14 for 28), so they draw the icon inside two
                                    // concentric circles.
                                    Margin = 5,
                                    BorderColor = Color.Red,
                                    HasShadow = false,
                                    CornerRadius = 16,
                                    HeightRequest = 32,
                                    WidthRequest = 32,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalOptions=LayoutOptions.CenterAndExpand,
                                    Content = new Frame
                                    {
                                        BorderColor =  Color.FromHex("#6a716a"), 
                                        HasShadow = false,
                                        CornerRadius = 14,
                                        HeightRequest = 28,
                                        WidthRequest = 28,
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions=LayoutOptions.Center,
                                        Content = new CachedImage
                                        {
                                            Source = Lg.EmbededImage("softicon.png"),
                                            LoadingPlaceholder = Lg.EmbededImage("softicon.png"),
                                            Aspect = Aspect.AspectFit,
                                            HeightRequest = 32,
                                            WidthRequest = 32
                                        }
                                    }
                                },
                                SiteLabel,
                                MenuSe
                            }
                        },
                        new StackLayout
                        {
                            VerticalOptions=LayoutOptions.Start,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                            BackgroundColor=Xamarin.Forms.Color.FromHex("#ffffff"),
                            Children=
                            {
                                new BoxView
                                {
                                          HeightRequest=1,
                                          HorizontalOptions=LayoutOptions.FillAndExpand,
                                          BackgroundColor=Xamarin.Forms.Color.FromHex("#dbdbdb")
                                },
                                PictureSlide,
                                new BoxView
                                {
                                          HeightRequest=1,
                                          HorizontalOptions=LayoutOptions.FillAndExpand,
                                          BackgroundColor=Xamarin.Forms.Color.FromHex("#dbdbdb")
                                },
                            }
                        },
                        new StackLayout{
                                        VerticalOptions=LayoutOptions.End,
                                        FlowDirection=FlowDirection.RightToLeft,
                                        BackgroundColor=Xamarin.Forms.Color.FromHex("#ffffff"),
                                        Margin=new Thickness(0,0,0,10),
                                        Padding=10,
                                        Spacing=10,
                                        Children={
                                                    TitleTopLabel,
                                                    TitleLabel,
                                                    MainGrid,
                                                    btMoreInfoStack
                                                 }
                                       },
                        new BoxView
                        {
                            HeightRequest=1,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                            BackgroundColor=Xamarin.Forms.Color.FromHex("#dbdbdb")
                        },
                    }
                    };
                }),
                RemainingItemsThreshold = 3,
                Footer = new Grid() { HeightRequest = 60, Children = { IndicatorFooterLoading } }
            };
            

            // The source is the shared SearchShopItemList.Items, the same list the size handler
            // searches and AppearingList extends. With RemainingItemsThreshold at 3, the paging
            // event fires once three or fewer items remain beyond those shown. The handler finds
            // the loading indicator as the footer grid's first child.
            collectionView.ItemsSource = SearchShopItemList.Items;
            collectionView.RemainingItemsThresholdReached += OnCollectionViewRemainingItemsThresholdReached;
            // Adding the list to BodyContent and scrolling touch the UI, so both run on the main
            // thread. The scroll follows the insertion directly, so the page opens on the product
            // passed to the constructor.
            Device.BeginInvokeOnMainThread(() =>
            {
                BodyContent.Children.Add(collectionView);
                if (collectionView != null && MenuSelecteditem != null)
                {
                    collectionView.ScrollTo(MenuSelecteditem, position: ScrollToPosition.Start, animate: false);

                }
            });
            // The result is the constant true.
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Runs whenever the page appears, including after a pushed modal closes, and returns the
        /// list to MenuSelecteditem if one is still set. collectionView may still be null here if
        /// the build task has not finished.
        /// </summary>
        protected override void OnAppearing()
        {
            if (collectionView != null && MenuSelecteditem != null)
            {
                collectionView.ScrollTo(MenuSelecteditem, position: ScrollToPosition.Start, animate: false);
            }
        }
        /// <summary>
        /// Adds count (+1 or -1) to the basket entry of the item's selected size, after dimming the
        /// sender frame for 100 ms. Nothing happens without a selected size or without a basket
        /// entry matching its SPID. The new count must lie between 0 and the smaller of 12 and
        /// Invoice. With count 4 and Invoice 5, +1 gives 5 and is kept, while a further +1 gives 6
        /// and is refused. A refusal shows a toast only when Invoice exceeds 12.
        /// </summary>
        private async Task OnAddOrSubBasket(object sender, int count)
        {
            var frm = (Frame)sender;
            frm.Opacity = 0.5;
            await Task.Delay(100);
            frm.Opacity = 1;
            if (frm.GestureRecognizers.Count > 0)
            {
                var gesture = (TapGestureRecognizer)frm.GestureRecognizers[0];
                var item = (Models.SearchShopItem)gesture.CommandParameter;
                if (item.CurrentSizeSelected != null)
                {
                    var basketitem = MainPageInto.BasketItems.FirstOrDefault(x => x.SPID == item.CurrentSizeSelected.SPID);
                    if (basketitem != null)
                    {
                        if (((basketitem.BasketCount + count) >= 0) && ((basketitem.BasketCount + count) <= Math.Min(12, item.CurrentSizeSelected.Invoice)))
                        {
                            basketitem.BasketCount += count;
                            item.NotifyR.BasketCount = basketitem.BasketCount;
                            MessagingCenter.Send(this, "RefreshBasket");
                            // After RefreshBasket is sent, SwitchAddToBasketGo decides between
                            // leaving for the basket menu and replaying the balloon on this page.
                            if (Lg.GetSettingsBool("SwitchAddToBasketGo"))
                            {
                                MainPageInto.ShowBasketMenu();
                                await Navigation.PopModalAsync(false);
                            }
                            else
                            {
                                // Hiding and then showing the balloon forces an IsVisible change
                                // even when it is already visible. Any handler watching that
                                // property, such as ImageButton_OnPropertyChanged if it is
                                // attached, therefore runs again.
                                BasketBallon.IsVisible = false;
                                BasketBallon.IsVisible = true;
                            }
                        }
                        else if (item.CurrentSizeSelected.Invoice > 12)
                        {
                            DependencyService.Get<IToast>().Show("برای خریدهای تعداد بالا با پشتیبانی تماس بگیرید");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Plays an entrance when the watched ImageButton becomes visible. From opacity 0 it fades
        /// in over 100 ms, then bounces vertically through -6, 6, -3, 3, -1 and 1 in steps of 50,
        /// 50, 40, 40, 20 and 20 ms before settling at 0. Other property changes, and becoming
        /// invisible, are ignored.
        /// </summary>
        private async void ImageButton_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != ImageButton.IsVisibleProperty.PropertyName) return;
            ImageButton img = (ImageButton)sender;
            if (img.IsVisible)
            {
                img.Opacity = 0;
                await img.FadeTo(1, 100, Easing.SpringIn);
                await img.TranslateTo(0, -6, 50);
                await img.TranslateTo(0, 6, 50);
                await img.TranslateTo(0, -3, 40);
                await img.TranslateTo(0, 3, 40);
                await img.TranslateTo(0, -1, 20);
                await img.TranslateTo(0, 1, 20);
                await img.TranslateTo(0, 0, 0);

            }
        }

        /// <summary>
        /// Back first closes the share popup and clears MenuSelecteditem; otherwise it closes this
        /// modal page without animation. Both paths return true, so the default back handling never
        /// runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (popupListSelect.IsVisible)
            {
                popupListSelect.IsVisible = false;
                MenuSelecteditem = null;
                return true;
            }
            else
            {
                Navigation.PopModalAsync(false);
                return true;
            }
        }
        /// <summary>
        /// Paging handler. It takes the footer grid's first child as the ActivityIndicator,
        /// matching how LoadMainViewContentAsync builds it. A page is requested only when the list
        /// is not busy and pagenum is positive. A pagenum of -1 hides the indicator, while a
        /// pagenum of 0 or a busy list changes nothing.
        /// </summary>
        protected async void OnCollectionViewRemainingItemsThresholdReached(object sender, EventArgs e)
        {
            var collectionView = (CollectionView)sender;
            var GridFooterLoading = (Grid)collectionView.Footer;
            var IndicatorFooterLoading = (ActivityIndicator)GridFooterLoading.Children[0];
            if ((!SearchShopItemList.IsBusy)&& (SearchShopItemList.pagenum > 0))
            {
                IndicatorFooterLoading.IsVisible = true;
                await SearchShopItemList.AppearingList();                
                
            }
            else if(SearchShopItemList.pagenum == -1)
            {
                IndicatorFooterLoading.IsVisible = false;
            }
        }
        /// <summary>
        /// Closes the page without animation.
        /// </summary>
        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }
        /// <summary>
        /// OnBasketBallon and OnBasketButtonClicked do the same thing: open the basket menu, then
        /// close this page without animation.
        /// </summary>
        protected async void OnBasketBallon(object sender, EventArgs args)
        {
            MainPageInto.ShowBasketMenu();
            await Navigation.PopModalAsync(false);
        }
        protected async void OnBasketButtonClicked(object sender, EventArgs args)
        {
            MainPageInto.ShowBasketMenu();
            await Navigation.PopModalAsync(false);
        }
        /// <summary>
        /// Opens the share popup for the item stored in the button's CommandParameter and scrolls
        /// that item's row to the top with animation. The triple Parent walk goes from the button
        /// to the header stack, then to the item root, then to the CollectionView, so the cast
        /// depends on that nesting.
        /// </summary>
        protected void PopMenuSeDotOnClicked(object sender, EventArgs e)
        {

            var menuButton = (ImageButton)sender;

            var item = (Models.SearchShopItem)menuButton.CommandParameter;
            if (item != null)
            {
                MenuSelecteditem = item;


                popupListSelect.IsVisible = true;

                var itemsList = (CollectionView)menuButton.Parent.Parent.Parent;
                itemsList.ScrollTo(MenuSelecteditem, position: ScrollToPosition.Start, animate: true);
            }
        }
        /// <summary>
        /// Tapping popupListSelect closes it and forgets the product it was opened for.
        /// </summary>
        private void OnpopupListSelectTapped(object sender, EventArgs e)
        {
            MenuSelecteditem = null;
            popupListSelect.IsVisible = false;
        }
        /// <summary>
        /// Runs the chosen popup action for MenuSelecteditem. Resetting SelectedItem after the 100
        /// ms pause raises this event again, and the SelectedItem null check makes that second call
        /// do nothing. MenuSelecteditem is cleared at the end whatever key was chosen, including
        /// keys that match no case.
        /// </summary>
        protected async void OnpopupListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MenuSelecteditem != null)
            {
                var menuList = (CollectionView)sender;
                if (menuList.SelectedItem != null)
                {
                    // The key of the chosen MenuList entry; it is null when the selection is not a
                    // MenuList, and then no case matches.
                    string SelectedKey = (e.CurrentSelection.FirstOrDefault() as Models.MenuList)?.Key;
                    await Task.Delay(100);
                    menuList.SelectedItem = null;
                    popupListSelect.IsVisible = false;
                    SharingFunc SFunc = new SharingFunc();
                    // Builds the file list for the save and send actions. Picture always comes
                    // first. OtherPicA is added unless SwitchNoSaveChart is on, and OtherPicB to
                    // OtherPicD unless SwitchNoSaveBazshodeh is on. The two videos are added only
                    // when SwitchNoSaveClip is on, and empty or null entries are skipped. With
                    // every switch off and only OtherPicA and OtherPicB set, the list is Picture,
                    // OtherPicA, OtherPicB.
                    List<List<string>> imagepathsList = new List<List<string>>();
                    var PictureList = new List<string>() { MenuSelecteditem.Picture };
                    if (!Lg.GetSettingsBool("SwitchNoSaveChart"))
                    {
                        if (!string.IsNullOrEmpty(MenuSelecteditem.OtherPicA))
                        {
                            PictureList.Add(MenuSelecteditem.OtherPicA);
                        }
                    }
                    if (!Lg.GetSettingsBool("SwitchNoSaveBazshodeh"))
                    {
                        if (!string.IsNullOrEmpty(MenuSelecteditem.OtherPicB))
                        {
                            PictureList.Add(MenuSelecteditem.OtherPicB);
                        }
                        if (!string.IsNullOrEmpty(MenuSelecteditem.OtherPicC))
                        {
                            PictureList.Add(MenuSelecteditem.OtherPicC);
                        }
                        if (!string.IsNullOrEmpty(MenuSelecteditem.OtherPicD))
                        {
                            PictureList.Add(MenuSelecteditem.OtherPicD);
                        }
                    }
                    // SettingsPage stores SwitchNoSaveClip negated: true saves the clips.
                    if (Lg.GetSettingsBool("SwitchNoSaveClip"))
                    {
                        if (!string.IsNullOrEmpty(MenuSelecteditem.Video))
                        {
                            PictureList.Add(MenuSelecteditem.Video);
                        }
                        if (!string.IsNullOrEmpty(MenuSelecteditem.Video2))
                        {
                            PictureList.Add(MenuSelecteditem.Video2);
                        }
                    }
                    // SendToSocialNetwork takes a list of lists; here it holds a single inner list
                    // for the one product.
                    imagepathsList.Add(PictureList);
                    switch (SelectedKey)
                    {
                        case "ViewPicture":
                            // ViewPicture ignores the settings and the empty checks and passes all
                            // five picture fields, converted implicitly from string to
                            // ImageSource, together with the title.
                            var ImageList = new List<ImageSource> { MenuSelecteditem.Picture,
                                                                        MenuSelecteditem.OtherPicA,
                                                                        MenuSelecteditem.OtherPicB,
                                                                        MenuSelecteditem.OtherPicC,
                                                                        MenuSelecteditem.OtherPicD,};
                            await Navigation.PushModalAsync(new TorriTec.Views.FullScreenImagePage(ImageList, MenuSelecteditem.Title), false);
                            break;
                        case "SaveToDisk":
                            // The page's busy indicator covers each send and is hidden when the
                            // send returns. SaveToDisk passes no text, while the other sends pass
                            // share text in mode 0. The last argument is 0 for SaveToDisk, Share
                            // and SendToOther, and 1, 2 and 3 for the other three keyed targets.
                            ActivityIndicatorPage.IsVisible = true;
                            await SFunc.SendToSocialNetwork(imagepathsList, Application.Current.Resources["AppNameEN"] as string, MenuSelecteditem.Code, "", 0);
                            ActivityIndicatorPage.IsVisible = false;
                            break;
                        case "Share":
                            ActivityIndicatorPage.IsVisible = true;
                            // Share sends only the main Picture, not the settings-based list.
                            await SFunc.SendToSocialNetwork(new List<List<string>>() { new List<string>() { MenuSelecteditem.Picture } }, Application.Current.Resources["AppNameEN"] as string, MenuSelecteditem.Code, SFunc.CreateShareText(MenuSelecteditem, 0), 0);
                            ActivityIndicatorPage.IsVisible = false;
                            break;
                        case "SendToInstagram":
                            ActivityIndicatorPage.IsVisible = true;
                            await SFunc.SendToSocialNetwork(imagepathsList, Application.Current.Resources["AppNameEN"] as string, MenuSelecteditem.Code, SFunc.CreateShareText(MenuSelecteditem, 0), 1);
                            ActivityIndicatorPage.IsVisible = false;
                            break;
                        case "SendToStoreInstagram":
                            ActivityIndicatorPage.IsVisible = true;
                            await SFunc.SendToSocialNetwork(imagepathsList, Application.Current.Resources["AppNameEN"] as string, MenuSelecteditem.Code, SFunc.CreateShareText(MenuSelecteditem, 0), 2);
                            ActivityIndicatorPage.IsVisible = false;
                            break;
                        case "SendToTelegram":
                            ActivityIndicatorPage.IsVisible = true;
                            await SFunc.SendToSocialNetwork(imagepathsList, Application.Current.Resources["AppNameEN"] as string, MenuSelecteditem.Code, SFunc.CreateShareText(MenuSelecteditem, 0), 3);
                            ActivityIndicatorPage.IsVisible = false;
                            break;
                        case "SendToOther":
                            ActivityIndicatorPage.IsVisible = true;
                            await SFunc.SendToSocialNetwork(imagepathsList, Application.Current.Resources["AppNameEN"] as string, MenuSelecteditem.Code, SFunc.CreateShareText(MenuSelecteditem, 0), 0);
                            ActivityIndicatorPage.IsVisible = false;
                            break;
                        // SendToFriends and OpenLinkToWeb need only the Code and show no busy
                        // indicator.
                        case "SendToFriends":
                            await SFunc.ShareToFriends(MenuSelecteditem.Code);
                            break;
                        case "OpenLinkToWeb":
                            // The product link is App.ResourceUrl, App.LinkToProduct and the Code
                            // concatenated in that order, with no separator added.
                            await SFunc.OpenInBrowser(App.ResourceUrl + App.LinkToProduct + MenuSelecteditem.Code);
                            break;
                        case "BazkhordHa":
                            await Navigation.PushModalAsync(new TorriTec.Views.CommentsPage(MenuSelecteditem), false);
                            break;
                    }

                    MenuSelecteditem = null;
                }
            }
        }
    }
}
