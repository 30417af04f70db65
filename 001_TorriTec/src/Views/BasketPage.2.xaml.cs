using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net.Http;
using System.Net.Http.Headers;


using System.Security.Cryptography.X509Certificates;
using TorriTec.Converter;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace TorriTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasketPage : ContentPage
	{
		public BasketPage()
        {

			InitializeComponent();


        }

		private static ImageSource ImageResource(string source)
		{
			return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = source }).ProvideValue(null);
		}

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
				ContentLayout = (Button.ButtonContentLayout)((IMarkupExtension)new ButtonContentLayoutExtension { ButtonContentLayout = "Left,-150|Left,-150|Right,10" }).ProvideValue(null),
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
    }
}
