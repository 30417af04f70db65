using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace TorriTec.Views
{
    public partial class FactorPopupPage : ContentPage
    {
        public DataTemplate LoadDataTemplate => new DataTemplate(() =>
        {
            var PicImg = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 70,
                HeightRequest = 99,
                DownsampleToViewSize = true,
            };
            var tPic = new TapGestureRecognizer();
            tPic.Tapped += OnPicTapped;
            PicImg.GestureRecognizers.Add(tPic);
            PicImg.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Picture"));

            var SPic = new StackLayout
            {
                Padding = new Thickness(5),
                Children ={
                       PicImg
                   }
            };

            var tfSz = new TapGestureRecognizer();
            tfSz.NumberOfTapsRequired = 2;
            tfSz.Tapped += OnSizeChgTapped;

            var SFact = new StackLayout();
            SFact.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            SFact.GestureRecognizers.Add(tfSz);

            var lblCount = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            var fsCount = new FormattedString();
            fsCount.Spans.Add(new Span { Text = "کد ", FontSize = 9, });
            var spCode = new Span { FontSize = 9 };
            spCode.SetBinding(Span.TextProperty, new Binding("CodeGrp"));
            fsCount.Spans.Add(spCode);
            fsCount.Spans.Add(new Span { Text = " تعداد ", FontSize = 9, });
            var spCount = new Span { FontSize = 9 };
            spCount.SetBinding(Span.TextProperty, new Binding("Count"));
            fsCount.Spans.Add(spCount);
            fsCount.Spans.Add(new Span { Text = " عدد ", FontSize = 9, });
            var spSize = new Span { FontSize = 9 };
            spSize.SetBinding(Span.TextProperty, new Binding("SizeSt"));
            fsCount.Spans.Add(spSize);
            lblCount.FormattedText = fsCount;
            SFact.Children.Add(lblCount);

            var lblPrice = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            var fsPrice = new FormattedString();
            fsPrice.Spans.Add(new Span { Text = " مبلغ ", FontSize = 10, });
            var lgConverter = (IValueConverter)(Resources.ContainsKey("Lg") ? Resources["Lg"] : App.Current.Resources["Lg"]);
            var spPrice = new Span { FontSize = 10 };
            spPrice.SetBinding(Span.TextProperty, new Binding("Price", converter: lgConverter, converterParameter: "ToPol"));
            fsPrice.Spans.Add(spPrice);
            fsPrice.Spans.Add(new Span { Text = " تومان ", FontSize = 10, });
            lblPrice.FormattedText = fsPrice;
            SFact.Children.Add(lblPrice);
            SPic.Children.Add(SFact);
            return SPic;
        });
    }
}
