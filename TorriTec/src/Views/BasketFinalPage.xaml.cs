/*
 * Collects the delivery address, sender, shipping method and payment method for the basket, shows
 * the backend's final price, and sends the order. The constructor fills the pickers from lists
 * that are static and so shared by every instance of the page, restores a remembered or picked
 * customer, and starts a price calculation. Choosing a province loads its cities, and changing the
 * shipping method posts the choice before the price is calculated again. The pay button validates
 * the fields, recalculates the price and waits on IsOKGo, then posts the order with the page's
 * random key and opens the returned payment link. The back button saves the entered customer in a
 * static field for the next instance.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using TorriTec.Models;
using TorriTec.Popups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketFinalPage : ContentPage
    {
        /// <summary>
        /// Static lists, so they outlive the page: a later instance reuses provinces and shipping
        /// methods that are already loaded. The pickers use these collections as ItemsSource, so
        /// items added later show up in the pickers without rebinding.
        /// </summary>
        static ObservableCollection<ProvinceItem> ProvinceItems { get; set; } = new ObservableCollection<ProvinceItem>();
        static ObservableCollection<CityItem> CityItems { get; set; } = new ObservableCollection<CityItem>();
        static ObservableCollection<NahvehErsalItem> NahvehErsalItems { get; set; } = new ObservableCollection<NahvehErsalItem>();
        static ObservableCollection<NahvehPardakhtItem> NahvehPardakhtItems { get; set; } = new ObservableCollection<NahvehPardakhtItem>();

        /// <summary>
        /// The city to select once the city list of the chosen province has arrived. It comes from
        /// a picked or remembered customer, and the constructor and the clear button set it back to
        /// 0.
        /// </summary>
        static int memPickerCityID = 0;
        /// <summary>
        /// Written only by the back button and read only by the constructor, so fields typed before
        /// leaving appear again the next time the page opens.
        /// </summary>
        static CustomerListItem memCustomer = null;

        /// <summary>
        /// Made once per page instance in the constructor and sent unchanged with every order
        /// attempt from this instance.
        /// </summary>
        private readonly string randomkey;
        private readonly LgC Lg = new LgC();
        /// <summary>
        /// Set when the user opens the province picker. It makes the province handler open the city
        /// popup as soon as the cities arrive, instead of selecting memPickerCityID. The province
        /// handler clears it again.
        /// </summary>
        private bool CityFire = false;
        /// <summary>
        /// False while CalculatePrice waits on the backend or after a failed or mismatched result.
        /// True only after a price came back matching the basket. OnButtonPayClick polls it.
        /// </summary>
        private bool IsOKGo = false;
        
        public BasketFinalPage()
        {
            InitializeComponent();
            // Each picker shows the Title of its items, and its selection is the item object
            // itself, cast back to the item type by the handlers.
            PickerProvince.ItemsSource = ProvinceItems;
            PickerProvince.ItemDisplayBinding = new Binding("Title");
            PickerProvince.SelectedItem = new Binding("ID");
            PickerCity.ItemsSource = CityItems;
            PickerCity.ItemDisplayBinding = new Binding("Title");
            PickerCity.SelectedItem = new Binding("ID");
            PickerNahvehErsal.ItemsSource = NahvehErsalItems;
            PickerNahvehErsal.ItemDisplayBinding = new Binding("Title");
            PickerNahvehErsal.SelectedItem = new Binding("ID");
            PickerNahvehPardakht.ItemsSource = NahvehPardakhtItems;
            PickerNahvehPardakht.ItemDisplayBinding = new Binding("Title");
            PickerNahvehPardakht.SelectedItem = new Binding("ID");
            // Provinces are fetched only while the shared list is empty, so at most one successful
            // fetch per app run fills it. The fetch is queued on the main thread and awaits the
            // network, so it finishes after the constructor returns.
            if (ProvinceItems.Count == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var getresp = await App.rcs.ClientPostAsync<NullRequest, ProvinceResponse>("loadprovince");
                    if (getresp != null && getresp.Status && getresp.Items != null)
                    {
                        foreach (var readitem in getresp.Items)
                        {
                            ProvinceItems.Add(readitem);
                        }
                    } 
                });
            }
            // When the shipping methods are fetched now, the first one is selected after they
            // arrive. When they are already cached, index 0 is selected at once.
            if (NahvehErsalItems.Count == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var getresp = await App.rcs.ClientPostAsync<NullRequest, NahvehErsalResponse>("nahvehersal");
                    if (getresp != null && getresp.Status && getresp.Items != null)
                    {
                        foreach (var readitem in getresp.Items)
                        {
                            NahvehErsalItems.Add(readitem);
                        }
                        if (PickerNahvehErsal.Items.Count > 0)
                        {
                            PickerNahvehErsal.SelectedIndex = 0;
                        }
                    }
                });
            }
            else
            {
                PickerNahvehErsal.SelectedIndex = 0;
            }
            // Unlike provinces and shipping methods, payment methods are emptied and fetched again
            // on every page open. Clearing first keeps the shared list from holding duplicates.
            NahvehPardakhtItems.Clear();
            Device.BeginInvokeOnMainThread(async () =>
            {
                var getresp = await App.rcs.ClientPostAsync<NullRequest, NahvehPardakhtResponse>("nahvehpardakht");
                if (getresp != null && getresp.Status && getresp.Items != null)
                {
                    foreach (var readitem in getresp.Items)
                    {
                        NahvehPardakhtItems.Add(readitem);
                    }
                    if (PickerNahvehPardakht.Items.Count > 0)
                    {
                        PickerNahvehPardakht.SelectedIndex = 0;
                    }
                }
            });
            // LoadCustomerInfo
            MessagingCenter.Subscribe<StarLoadCustomersPage, CustomerListItem>(this, "LoadCustomerInfo", (sender, arg) =>
            {
                // Runs when a customer is picked on StarLoadCustomersPage. Setting the province
                // index starts the city fetch, which is queued and awaits the network, so
                // memPickerCityID, set on the next lines, is already in place when that fetch
                // selects the city.
                CustomerListItem readitem = arg;
                EntryMobile.Text = readitem.Mobile;
                EntryNameFamily.Text = readitem.NameFamily;
                PickerProvince.SelectedIndex = GetProvinceIndexFromID(readitem.ProvinceID);
                memPickerCityID = readitem.CityID;
                EntryAddress.Text = readitem.Address;
                EntryPostalCode.Text = readitem.PostalCode;
                PickerNahvehErsal.SelectedIndex = 0;
                // The section for picking a saved customer is hidden once one has been applied.
                Stack0.IsVisible = false;
            });
            // Cleared first, so a city from an earlier instance cannot be selected unless
            // memCustomer supplies it below.
            memPickerCityID = 0;
            if (memCustomer != null)
            {
                EntryMobile.Text = memCustomer.Mobile;
                EntryNameFamily.Text = memCustomer.NameFamily;
                // The province is found only if the shared province list is already loaded.
                // Otherwise the index is -1 and no province is selected.
                PickerProvince.SelectedIndex = GetProvinceIndexFromID(memCustomer.ProvinceID);
                memPickerCityID = memCustomer.CityID;
                EntryAddress.Text = memCustomer.Address;
                EntryPostalCode.Text = memCustomer.PostalCode;
            }
            var profile = MainPageInto.GetProfile;
            if (profile != null)
            {
                EntrySenderMobile.Text = profile.SenderMobile;
                EntrySenderName.Text = profile.SenderNamefamily;
                // The colleague switch starts on only when the profile gives both a sender mobile
                // and a sender name.
                SwitchIsHamkar.IsToggled = (!string.IsNullOrEmpty(EntrySenderMobile.Text) && !string.IsNullOrEmpty(EntrySenderName.Text));
            }
            // The first price calculation runs at once. The pay button is enabled only after it
            // returns a payable amount above zero.
            CalculatePrice();
            // The alert label's red channel moves between 0 and 1 over 1000 ms and repeats without
            // end. It stops only through the AbortAnimation calls made when the page is closed.
            var animation = new Animation(v => LabelAlert.TextColor =
     Color.FromRgb(v, 0, 0), 0, 1, Easing.SinInOut);

            // start animation
            animation.Commit(LabelAlert, "AnimationLabelAlert", length: 1000,
                repeat: () => true);
            randomkey = Lg.MakeRandom(12);

        }

        /// <summary>
        /// Asks the backend to price BasketPage.basketfi and shows the result. The price area is
        /// greyed out and IsOKGo cleared until an answer arrives. With finallevel true (the pay
        /// path), the area stays disabled after success, and the pay handler enables it again
        /// itself.
        /// </summary>
        protected void CalculatePrice(bool finallevel = false)
        {
            ActivityIndicatorCalculatePrice.IsRunning = true;
            StackLayoutCalculatePrice.IsEnabled = false;
            StackLayoutCalculatePrice.Opacity = 0.2;
            IsOKGo = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                var getItems = await App.rcs.ClientPostAsync<BasketRequest, BasketResponse>("basketfinal", new BasketRequest() { BasketFItem = BasketPage.basketfi });
                if (getItems != null && getItems.Status)
                {
                    // The backend's item count and total must equal the local basket's. If either
                    // differs, the basket is marked and the page is closed instead of showing a
                    // price.
                    if (getItems.CountSum != BasketPage.basketfi.SumCount || getItems.SumPrice != BasketPage.basketfi.SumAllPrice)
                    {
                        DependencyService.Get<IToast>().Show("متاسفانه مشکلی در موجودی سبد خرید شما با سایت وجود دارد. لطفاً سبد خرید را مجدد بررسی نمائید");
                        // BasketIDs and BasketCounts are comma lists read in parallel by index.
                        // For example, with IDs "5,9" and counts "2,1", a basket item with SPID 9
                        // and count 3 gets UpdatedInvoice 1 and a red background, and an item with
                        // SPID 5 and count 2 is left alone.
                        List<string> BasketIDsList = getItems.BasketIDs.Split(',').ToList();
                        List<string> BasketCountsList = getItems.BasketCounts.Split(',').ToList();
                        foreach (var itm in MainPageInto.BasketItems)
                        {
                            // Only items with a count are checked. A counted item whose SPID is
                            // not in the list is also marked, with UpdatedInvoice 0.
                            if (itm.BasketCount > 0)
                            {
                                bool IsOke = false;
                                int UpdatedInvoice = 0;
                                for (int i = 0; i < BasketIDsList.Count; i++)
                                {
                                    if (BasketIDsList[i] == itm.SPID.ToString())
                                    {
                                        if (BasketCountsList[i] == itm.BasketCount.ToString())
                                        {
                                            IsOke = true;
                                        }
                                        else
                                        {
                                            UpdatedInvoice = Convert.ToInt32(BasketCountsList[i]);
                                        }
                                    }
                                }
                                if (!IsOke)
                                {
                                    itm.BackColor = "#feb4b4";
                                    itm.UpdatedInvoice = UpdatedInvoice;
                                }
                            }
                        }
                        // The page flag is cleared and the animation stopped before the modal page
                        // closes. The return skips all price labels, and IsOKGo stays false.
                        App.IsShowBasketFinalPage = false;
                        LabelAlert.AbortAnimation("AnimationLabelAlert");
                        await Navigation.PopModalAsync();
                        return;
                    }

                    // The gross total is shown as its own line only when a discount applies.
                    // Otherwise the discount button invites the user to enter a code.
                    if (getItems.DiscountPrice > 0)
                    {
                        BasketSums.Text = string.Format("جمع مبلغ کل : {0} تومان", Lg.ToPol(getItems.SumPrice));
                        BasketSums.IsVisible = true;
                        ButtonDiscount.Text = string.Format("مبلغ تخفیف : {0} تومان", Lg.ToPol(getItems.DiscountPrice));
                    }
                    else
                    {
                        BasketSums.Text = "";
                        BasketSums.IsVisible = false;
                        ButtonDiscount.Text = "اگر کد تخفیف دارید وارد نمائید";
                    }
                    if (getItems.PostalPrice > 0)
                    {
                        BasketPostal.Text = "هزینه ارسال با " + getItems.PostalTitle + " : " + Lg.ToPol(getItems.PostalPrice) + " تومان";
                        BasketPostal.IsVisible = true;
                    }
                    else
                    {
                        BasketPostal.Text = "";
                        BasketPostal.IsVisible = false;
                    }
                    // OnButtonPayClick reads the amount it sends back out of this label's text, so
                    // any change to this text format changes the order amount.
                    BasketSumsFinal.Text = string.Format("مبلغ قابل پرداخت : {0} تومان", Lg.ToPol(getItems.SumPriceFinal));
                    BasketSumsFinalHorofi.Text = string.Format("{0} تومان", getItems.SumPriceFinalHorofi);
                    if (!finallevel)
                    {
                        // The pay button is only ever enabled here, never disabled, so a zero
                        // total leaves it in its earlier state.
                        if (getItems.SumPriceFinal > 0)
                        {
                            ButtonPay.IsEnabled = true;
                        }
                        ActivityIndicatorCalculatePrice.IsRunning = false;
                        StackLayoutCalculatePrice.IsEnabled = true;
                        StackLayoutCalculatePrice.Opacity = 1;
                    }
                    IsOKGo = true;
                }
                else
                {
                    // No price came back: the area is given back, so the user can change the order and try again.
                    ActivityIndicatorCalculatePrice.IsRunning = false;
                    StackLayoutCalculatePrice.IsEnabled = true;
                    StackLayoutCalculatePrice.Opacity = 1;
                }
            });
        }
        /// <summary>
        /// The section to toggle is named by the CommandParameter of the label's first tap
        /// recognizer. Names other than the four listed, or a label with no recognizer, change
        /// nothing.
        /// </summary>
        protected void ShowHideStackTapped(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            if (label.GestureRecognizers.Count > 0)
            {
                TapGestureRecognizer tap = (TapGestureRecognizer)label.GestureRecognizers[0];
                string stackName = (string)tap.CommandParameter;
                switch (stackName)
                {
                    case "Stack0":
                        Stack0.IsVisible = !Stack0.IsVisible;
                        break;
                    case "StackA":
                        StackA.IsVisible = !StackA.IsVisible;
                        break;
                    case "StackB":
                        StackB.IsVisible = !StackB.IsVisible;
                        break;
                    case "StackC":
                        StackC.IsVisible = !StackC.IsVisible;
                        break;
                }
            }
        }
        /// <summary>
        /// Opens a searchable popup in place of the native province list. The IsEnabled check and
        /// the disabling below keep a second focus from opening another popup while one is showing.
        /// </summary>
        protected async void PickerProvince_Focused(object sender, EventArgs e)
        {
            CityFire = true;
            var picker = (XPicker)sender;
            if (picker.Items.Count == 0)
            {
                picker.Unfocus();
                return;
            }
            if (!picker.IsEnabled)
                return;
            picker.IsEnabled = false;
            ObservableCollection<XPickerItem> xpikeritem = new ObservableCollection<XPickerItem>();
            foreach (var itm in picker.ItemsSource)
            {
                xpikeritem.Add(new XPickerItem() { ID = ((ProvinceItem)itm).ID, Title = ((ProvinceItem)itm).Title });
            }
            object xpickerresult = await new XPickerPopup(picker.Title, xpikeritem, "جستجوی استان", "لغو").Show();
            // A null result means the popup was cancelled. Otherwise the list item with the same
            // ID and Title is selected, which raises SelectedIndexChanged when the selection
            // changes.
            if (xpickerresult != null)
            {
                XPickerItem xpres = (XPickerItem)xpickerresult;
                foreach (var itm in picker.ItemsSource)
                {
                    if (((ProvinceItem)itm).ID == xpres.ID && ((ProvinceItem)itm).Title == xpres.Title)
                    {
                        picker.SelectedItem = itm;
                        break;
                    }
                }
            }
            picker.IsEnabled = true;
        }
        protected void PickerProvince_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any province change, including -1 from the clear button, empties the shared city
            // list, hides the city picker and sets shipping to its first entry. Cities are fetched
            // only for a province ID above 0.
            CityItems.Clear();
            PickerCity.IsVisible = false;
            PickerNahvehErsal.SelectedIndex = 0;
            ProvinceItem selectedProvince = (ProvinceItem)PickerProvince.SelectedItem;
            if (selectedProvince != null && selectedProvince.ID > 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var getresp = await App.rcs.ClientPostAsync<CityRequest, CityResponse>("loadcity", new CityRequest() { ProvinceID = selectedProvince.ID });
                    if (getresp != null && getresp.Status && getresp.Items != null)
                    {
                        foreach (var readitem in getresp.Items)
                        {
                            CityItems.Add(readitem);
                        }
                        PickerCity.IsVisible = true;
                        // After a user-chosen province, the city popup opens at once. Otherwise
                        // the remembered city is selected, or nothing (-1) if its ID is not in the
                        // new list.
                        if (CityFire)
                        {
                            CityFire = false;
                            PickerCity_Focused(PickerCity, e);
                        }
                        else
                        {
                            PickerCity.SelectedIndex = GetCityIndexFromID(memPickerCityID);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Same popup flow as the province picker, built from the shared city list. The city found
        /// by ID and Title becomes the selection.
        /// </summary>
        protected async void PickerCity_Focused(object sender, EventArgs e)
        {
            var picker = (XPicker)sender;
            if (picker.Items.Count == 0)
            {
                picker.Unfocus();
                return;
            }
            picker.IsEnabled = false;
            ObservableCollection<XPickerItem> xpikeritem = new ObservableCollection<XPickerItem>();
            foreach (var itm in picker.ItemsSource)
            {
                xpikeritem.Add(new XPickerItem() { ID = ((CityItem)itm).ID, Title = ((CityItem)itm).Title });
            }
            object xpickerresult = await new XPickerPopup(picker.Title, xpikeritem, "جستجوی شهر", "لغو").Show();
            if (xpickerresult != null)
            {
                XPickerItem xpres = (XPickerItem)xpickerresult;
                foreach (var itm in picker.ItemsSource)
                {
                    if (((CityItem)itm).ID == xpres.ID && ((CityItem)itm).Title == xpres.Title)
                    {
                        picker.SelectedItem = itm;
                        break;
                    }
                }
            }
            picker.IsEnabled = true;
        }
        private async void OnButtonDiscount(object sender, EventArgs e)
        {
            // A blank or cancelled entry does nothing. Otherwise the code is posted to the backend
            // and the price is calculated again.
            string result = await new DisplayPromptPopup("", "لطفاً کد تخفیف را وارد نمائید؟", "اعمال", "لغو", "کد تخفیف", 20)
            .Show();
            if (!string.IsNullOrWhiteSpace(result))
            {
                ActivityIndicatorCalculatePrice.IsRunning = true;
                StackLayoutCalculatePrice.IsEnabled = false;
                StackLayoutCalculatePrice.Opacity = 0.2;
                DiscountRequest req = new DiscountRequest() { TCode = result };
                var getresult = await App.rcs.ClientPostAsync<DiscountRequest, StatusResponse>("discountadd", req);
                if (getresult != null && getresult.Status)
                {
                    await new DisplayAlertPopup("موفق", "کد تخفیف مورد قبول واقع شد. مبلغ تخفیف در سبد خرید شما باید اعمال گردد", "بله متوجه شدم", "", 3)
                        .Show();
                }
                else
                {
                    await new DisplayAlertPopup("خطا", "کد تخفیف مورد قبول واقع نشد. لطفاً با پشتیبانی تماس بگیرید", "بله متوجه شدم", "", 1)
                        .Show();
                }
                // Recalculated in both outcomes. The discount shows through the DiscountPrice of
                // the next basketfinal answer, not through this response.
                CalculatePrice();
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // The entered customer is saved so the next instance can restore it. Province and city
            // are stored as IDs, 0 when nothing is selected.
            memCustomer = new CustomerListItem()
            {
                Mobile = EntryMobile.Text,
                NameFamily = EntryNameFamily.Text,
                ProvinceID = GetProvinceIDFromIndex(PickerProvince.SelectedIndex),
                CityID = GetCityIDFromIndex(PickerCity.SelectedIndex),
                Address = EntryAddress.Text,
                PostalCode = EntryPostalCode.Text
            };
            App.IsShowBasketFinalPage = false;
            LabelAlert.AbortAnimation("AnimationLabelAlert");
            Navigation.PopModalAsync();
            // Returning true stops the default back handling, since the modal page is closed just
            // above.
            return true;
        }
        private async void OnStarLoadAddressClicked(object sender, EventArgs e)
        {
            // The customer chosen on that page comes back through the LoadCustomerInfo message
            // subscribed in the constructor.
            await Navigation.PushModalAsync(new StarLoadCustomersPage(), false);
        }
        /// <summary>
        /// Returns the position of the province with this ID, or -1 when none matches, including
        /// while the list is still empty. The loop bound is the picker's item count, which is built
        /// from ProvinceItems.
        /// </summary>
        private int GetProvinceIndexFromID(int ProvinceID)
        {
            for (var i = 0; i < PickerProvince.Items.Count; i++)
            {
                if (ProvinceItems[i].ID == ProvinceID)
                {
                    return i;
                }
            }
            return -1;
        }
        private int GetProvinceIDFromIndex(int ProvinceIndex)
        {
            // Returns 0 for -1 or any index past the end of the list, and the same 0 is used
            // elsewhere as "no province".
            return ProvinceIndex > -1 && ProvinceItems.Count > ProvinceIndex ? ProvinceItems[ProvinceIndex].ID : 0;
        }
        /// <summary>
        /// Returns the position of the city with this ID, or -1 when none matches, including while
        /// the list is still empty. The loop bound is the picker's item count, which is built from
        /// CityItems.
        /// </summary>
        private int GetCityIndexFromID(int CityID)
        {
            for (var i = 0; i < PickerCity.Items.Count; i++)
            {
                if (CityItems[i].ID == CityID)
                {
                    return i;
                }
            }
            return -1;
        }
        private int GetCityIDFromIndex(int CityIndex)
        {
            // Returns 0 for -1 or any index past the end of the list, and the same 0 is used
            // elsewhere as "no city".
            return CityIndex > -1 && CityItems.Count > CityIndex ? CityItems[CityIndex].ID : 0;
        }
        protected async void PickerNahvehErsal_SelectedIndexChanged(object sender, EventArgs e)
        {
            NahvehErsalItem selectedNahvehErsal = (NahvehErsalItem)PickerNahvehErsal.SelectedItem;
            CityItem selectedCity = PickerCity.SelectedIndex > -1 ? (CityItem)PickerCity.SelectedItem : null;
            int cityID = selectedCity != null ? selectedCity.ID : 0;
            // Shipping method ID 3 is allowed only with city ID 2. Otherwise an alert shows and
            // the picker goes back to index 0, which runs this handler again for that entry when
            // the index actually changes.
            if (selectedNahvehErsal.ID == 3 && cityID != 2)
            {
                await new DisplayAlertPopup("توجه", "امکان ارسال پیک موتوری فقط برای شهر تبریز وجود دارد. ابتدا شهر را انتخاب نمائید.", "بله متوجه شدم", "", 1)
                .Show();
                PickerNahvehErsal.SelectedIndex = 0;
                return;
            }
            ActivityIndicatorCalculatePrice.IsRunning = true;
            StackLayoutCalculatePrice.IsEnabled = false;
            StackLayoutCalculatePrice.Opacity = 0.2;
            NahvehErsalItem req = new NahvehErsalItem() { ID = selectedNahvehErsal.ID, Title = selectedNahvehErsal.Title };
            // The chosen method is posted before the price is recalculated, so the next
            // basketfinal answer can include its postage. A toast shows only when an answer
            // arrives with a false status. A null answer shows nothing, and the price is
            // recalculated either way.
            var getresult = await App.rcs.ClientPostAsync<NahvehErsalItem, StatusResponse>("nahvehersalchange", req);
            if (getresult != null)
            {
                if (!getresult.Status)
                {
                    DependencyService.Get<IToast>().Show("نحوه ارسال مورد قبول واقع نشد. لطفاً با پشتیبانی تماس بگیرید");
                }
            }
            CalculatePrice();
        }
        private void OnButtonClearClick(object sender, EventArgs e)
        {
            // Clearing the paste box raises PasteTextChanged with empty text, which does nothing
            // because of its length check. Setting the province to -1 also empties and hides the
            // city picker.
            EntryPasteAll.Text = "";
            EntryMobile.Text = "";
            EntryNameFamily.Text = "";
            PickerProvince.SelectedIndex = -1;
            memPickerCityID = 0;
            EntryAddress.Text = "";
            EntryPostalCode.Text = "";
            PickerNahvehErsal.SelectedIndex = 0;
        }
        /// <summary>
        /// Splits pasted free text into mobile, postal code and address. Texts of 9 characters or
        /// fewer are ignored.
        /// </summary>
        private void PasteTextChanged(object sender, TextChangedEventArgs e)
        {
            var newText = e.NewTextValue;
            if (newText.Length > 9)
            {
                try
                {
                    // The address words and colons become spaces, line breaks become spaces, and
                    // both kinds of comma and the period become '-'.
                    string s = newText.Replace("آدرس", " ").Replace("ادرس", " ").Replace(":", " ");
                    s = s.Replace(Convert.ToChar(10).ToString(), " ").Replace(Convert.ToChar(13).ToString(), " ");
                    s = s.Replace(",", "-").Replace("،", "-").Replace(".", "-");
                    // Each pass turns a run of n spaces into about n/2 spaces, rounded up. Five
                    // passes reduce runs of up to 32 spaces to one, for example 32, 16, 8, 4, 2,
                    // 1.
                    s = s.Replace("  ", " ").Replace("  ", " ").Replace("  ", " ").Replace("  ", " ").Replace("  ", " ");
                    s = s.Replace(" -", "-").Replace("- ", "-").Replace("-", " - ").Trim();
                    string mobile = Lg.GetMobile(s.Replace(" ", ""));
                    // The postal code is the text after the marker word, up to a ']'. The ']' is
                    // appended so the tag always has an end even when the text has none.
                    string postal = Lg.GetBetweenTag(Lg.FarsiProblem(s.Replace(" ", "")) + "]", "پست", "]");
                    if (postal.Length > 15)
                    {
                        postal = postal.Substring(0, 15);
                    }
                    postal = Lg.ToNumberStr(postal);
                    // After cutting to 15 characters and keeping the digits, only exactly 10
                    // digits count as a postal code.
                    if (postal.Length != 10)
                    {
                        postal = "";
                    }
                    // Found numbers are removed from the address in both the plain form and the
                    // ToFarsiNumber form, since either form may have been pasted.
                    if (!string.IsNullOrEmpty(mobile))
                    {
                        s = s.Replace(mobile, "").Replace(Lg.ToFarsiNumber(mobile), "");
                    }
                    if (!string.IsNullOrEmpty(postal))
                    {
                        s = s.Replace(postal, "").Replace(Lg.ToFarsiNumber(postal), "");
                    }
                    // The mobile and postal fields are filled only when empty, so typed values
                    // win. The address field is always replaced.
                    if (string.IsNullOrEmpty(EntryMobile.Text))
                    {
                        EntryMobile.Text = mobile;
                    }
                    if (string.IsNullOrEmpty(EntryPostalCode.Text))
                    {
                        EntryPostalCode.Text = postal;
                    }
                    EntryAddress.Text = s;
                }
                catch { }
            }
        }

        /// <summary>
        /// Same popup flow as the province picker, for shipping methods. Choosing an entry raises
        /// PickerNahvehErsal_SelectedIndexChanged, which posts it and recalculates the price.
        /// </summary>
        protected async void PickerNahvehErsal_Focused(object sender, EventArgs e)
        {
            XPicker xpicker = (XPicker)sender;
            if (xpicker.Items.Count == 0)
            {
                xpicker.Unfocus();
                return;
            }
            if (!xpicker.IsEnabled) return;
            xpicker.IsEnabled = false;
            var xpikeritem = new ObservableCollection<XPickerItem>();
            foreach (NahvehErsalItem itm in xpicker.ItemsSource)
            {
                xpikeritem.Add(new XPickerItem { ID = itm.ID, Title = itm.Title });
            }
            var xpickerresult = await new XPickerPopup(xpicker.Title, xpikeritem, "", "لغو").Show();
            if (xpickerresult != null)
            {
                XPickerItem xpres = (XPickerItem)xpickerresult;
                foreach (NahvehErsalItem itm in xpicker.ItemsSource)
                {
                    if (itm.ID == xpres.ID && itm.Title == xpres.Title)
                    {
                        xpicker.SelectedItem = itm;
                        break;
                    }
                }
            }
            xpicker.IsEnabled = true;
        }

        /// <summary>
        /// Same popup flow for payment methods. Only the local selection changes, and the chosen
        /// method's ID and Key are sent with the order.
        /// </summary>
        protected async void PickerNahvehPardakht_Focused(object sender, EventArgs e)
        {
            XPicker xpicker = (XPicker)sender;
            if (xpicker.Items.Count == 0)
            {
                xpicker.Unfocus();
                return;
            }
            if (!xpicker.IsEnabled) return;
            xpicker.IsEnabled = false;
            var xpikeritem = new ObservableCollection<XPickerItem>();
            foreach (NahvehPardakhtItem itm in xpicker.ItemsSource)
            {
                xpikeritem.Add(new XPickerItem { ID = itm.ID, Title = itm.Title });
            }
            var xpickerresult = await new XPickerPopup(xpicker.Title, xpikeritem, "", "لغو").Show();
            if (xpickerresult != null)
            {
                XPickerItem xpres = (XPickerItem)xpickerresult;
                foreach (NahvehPardakhtItem itm in xpicker.ItemsSource)
                {
                    if (itm.ID == xpres.ID && itm.Title == xpres.Title)
                    {
                        xpicker.SelectedItem = itm;
                        break;
                    }
                }
            }
            xpicker.IsEnabled = true;
        }

        private async void OnButtonPayClick(System.Object sender, System.EventArgs e)
        {

            // Spaces are removed from the phone numbers and postal code, and apostrophes in the
            // address become spaces, before the checks below.
            string mobile = EntryMobile.Text;
            if (! string.IsNullOrEmpty(mobile))
            {
                mobile = mobile.Replace(" ", "");
            }

            string namefamily = EntryNameFamily.Text;

            Models.ProvinceItem selectedProvince = PickerProvince.SelectedIndex > -1 ? (Models.ProvinceItem)PickerProvince.SelectedItem : null;
            int provinceID = selectedProvince != null ? selectedProvince.ID : 0;

            Models.CityItem selectedCity = PickerCity.SelectedIndex > -1 ? (Models.CityItem)PickerCity.SelectedItem : null;
            int cityID = selectedCity != null ? selectedCity.ID : 0;

            string address = EntryAddress.Text;
            if (!string.IsNullOrEmpty(address))
            {
                address = address.Replace("'", " ");
            }

            string postalcode = EntryPostalCode.Text;
            if (!string.IsNullOrEmpty(postalcode))
            {
                postalcode = postalcode.Replace(" ", "");
            }

            string sendermobile = EntrySenderMobile.Text;
            if (!string.IsNullOrEmpty(sendermobile))
            {
                sendermobile = sendermobile.Replace(" ", "");
            }

            string sendername = EntrySenderName.Text;

            Models.NahvehErsalItem selectedNahvehErsal = PickerNahvehErsal.SelectedIndex > -1 ? (Models.NahvehErsalItem)PickerNahvehErsal.SelectedItem : null;
            int NahvehErsalID = selectedNahvehErsal != null ? selectedNahvehErsal.ID : 0;

            Models.NahvehPardakhtItem selectedNahvehPardakht = PickerNahvehPardakht.SelectedIndex > -1 ? (Models.NahvehPardakhtItem)PickerNahvehPardakht.SelectedItem : null;
            int NahvehPardakhtID = selectedNahvehPardakht != null ? selectedNahvehPardakht.ID : 0;
            string NahvehPardakhtKey = selectedNahvehPardakht != null ? selectedNahvehPardakht.Key : "";

            // The checks run in screen order, and the first failure shows an alert and stops the
            // click. Where possible, focus moves to the field that failed.
            if (! Lg.Checkmobile(mobile))
            {
                await new DisplayAlertPopup("توجه", "لطفاً موبایل را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryMobile.Focus();
                return;
            }

            // A name of 5 to 30 characters passes, since 4 or fewer fails.
            if (string.IsNullOrEmpty(namefamily) || (! string.IsNullOrEmpty(namefamily) && (namefamily.Length <= 4 || namefamily.Length > 30)))
            {
                await new DisplayAlertPopup("توجه", "لطفاً نام و نام خانوادگی را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryNameFamily.Focus();
                return;
            }

            if (provinceID <= 0)
            {
                await new DisplayAlertPopup("توجه", "لطفاً استان را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                return;
            }

            if (cityID <= 0)
            {
                await new DisplayAlertPopup("توجه", "لطفاً شهر را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                return;
            }

            // An address needs at least 16 characters. An empty postal code is allowed, but a
            // given one must have exactly 10 characters.
            if (string.IsNullOrEmpty(address) || (!string.IsNullOrEmpty(address) && address.Length < 16))
            {
                await new DisplayAlertPopup("توجه", "لطفاً آدرس را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryAddress.Focus();
                return;
            }

            if (!string.IsNullOrEmpty(postalcode))
            {
                if (postalcode.Length != 10)
                {
                    await new DisplayAlertPopup("توجه", "لطفاً کدپستی ده رقمی را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                    EntryPostalCode.Focus();
                    return;
                }
            }

            // Sender details are checked only for a colleague order (sender name 5 to 40
            // characters). Otherwise they are sent empty, even if filled in.
            if (SwitchIsHamkar.IsToggled)
            {
                if (! Lg.Checkmobile(sendermobile))
                {
                    await new DisplayAlertPopup("توجه", "لطفاً موبایل فرستنده را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                    EntrySenderMobile.Focus();
                    return;
                }

                if (string.IsNullOrEmpty(sendername) || (!string.IsNullOrEmpty(sendername) && (sendername.Length < 5 || sendername.Length > 40)))
                {
                    await new DisplayAlertPopup("توجه", "لطفاً نام فرستنده یا نام فروشگاه را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                    EntrySenderName.Focus();
                    return;
                }
            }
            else
            {
                sendermobile = "";
                sendername = "";
            }

            if (NahvehErsalID <= 0)
            {
                await new DisplayAlertPopup("توجه", "لطفاً نحوه ارسال را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                PickerNahvehErsal.Focus();
                return;
            }

            // Repeats the shipping handler's rule, because the city can change after the method
            // was chosen.
            if (NahvehErsalID == 3 && cityID != 2)
            {
                await new DisplayAlertPopup("توجه", "برای انتخاب پیک موتوری لطفاً شهر تبریز را در آدرس انتخاب نمائید", "بله متوجه شدم", "", 1).Show();
                return;
            }

            if (NahvehPardakhtID <= 0)
            {
                await new DisplayAlertPopup("توجه", "لطفاً نحوه پرداخت را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                PickerNahvehPardakht.Focus();
                return;
            }

            // The amount comes from the final price label, not from the last backend answer. When
            // it is 0, the click ends without a message.
            long sumPrice = Convert.ToInt64(Lg.ToNumberStr(BasketSumsFinal.Text));

            string fStatus = "";
            // The checkbox sends FStatus "1". Without it, FStatus is empty.
            if (CheckBoxBasketRezerv.IsChecked)
            {
                fStatus = "1";
            }

            if (sumPrice > 0)
            {
                ButtonPay.IsEnabled = false;
                // The price is recalculated right before ordering, so a basket that changed on the
                // backend closes the page instead of being ordered. finallevel keeps the price
                // area disabled during the wait.
                CalculatePrice(true);

                int timeout = 600; // 600 x 100 == 60000 ms -> 1 min
                // The loop ends as soon as the recalculation succeeds. If it fails, IsOKGo stays
                // false and the loop runs to its limit.
                while (!IsOKGo && (timeout > 0))
                {
                    await Task.Delay(100);
                    --timeout;
                }
                ButtonPay.IsEnabled = true;
                // The order is sent only when the last recalculation matched the basket.
                if (IsOKGo && !string.IsNullOrEmpty(randomkey))
                {

                    SaveFactorRequest order = new SaveFactorRequest()
                    {
                        Customer = new CustomerListItem()
                        {
                            Mobile = mobile,
                            NameFamily = namefamily,
                            ProvinceID = provinceID,
                            CityID = cityID,
                            Address = address,
                            PostalCode = postalcode
                        },
                        SenderMobile = sendermobile,
                        SenderNamefamily = sendername,
                        NahvehErsalID = NahvehErsalID,
                        NahvehPardakhtID = NahvehPardakhtID,
                        NahvehPardakhtKey = NahvehPardakhtKey,
                        SumPrice = sumPrice,
                        FStatus = fStatus,
                        RandomKey = randomkey
                    };


                    var getItems = await App.rcs.ClientPostAsync<SaveFactorRequest, SaveFactorResponse>("savefactor", order);

                    if (getItems != null)
                    {
                        if (getItems.Status)
                        {
                            // The payment page opens in the browser only for a successful answer
                            // with a link. A null answer, a false status or an empty link leaves
                            // the page as it is.
                            if (! string.IsNullOrEmpty(getItems.Url))
                            {
                                await Browser.OpenAsync(getItems.Url, new BrowserLaunchOptions
                                {
                                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                                    TitleMode = BrowserTitleMode.Hide
                                });
                            }
                        }
                    }
                    // The page stays for another try: the same random key brings back the same invoice.
                    ActivityIndicatorCalculatePrice.IsRunning = false;
                    StackLayoutCalculatePrice.IsEnabled = true;
                    StackLayoutCalculatePrice.Opacity = 1;
                }
                else
                {
                    // When no matching price arrived in time, the user is told and a normal
                    // recalculation runs, which enables the price area again.
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopup("توجه", "متاسفانه در روند ثبت فاکتور مشکلی بوجود آمده، لطفاً بعد از بررسی فاکتورها دوباره تلاش نمائید!", "بله متوجه شدم", "", 2));
                    CalculatePrice(false);
                }
            }
        }

        private void CheckBoxBasketRezerv_Tapped(object sender, EventArgs e)
        {
            // Tapping the label next to the reserve checkbox toggles it, and its state decides the
            // FStatus sent with the order.
            CheckBoxBasketRezerv.IsChecked = !CheckBoxBasketRezerv.IsChecked;
        }
    }
}
