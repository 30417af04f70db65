using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    public partial class BasketPage : ContentPage
    {
        private sealed partial class eh
        {
            internal object LoadDataTemplate()
            {
                var basketImageTap = new TapGestureRecognizer();
                basketImageTap.Tapped += root.OnBasketImageTapped;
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
                    Source = ImageFromResource("plusw96.png"),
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
                subtractTap.Tapped += root.OnSubtractBasketTapped;
                subtractTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                subtractFrame.GestureRecognizers.Add(subtractTap);
                subtractFrame.Content = new Image
                {
                    Source = ImageFromResource("minesw96.png"),
                    WidthRequest = 14,
                    HeightRequest = 14
                };
                buttonStack.Children.Add(subtractFrame);
                detailGrid.Children.Add(buttonStack);

                // Line total
                var sumText = new FormattedString();
                sumText.Spans.Add(new Span { FontSize = 11, Text = "مبلغ : " });
                var sumSpan = new Span { FontSize = 12, TextColor = Color.Green };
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
                bodyFrame.SetBinding(VisualElement.BackgroundColorProperty, "BackColor");

                var itemStack = new StackLayout { Margin = new Thickness(0, 5, 0, 0) };
                itemStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("BasketCount", converter: (IValueConverter)FindResource("CountToBoolean")));
                itemStack.Children.Add(bodyFrame);

                var rootStack = new StackLayout();
                rootStack.Children.Add(itemStack);
                return rootStack;
            }

            private object FindResource(string key)
            {
                object value;
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return value;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException(key);
            }

            private static ImageSource ImageFromResource(string source)
            {
                var extension = new ImageResourceExtension { Source = source };
                return (ImageSource)((IMarkupExtension)extension).ProvideValue(null);
            }
        }
    }
}
