using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using TorriTec.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    public partial class BasketFinalPage : ContentPage
    {
        static ObservableCollection<ProvinceItem> ProvinceItems { get; set; } = new ObservableCollection<ProvinceItem>();
        static ObservableCollection<CityItem> CityItems { get; set; } = new ObservableCollection<CityItem>();
        static ObservableCollection<NahvehErsalItem> NahvehErsalItems { get; set; } = new ObservableCollection<NahvehErsalItem>();
        static ObservableCollection<NahvehPardakhtItem> NahvehPardakhtItems { get; set; } = new ObservableCollection<NahvehPardakhtItem>();

        static int memPickerCityID = 0;
        static CustomerListItem memCustomer = null;
    }
}
