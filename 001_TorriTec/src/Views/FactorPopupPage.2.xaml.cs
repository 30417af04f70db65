namespace TorriTec.Views
{
    using System.Collections.ObjectModel;
    using TorriTec.Converter;
    using TorriTec.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FactorPopupPage : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares one list.
        /// </summary>
        private static ObservableCollection<ProvinceItem> ProvinceItems { get; set; } = new ObservableCollection<ProvinceItem>();

        private static ObservableCollection<CityItem> CityItems { get; set; } = new ObservableCollection<CityItem>() { };

        private void InitializeComponent()
        {
            this.Resources = new ResourceDictionary
            {
                { "Lg", new LgConverter() }
            };
            this.BackgroundColor = Color.Transparent;

            var root = new StackLayout
            {
                BackgroundColor = new Color(0, 0, 0, 0.6)
            };

            var frame = new Frame
            {
                CornerRadius = 12,
                Margin = new Thickness(15),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var scroll = new ScrollView();

            FactorPopUp = new StackLayout
            {
                StyleId = "FactorPopUp"
            };

            var templateLoader = new ItemTemplateLoader
            {
                root = this
            };
            var itemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { itemTemplate, FactorPopUp, scroll, frame, root, this };
            BindableLayout.SetItemTemplate(FactorPopUp, itemTemplate);

            scroll.Content = FactorPopUp;
            frame.Content = scroll;
            root.Children.Add(frame);

            var pickerRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false
            };

            PickerProvince = new XPicker
            {
                StyleId = "PickerProvince",
                Title = "انتخاب استان و شهر"
            };
            PickerProvince.SelectedIndexChanged += this.PickerProvince_SelectedIndexChanged;
            pickerRow.Children.Add(PickerProvince);

            PickerCity = new XPicker
            {
                StyleId = "PickerCity",
                Title = "انتخاب شهر"
            };
            PickerCity.SelectedIndexChanged += this.PickerCity_SelectedIndexChanged;
            pickerRow.Children.Add(PickerCity);

            root.Children.Add(pickerRow);

            this.Content = root;
        }

        private sealed partial class ItemTemplateLoader
        {
            /// <summary>
            /// Filled after the template is built: the template, then its enclosing views from
            /// innermost out, ending with the page.
            /// </summary>
            internal object[] parentValues;

            internal FactorPopupPage root;
        }
    }
}
