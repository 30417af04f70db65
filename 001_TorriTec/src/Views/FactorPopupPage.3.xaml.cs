using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Stormlion.ImageCropper;
using Rg.Plugins.Popup.Pages;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Mime;
using TorriTec.PopupModel;
using Newtonsoft.Json.Linq;
using TorriTec.Models;
using System.Collections.Concurrent;
using Plugin.Media.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Xamarin.Essentials;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Contracts;
using TorriTec.Helper;
using TorriTec.Resx;

namespace TorriTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FactorPopupPage : ContentPage
    {
        private static readonly Color SeparatorColor = new Color(0.8, 0.8, 0.8);
        private static readonly Color SecondaryTextColor = Color.FromHex("#444444");

        private object LoadFactorTemplate()
        {
            IValueConverter lg = GetConverter("Lg");

            var layout = new StackLayout { Padding = new Thickness(5) };
            var nameScope = new NameScope();
            NameScope.SetNameScope(layout, nameScope);

            var titleLabel = new Label { Text = "فاکتور خرید", FontSize = 18, HorizontalTextAlignment = TextAlignment.Center };
            titleLabel.GestureRecognizers.Add(CreateTap(OnDismissButtonClicked, 1));
            layout.Children.Add(titleLabel);

            var factorNumberLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.Start };
            factorNumberLabel.SetBinding(Label.TextProperty, new Binding("FID", stringFormat: "فاکتور شماره : {0}"));
            layout.Children.Add(factorNumberLabel);

            var dateLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.Start };
            dateLabel.SetBinding(Label.TextProperty, new Binding("DateAdded", converter: lg, converterParameter: "FormatDate", stringFormat: "تاریخ : {0}"));
            layout.Children.Add(dateLabel);

            var timeLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.Start };
            timeLabel.SetBinding(Label.TextProperty, new Binding("TimeAdded", converter: lg, converterParameter: "IntToTime", stringFormat: "ساعت : {0}"));
            layout.Children.Add(timeLabel);

            var senderFrame = new Frame
            {
                BorderColor = Color.Black,
                HasShadow = false,
                CornerRadius = 3,
                Margin = new Thickness(0, 0, 0, 5)
            };
            senderFrame.SetBinding(VisualElement.IsVisibleProperty, "FerestandeKadrVisible");
            var senderLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            senderLayout.GestureRecognizers.Add(CreateTap(EditFerestandehTapped, 2));

            var shippingLabel = new Label { FontSize = 12, Padding = new Thickness(3), HorizontalOptions = LayoutOptions.StartAndExpand };
            shippingLabel.SetBinding(Label.TextProperty, new Binding("NahveErsal", stringFormat: "نحوه ارسال : {0}"));
            senderLayout.Children.Add(shippingLabel);

            var senderLabel = new Label { FontSize = 12, Padding = new Thickness(3), HorizontalOptions = LayoutOptions.End };
            senderLabel.SetBinding(Label.TextProperty, new Binding("SenderName", stringFormat: "فرستنده : {0}"));
            senderLayout.Children.Add(senderLabel);

            senderFrame.Content = senderLayout;
            layout.Children.Add(senderFrame);

            var detailsFrame = new Frame { BorderColor = Color.Black, HasShadow = false, CornerRadius = 3 };
            var detailsLayout = new StackLayout();

            var buyerLabel = new Label { FontSize = 12, Padding = new Thickness(3), HorizontalOptions = LayoutOptions.End };
            buyerLabel.SetBinding(Label.TextProperty, new Binding("NameFamily", stringFormat: "خریدار : {0}"));
            buyerLabel.GestureRecognizers.Add(CreateTap(EditNameFamilyTapped, 2));
            detailsLayout.Children.Add(buyerLabel);
            detailsLayout.Children.Add(CreateSeparator(SeparatorColor));

            var addressLabel = new Label { FontSize = 12, Padding = new Thickness(3), HorizontalOptions = LayoutOptions.EndAndExpand };
            addressLabel.SetBinding(Label.TextProperty, new Binding("Address", stringFormat: "آدرس : {0}"));
            addressLabel.GestureRecognizers.Add(CreateTap(EditAddressTapped, 2));
            detailsLayout.Children.Add(addressLabel);
            detailsLayout.Children.Add(CreateSeparator(SeparatorColor));

            var mobileLabel = new Label { FontSize = 12, Padding = new Thickness(3), HorizontalOptions = LayoutOptions.End };
            mobileLabel.SetBinding(Label.TextProperty, new Binding("Mobile", stringFormat: "موبایل : {0}"));
            mobileLabel.GestureRecognizers.Add(CreateTap(EditMobileTapped, 2));
            detailsLayout.Children.Add(mobileLabel);
            detailsLayout.Children.Add(CreateSeparator(SeparatorColor));

            var countLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(3) };
            var countLabel = new Label { FontSize = 13, TextColor = SecondaryTextColor, HorizontalOptions = LayoutOptions.StartAndExpand };
            countLabel.SetBinding(Label.TextProperty, new Binding("AllCountsSum", stringFormat: "تعداد کل : {0} عدد"));
            countLayout.Children.Add(countLabel);

            var postalCodeLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.End };
            postalCodeLabel.SetBinding(Label.TextProperty, new Binding("PostalCode", stringFormat: "کدپستی : {0}"));
            postalCodeLabel.GestureRecognizers.Add(CreateTap(EditPostalCodeTapped, 2));
            countLayout.Children.Add(postalCodeLabel);
            detailsLayout.Children.Add(countLayout);
            detailsLayout.Children.Add(CreateSeparator(Color.Black));

            var itemsLayout = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.SpaceAround,
                FlowDirection = FlowDirection.RightToLeft
            };
            itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "FactorDetItems");
            BindableLayout.SetItemTemplate(itemsLayout, new DataTemplate(LoadFactorDetItemTemplate));
            detailsLayout.Children.Add(itemsLayout);
            detailsLayout.Children.Add(CreateSeparator(Color.Black));

            var priceLayout = new StackLayout();
            priceLayout.GestureRecognizers.Add(CreateTap(PriceVisibilityChange, 1));

            var sumAllPriceLabel = new Label { FontSize = 15, HorizontalOptions = LayoutOptions.Center };
            sumAllPriceLabel.SetBinding(Label.TextProperty, new Binding("SumAllPrice", converter: lg, converterParameter: "ToPol", stringFormat: "جمع کل : {0} تومان"));
            priceLayout.Children.Add(sumAllPriceLabel);

            var lblTakhfif = new Label { StyleId = "LblTakhfif", FontSize = 15, HorizontalOptions = LayoutOptions.Center };
            ((INameScope)nameScope).RegisterName("LblTakhfif", lblTakhfif);
            lblTakhfif.SetBinding(Label.TextProperty, new Binding("Takhfif", converter: lg, converterParameter: "ToPol", stringFormat: "تخفیف : {0} تومان"));
            priceLayout.Children.Add(lblTakhfif);

            var lblHazineHamloNagl = new Label { StyleId = "LblHazineHamloNagl", FontSize = 15, HorizontalOptions = LayoutOptions.Center };
            ((INameScope)nameScope).RegisterName("LblHazineHamloNagl", lblHazineHamloNagl);
            lblHazineHamloNagl.SetBinding(Label.TextProperty, new Binding("HazineHamloNagl", converter: lg, converterParameter: "ToPol", stringFormat: "هزینه حمل و نقل : {0} تومان"));
            priceLayout.Children.Add(lblHazineHamloNagl);

            var lblSumPrice = new Label { StyleId = "LblSumPrice", FontSize = 15, HorizontalOptions = LayoutOptions.Center };
            ((INameScope)nameScope).RegisterName("LblSumPrice", lblSumPrice);
            lblSumPrice.SetBinding(Label.TextProperty, new Binding("SumPrice", converter: lg, converterParameter: "ToPol", stringFormat: "مبلغ پرداختی : {0} تومان"));
            priceLayout.Children.Add(lblSumPrice);

            detailsLayout.Children.Add(priceLayout);
            detailsLayout.Children.Add(CreateSeparator(SeparatorColor));

            var descriptionLabel = new Label { FontSize = 10, Padding = new Thickness(5), TextColor = SecondaryTextColor };
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "DescriptionVisible");
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description", stringFormat: "توضیحات : {0}"));
            descriptionLabel.GestureRecognizers.Add(CreateTap(DescriptionVisibilityChange, 1));
            detailsLayout.Children.Add(descriptionLabel);
            detailsLayout.Children.Add(CreateSeparator(SeparatorColor));

            var statusLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5) };
            var statusLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            statusLabel.SetBinding(Label.TextProperty, "StatusTitle");
            statusLabel.GestureRecognizers.Add(CreateTap(EditStatusTitleTapped, 2));
            statusLayout.Children.Add(statusLabel);

            var paymentLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            paymentLabel.SetBinding(Label.TextProperty, "NahvePardakht");
            statusLayout.Children.Add(paymentLabel);
            detailsLayout.Children.Add(statusLayout);

            var trackingCodeLabel = new Label { FontSize = 13, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            trackingCodeLabel.SetBinding(Label.TextProperty, new Binding("CodeRahgiri2", stringFormat: "کدرهگیری پستی : {0}"));
            trackingCodeLabel.GestureRecognizers.Add(CreateTap(GoToPost, 1));
            detailsLayout.Children.Add(trackingCodeLabel);

            detailsFrame.Content = detailsLayout;
            layout.Children.Add(detailsFrame);

            return layout;
        }

        private IValueConverter GetConverter(string key)
        {
            object converter;
            if (!Resources.TryGetValue(key, out converter) && Application.Current != null)
                Application.Current.Resources.TryGetValue(key, out converter);
            return converter as IValueConverter;
        }

        private static TapGestureRecognizer CreateTap(EventHandler handler, int numberOfTaps)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = numberOfTaps };
            tap.Tapped += handler;
            return tap;
        }

        private static BoxView CreateSeparator(Color color)
        {
            return new BoxView { HeightRequest = 1, BackgroundColor = color, HorizontalOptions = LayoutOptions.FillAndExpand };
        }
    }
}
