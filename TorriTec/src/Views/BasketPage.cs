/*
 * Shows the shopping basket kept in the shared MainPageInto.BasketItems list and builds the whole
 * page, including the per-item template, in code. RefreshBasket is the central step: it rebinds
 * the list when asked, recomputes totals into the static basketfi, updates the header and footer
 * labels, broadcasts the item count and optionally posts the basket to the server. On construction
 * the page listens for "RefreshBasket" messages and, when the local list is empty, loads the
 * server copy of the basket. The plus, minus and count taps, the trash button and the confirm
 * button all change the shared list first and then call RefreshBasket, so the labels and the
 * server copy follow each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using TorriTec.Converter;
using TorriTec.Models;
using TorriTec.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketPage : ContentPage
    {
        readonly LgC Lg = new LgC();
        /// <summary>
        /// Static summary rebuilt on every RefreshBasket; SaveBasket posts it and OnButtonOkFactor
        /// reads it, so any instance of this page shares one copy.
        /// </summary>
        public static BasketFinalItem basketfi;
        /// <summary>
        /// These controls are assigned in InitializeComponent and stay null until it has run.
        /// </summary>
        ImageButton BasketTrash;
        Label LabelBasketCount;
        CollectionView BasketDoLoop;
        Label BasketSums;
        Button ButtonOkFactor;
        public BasketPage()
        {
            // Must run before anything else here, because RefreshBasket writes to the controls
            // that InitializeComponent creates.
            InitializeComponent();
            // Refresh requests from either sender rebind the list and also save, so basket changes
            // made on those pages reach the server.
            MessagingCenter.Subscribe<MainPageContent>(this, "RefreshBasket", (sender) =>
            {
                RefreshBasket(true, true);
            });

            MessagingCenter.Subscribe<ShopDetailPage>(this, "RefreshBasket", (sender) =>
            {
                RefreshBasket(true, true);
            });

            // The server basket is fetched only when nothing is held locally, so local items are
            // never merged with or replaced by the server copy.
            if (MainPageInto.BasketItems.Count == 0)
            {
                // The lambda is queued to the main thread, so the constructor carries on and the
                // call below renders the empty basket first. The loaded items appear later, when
                // the response arrives.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //Check Basket Online 
                    LoadBasketResponse getresp = await App.rcs.ClientPostAsync<NullRequest, LoadBasketResponse>("loadbasket", null);
                    if (getresp != null && getresp.Status)
                    {
                        // A successful response with no item list leaves the basket empty and
                        // skips the second refresh.
                        if (getresp.Items == null) { return; }
                        foreach (BasketItem readitem in getresp.Items)
                        {
                            MainPageInto.BasketItems.Add(readitem);
                        }
                        // Save is off because these items have just come from the server.
                        RefreshBasket(true, false); 
                    }
                });
            }

            // Initial render. With no items ItemCount is 0, so ClearBasket runs and hides the
            // trash button.
            RefreshBasket(true, false); 
        }

        /// <summary>
        /// Bound to a double tap on the header basket icon. With an empty basket it returns
        /// immediately.
        /// </summary>
        public void ShowBasketDblTapped(object sender, EventArgs e)
        {
            if (MainPageInto.BasketItems.Count <= 0)
            {
                return;
            }
        }

        /// <summary>
        /// firemode true replaces ItemsSource with the items whose count is above zero. Callers
        /// pass false when only counts on existing items have changed. savebasket controls whether
        /// the new totals are posted.
        /// </summary>
        public void RefreshBasket(bool firemode, bool savebasket)
        {
            if (firemode)
            {
                BasketDoLoop.ItemsSource = MainPageInto.BasketItems.Where(x => x.BasketCount > 0);
            }

            // A fresh object each call, so all totals start from zero and basketfi never holds
            // stale sums.
            basketfi = new BasketFinalItem()
            {
                ItemCount = 0,
                SumCount = 0,
                SumAllPrice = 0, 
                BasketIDs = "",
                BasketCounts = ""
            };

            // Only positive counts contribute. Zero-count entries stay in the shared list but are
            // skipped here.
            foreach (BasketItem s in MainPageInto.BasketItems)
            {
                if (s.BasketCount > 0)
                {
                    basketfi.SumCount = basketfi.SumCount + s.BasketCount;
                    basketfi.ItemCount = basketfi.ItemCount + 1;
                    basketfi.SumAllPrice = basketfi.SumAllPrice + s.SumPrice;
                    // IDs and counts are comma-joined in the same order and stay aligned by
                    // position. Example: SPID 7 with count 2 and SumPrice 100, then SPID 9 with
                    // count 1 and SumPrice 50, gives BasketIDs "7,9", BasketCounts "2,1", SumCount
                    // 3, ItemCount 2 and SumAllPrice 150.
                    basketfi.BasketIDs = basketfi.BasketIDs + (basketfi.BasketIDs != "" ? "," : "") + s.SPID;
                    basketfi.BasketCounts = basketfi.BasketCounts + (basketfi.BasketCounts != "" ? "," : "") + s.BasketCount;
                }
            }

            LabelBasketCount.Text = basketfi.SumCount + " عدد کالا در " + basketfi.ItemCount + " آیتم انتخاب شده است";

            // Broadcasts the total unit count, not the number of lines, to any subscriber of
            // "NotifyBasketSum".
            MessagingCenter.Send(this, "NotifyBasketSum", basketfi.SumCount);

            BasketSums.Text = string.Format("جمع کل : {0} تومان", Lg.ToPol(basketfi.SumAllPrice));

            // Shown unconditionally here, then hidden again just below when no line has a positive
            // count.
            BasketTrash.IsVisible = true;

            // When every count is zero the shared list is emptied, so zero-count leftovers are
            // dropped and the empty view appears.
            if (basketfi.ItemCount == 0)
            {
                ClearBasket();
            }

            //Save Basket 
            if (savebasket)
            {
                // SaveBasket is async void and is not awaited, so this method returns before the
                // post completes.
                SaveBasket();
            }
        }

        /// <summary>
        /// Empties the shared list used by other pages as well. It leaves basketfi untouched, so
        /// callers run RefreshBasket afterwards to zero the totals.
        /// </summary>
        public void ClearBasket()
        {
            MainPageInto.BasketItems.Clear();
            // Rebinding to the now-empty list makes the CollectionView show its EmptyView.
            BasketDoLoop.ItemsSource = MainPageInto.BasketItems.Where(x => x.BasketCount > 0);

            BasketTrash.IsVisible = false;
        }

        /// <summary>
        /// Sends the current basketfi. The StatusResponse is discarded, so a failed save has no
        /// visible effect on this page.
        /// </summary>
        private async void SaveBasket()
        {
            await App.rcs.ClientPostAsync<BasketRequest, StatusResponse>("savebasket", new BasketRequest { BasketFItem = basketfi });
        }

        /// <summary>
        /// Clears the add-to-basket state on every loaded search result: it hides the add control
        /// and deselects every size. Does nothing when no search results are loaded.
        /// </summary>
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
            // Waits for the user's choice. Only a true result clears anything.
            bool result = await Popup.Show();
            if (result)
            {
                // Order matters. Clearing first means the refresh computes zero totals, resets the
                // labels and saves an empty basket to the server.
                ClearBasket();
                RefreshBasket(false, true);

                // RESET Notify
                RemoveMainSelected();
            }
        }

        /// <summary>
        /// The tapped image's first gesture recognizer carries the BasketItem as its
        /// CommandParameter through the "." binding set in the template.
        /// </summary>
        protected async void OnBasketImageTapped(object sender, EventArgs args)
        {
            CachedImage image = (CachedImage)sender;
            if (image.GestureRecognizers.Count > 0)
            {
                TapGestureRecognizer tapGesture = (TapGestureRecognizer)image.GestureRecognizers[0];
                BasketItem item = (BasketItem)tapGesture.CommandParameter;
                if (item != null)
                {
                    // Matches the basket line's PPID against the PID of the loaded search results,
                    // so the locally held product object is reused when present.
                    SearchShopItem goitem = SearchShopItemList.Items?.FirstOrDefault(x => x.PID == item.PPID);
                    if (goitem != null)
                    {
                        await Navigation.PushModalAsync(new CommentsPage(goitem));
                    }
                    else
                    {
                        // Falls back to a server search by product code and opens the first hit.
                        // Nothing happens if the search fails or returns no items.
                        SearchResponse getItems = await App.rcs.ClientPostAsync<SearchRequest, SearchResponse>("searchfinished", new SearchRequest { Q = item.Code });
                        if (getItems != null && getItems.Status)
                        {
                            SearchShopItem getit = getItems.Items.FirstOrDefault();
                            if (getit != null)
                            {
                                // The fetched item gets fresh NotifyR state before CommentsPage
                                // opens: basket count 0, add-to-basket hidden, sizes shown, and
                                // the more-info switch read from settings.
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

        /// <summary>
        /// Shared by the plus, count and minus taps. The frame dims to 0.5 opacity for 100 ms as
        /// tap feedback before the change is applied.
        /// </summary>
        private async Task OnAddOrSubBasketInBasket(object sender, int count)
        {
            Frame frm = (Frame)sender;
            frm.Opacity = 0.5;
            await Task.Delay(100);
            frm.Opacity = 1;
            if (frm.GestureRecognizers.Count > 0)
            {
                TapGestureRecognizer tapGesture = (TapGestureRecognizer)frm.GestureRecognizers[0];
                BasketItem item = (BasketItem)tapGesture.CommandParameter;
                if (item != null)
                {
                    // The new count must stay between 0 and the smaller of 12 and Invoice. With
                    // Invoice 5 and count 5, +1 gives 6, which is over 5 and is ignored. With
                    // Invoice 20 the cap is 12. With count 0, -1 gives -1 and is ignored.
                    if (item.BasketCount + count >= 0)
                    {
                        if (item.BasketCount + count <= Math.Min(12, item.Invoice))
                        {
                            item.BasketCount = item.BasketCount + count;
                            // ItemsSource is not replaced, so a line that drops to 0 stays in the
                            // source. Its visibility then comes from the row's BasketCount
                            // binding, and it no longer counts toward the totals.
                            RefreshBasket(false, true);
                            RemoveMainSelected();
                        }
                    }
                }
            }
        }

        private async void OnButtonOkFactor(object sender, EventArgs e)
        {
            // Recomputes and saves first, so the checks below see the current counts and the
            // server holds the latest basket before the final page opens.
            RefreshBasket(false, true);

            if (basketfi != null)
            {
                if (basketfi.ItemCount > 0 && basketfi.BasketIDs != "" && basketfi.SumAllPrice > 0)
                {
                    // The flag is set before the awaited push, so a second tap during navigation
                    // does not open a second BasketFinalPage.
                    if (App.IsShowBasketFinalPage == false)
                    {
                        App.IsShowBasketFinalPage = true;
                        await Navigation.PushModalAsync(new BasketFinalPage(), true);
                    }
                }
                else
                {
                    // An empty basket or a zero total shows a toast asking the user to add a
                    // product first.
                    DependencyService.Get<IToast>().Show("لطفاً ابتدا محصولی را به سبد خرید خود اضافه نمائید");
                }
            }
        }

        /// <summary>
        /// Resolves an embedded image resource in code by calling
        /// ImageResourceExtension.ProvideValue with no service provider.
        /// </summary>
        private static ImageSource ImageResource(string source)
        {
            return (ImageSource)new ImageResourceExtension { Source = source }.ProvideValue(null);
        }

        /// <summary>
        /// Registers the converters first, because the item template looks them up by key through
        /// FindResource. It then builds the header with the trash button, the count caption and the
        /// basket icon, the item list with its empty view, and the footer with the total and the
        /// confirm button.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("Lg", new LgConverter());
            Resources.Add("CountToBoolean", new CountToBooleanConverter());
            Resources.Add("CountToShow", new CountToShowConverter());

            Title = " ";
            BackgroundColor = Color.Transparent;
            BackgroundImageSource = ImageResource("free.png");

            var textColor = Color.FromHex("#262626");
            var lineColor = Color.FromHex("#DBDBDB");

            // Header with trash button, item count and basket icon
            BasketTrash = new ImageButton
            {
                IsVisible = false,
                Source = ImageResource("trash64.png"),
                BackgroundColor = Color.White,
                WidthRequest = 46,
                HeightRequest = 46,
                Padding = new Thickness(11),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            BasketTrash.Clicked += OnTrashButtonClicked;

            var basketCaption = new Label
            {
                Text = "در سبد خرید شما",
                FontSize = 18,
                Padding = new Thickness(0, 5, 0, 0),
                TextColor = textColor
            };

            LabelBasketCount = new Label
            {
                Padding = new Thickness(0, 0, 0, 5),
                TextColor = textColor,
                FontSize = 13,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var captionStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            captionStack.Children.Add(basketCaption);
            captionStack.Children.Add(LabelBasketCount);

            var basketIcon = new Image
            {
                Source = ImageResource("menubasket72.png"),
                WidthRequest = 32,
                HeightRequest = 32,
                Margin = new Thickness(11),
                HorizontalOptions = LayoutOptions.End
            };
            var basketIconTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            basketIconTap.Tapped += ShowBasketDblTapped;
            basketIcon.GestureRecognizers.Add(basketIconTap);

            var headerStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            headerStack.Children.Add(BasketTrash);
            headerStack.Children.Add(captionStack);
            headerStack.Children.Add(basketIcon);

            var headerFrame = new XFrame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 1, 0, 0),
                Content = headerStack
            };
            headerFrame.SetValue(XFrame.CornerRadiusProperty, new CornerRadius(0, 18, 0, 0));

            // Basket items
            var emptyView = new StackLayout();
            emptyView.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                Text = " "
            });
            emptyView.Children.Add(new Image { Source = ImageResource("freebasket255.png") });
            emptyView.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                Text = "سبد خرید شما خالی است"
            });
            emptyView.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                Padding = new Thickness(10),
                Text = " "
            });
            emptyView.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 13,
                Padding = new Thickness(10),
                Text = "برای سفارش کالا، از صفحه اول ابتدا محصولی را انتخاب نمائید و با انتخاب سایزبندی محصول به سبد خرید خود اضافه کنید و در پایان، تکمیل و تائید سبد خرید را بزنید"
            });

            BasketDoLoop = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0),
                ItemTemplate = new DataTemplate(CreateBasketItemView),
                EmptyView = emptyView
            };

            var listStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromHex("#EEEEEE")
            };
            listStack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            listStack.Children.Add(BasketDoLoop);
            listStack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });

            // Footer with sum and confirm button
            var footerGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(10, 0, 10, 10),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            BasketSums = new Label
            {
                Text = "",
                FontSize = 18,
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.FromHex("#444444"),
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(BasketSums, 0);
            Grid.SetColumn(BasketSums, 0);
            Grid.SetColumnSpan(BasketSums, 2);
            footerGrid.Children.Add(BasketSums);

            ButtonOkFactor = new Button
            {
                Text = "تکمیل و تائید سبد خرید",
                ImageSource = ImageSource.FromFile("basketok96.png"),
                ContentLayout = (Button.ButtonContentLayout)new ButtonContentLayoutExtension { ButtonContentLayout = "Left,-150|Left,-150|Right,10" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#34A853"),
                FontSize = 18
            };
            ButtonOkFactor.Clicked += OnButtonOkFactor;
            Grid.SetRow(ButtonOkFactor, 1);
            Grid.SetColumn(ButtonOkFactor, 0);
            Grid.SetColumnSpan(ButtonOkFactor, 2);
            footerGrid.Children.Add(ButtonOkFactor);

            var footerFrame = new XFrame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 1),
                Content = footerGrid
            };
            footerFrame.SetValue(XFrame.CornerRadiusProperty, new CornerRadius(0, 0, 0, 18));

            var rootStack = new StackLayout { Orientation = StackOrientation.Vertical };
            rootStack.Children.Add(headerFrame);
            rootStack.Children.Add(listStack);
            rootStack.Children.Add(footerFrame);

            Content = rootStack;
        }

        /// <summary>
        /// Factory handed to DataTemplate. Each call uses a new loader, so every row gets its own
        /// controls wired to this page's handlers.
        /// </summary>
        private object CreateBasketItemView() => new BasketItemTemplateLoader { root = this }.LoadDataTemplate();

        /// <summary>
        /// Builds one basket row in code and keeps a reference to the owning page for event
        /// handlers and resource lookup.
        /// </summary>
        private sealed class BasketItemTemplateLoader
        {
            internal BasketPage root;

            internal object LoadDataTemplate()
            {
                var basketImageTap = new TapGestureRecognizer();
                basketImageTap.Tapped += root.OnBasketImageTapped;
                // Binding "." makes the CommandParameter the row's BasketItem itself, which the
                // handlers cast back.
                basketImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var basketImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 70,
                    HeightRequest = 99,
                    BackgroundColor = Color.FromHex("#EEEEEE"),
                    DownsampleToViewSize = true
                };
                basketImage.SetBinding(CachedImage.SourceProperty, "PictureSmall");
                basketImage.GestureRecognizers.Add(basketImageTap);

                var titleLabel = new Label
                {
                    FontSize = 11,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");

                var detailGrid = new Grid
                {
                    FlowDirection = FlowDirection.RightToLeft,
                    Padding = new Thickness(0),
                    ColumnSpacing = 0,
                    RowSpacing = 2
                };
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // Product code
                var codeText = new FormattedString();
                codeText.Spans.Add(new Span { Text = "کد : ", FontSize = 14 });
                var codeSpan = new Span { FontSize = 14 };
                codeSpan.SetBinding(Span.TextProperty, "Code");
                codeText.Spans.Add(codeSpan);
                var codeLabel = new Label { FormattedText = codeText };
                Grid.SetColumn(codeLabel, 0);
                Grid.SetRow(codeLabel, 0);
                detailGrid.Children.Add(codeLabel);

                // Unit price
                var priceText = new FormattedString();
                priceText.Spans.Add(new Span { FontSize = 11, Text = "فی : " });
                var priceSpan = new Span { FontSize = 12 };
                // The unit price is passed through the "Lg" converter with the parameter "ToPol"
                // before display.
                priceSpan.SetBinding(Span.TextProperty, new Binding("Price", converter: (IValueConverter)FindResource("Lg"), converterParameter: "ToPol"));
                priceText.Spans.Add(priceSpan);
                priceText.Spans.Add(new Span { FontSize = 12, Text = " تومان" });
                var priceLabel = new Label { FormattedText = priceText };
                Grid.SetColumn(priceLabel, 1);
                Grid.SetRow(priceLabel, 0);
                detailGrid.Children.Add(priceLabel);

                // Selected size
                var sizeTitleLabel = new Label
                {
                    Text = "سایز انتخابی :",
                    FontSize = 11
                };
                Grid.SetColumn(sizeTitleLabel, 0);
                Grid.SetRow(sizeTitleLabel, 1);
                detailGrid.Children.Add(sizeTitleLabel);

                var sizeValueLabel = new Label { FontSize = 11 };
                sizeValueLabel.SetBinding(Label.TextProperty, "SizeTitle");
                Grid.SetColumn(sizeValueLabel, 0);
                Grid.SetRow(sizeValueLabel, 2);
                detailGrid.Children.Add(sizeValueLabel);

                // Count buttons
                var buttonStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(buttonStack, 1);
                Grid.SetRow(buttonStack, 1);

                var addFrame = new Frame
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    BackgroundColor = Color.FromHex("#34A853"),
                    BorderColor = Color.FromHex("#34A853"),
                    CornerRadius = 3,
                    Padding = new Thickness(5),
                    WidthRequest = 28,
                    HeightRequest = 14
                };
                var addTap = new TapGestureRecognizer();
                addTap.Tapped += root.OnAddToBasketTapped;
                addTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                addFrame.GestureRecognizers.Add(addTap);
                addFrame.Content = new Image
                {
                    Source = ImageResource("plusw96.png"),
                    WidthRequest = 14,
                    HeightRequest = 14
                };
                buttonStack.Children.Add(addFrame);

                var countFrame = new Frame
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 0, 5, 0),
                    BackgroundColor = Color.White,
                    BorderColor = Color.White,
                    CornerRadius = 3,
                    Padding = new Thickness(5),
                    WidthRequest = 80,
                    HeightRequest = 14
                };
                var countTap = new TapGestureRecognizer();
                // The count frame is wired to the add handler, so tapping the count also raises it
                // by one, within the same limits.
                countTap.Tapped += root.OnAddToBasketTapped;
                countTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                countFrame.GestureRecognizers.Add(countTap);
                var countLabel = new Label
                {
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = 9
                };
                // Shows the bound BasketCount followed by a fixed suffix.
                countLabel.SetBinding(Label.TextProperty, new Binding("BasketCount", stringFormat: "{0} عدد"));
                countFrame.Content = countLabel;
                buttonStack.Children.Add(countFrame);

                var subtractFrame = new Frame
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    BackgroundColor = Color.FromHex("#EA4235"),
                    BorderColor = Color.FromHex("#EA4235"),
                    CornerRadius = 3,
                    Padding = new Thickness(5),
                    WidthRequest = 28,
                    HeightRequest = 14
                };
                var subtractTap = new TapGestureRecognizer();
                // The minus frame passes -1 to the shared handler, which refuses to go below zero.
                subtractTap.Tapped += root.OnSubtractBasketTapped;
                subtractTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                subtractFrame.GestureRecognizers.Add(subtractTap);
                subtractFrame.Content = new Image
                {
                    Source = ImageResource("minesw96.png"),
                    WidthRequest = 14,
                    HeightRequest = 14
                };
                buttonStack.Children.Add(subtractFrame);
                detailGrid.Children.Add(buttonStack);

                // Line total
                var sumText = new FormattedString();
                sumText.Spans.Add(new Span { FontSize = 11, Text = "مبلغ : " });
                var sumSpan = new Span { FontSize = 12, TextColor = Color.Green };
                // The line total displays SumPrice, the same value RefreshBasket adds into
                // SumAllPrice.
                sumSpan.SetBinding(Span.TextProperty, new Binding("SumPrice", converter: (IValueConverter)FindResource("Lg"), converterParameter: "ToPol"));
                sumText.Spans.Add(sumSpan);
                sumText.Spans.Add(new Span { FontSize = 12, Text = " تومان", TextColor = Color.Green });
                var sumLabel = new Label { FormattedText = sumText };
                Grid.SetColumn(sumLabel, 1);
                Grid.SetRow(sumLabel, 2);
                detailGrid.Children.Add(sumLabel);

                // Remaining stock message
                var remainingLabel = new Label
                {
                    FontSize = 11,
                    LineBreakMode = LineBreakMode.NoWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Red
                };
                // Visibility and text both come from UpdatedInvoice. The warning shows only when
                // the CountToShow converter allows it.
                remainingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("UpdatedInvoice", converter: (IValueConverter)FindResource("CountToShow")));
                remainingLabel.SetBinding(Label.TextProperty, new Binding("UpdatedInvoice", stringFormat: "متاسفانه تعداد {0} عدد مانده است"));

                var contentStack = new StackLayout { Padding = new Thickness(5, 0) };
                contentStack.Children.Add(titleLabel);
                contentStack.Children.Add(detailGrid);
                contentStack.Children.Add(remainingLabel);

                var basketStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5),
                    FlowDirection = FlowDirection.RightToLeft
                };
                basketStack.Children.Add(basketImage);
                basketStack.Children.Add(contentStack);

                var bodyFrame = new Frame
                {
                    CornerRadius = 9,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 2),
                    Content = basketStack
                };
                // Row background follows the item's BackColor property.
                bodyFrame.SetBinding(VisualElement.BackgroundColorProperty, "BackColor");

                var itemStack = new StackLayout { Margin = new Thickness(0, 5, 0, 0) };
                // Row visibility follows BasketCount through the CountToBoolean converter. When
                // RefreshBasket runs with firemode false, this binding is what updates a row whose
                // count has changed.
                itemStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("BasketCount", converter: (IValueConverter)FindResource("CountToBoolean")));
                itemStack.Children.Add(bodyFrame);

                var rootStack = new StackLayout();
                rootStack.Children.Add(itemStack);
                return rootStack;
            }

            /// <summary>
            /// Looks first in the owning page's resources, then in the application's resources, and
            /// throws KeyNotFoundException when neither has the key.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return value;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException(key);
            }
        }
    }
}
