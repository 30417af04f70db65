using Rg.Plugins.Popup.Services;
using TorriTec.Models;
using TorriTec.Popups;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    public partial class BasketFinalPage : ContentPage
    {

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

            string mobile = EntryMobile.Text;
            if (! string.IsNullOrEmpty(mobile))
            {
                mobile = mobile.Replace(" ", "");
            }

            string namefamily = EntryNameFamily.Text;

            Models.ProvinceItem selectedCountry = PickerProvince.SelectedIndex > -1 ? (Models.ProvinceItem)PickerProvince.SelectedItem : null;
            int provinceID = selectedCountry != null ? selectedCountry.ID : 0;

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

            if (! Lg.Checkmobile(mobile))
            {
                await new DisplayAlertPopup("توجه", "لطفاً موبایل را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                EntryMobile.Focus();
                return;
            }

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

            if (NahvehErsalID < 0)
            {
                await new DisplayAlertPopup("توجه", "لطفاً نحوه ارسال را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                PickerNahvehErsal.Focus();
                return;
            }

            if (NahvehErsalID == 3 && cityID != 2)
            {
                await new DisplayAlertPopup("توجه", "برای انتخاب پیک موتوری لطفاً شهر تبریز را در آدرس انتخاب نمائید", "بله متوجه شدم", "", 1).Show();
                return;
            }

            if (NahvehPardakhtID < 0)
            {
                await new DisplayAlertPopup("توجه", "لطفاً نحوه پرداخت را به دقت وارد نمائید!", "بله متوجه شدم", "", 1).Show();
                PickerNahvehPardakht.Focus();
                return;
            }

            long sumPrice = Convert.ToInt64(Lg.ToNumberStr(BasketSumsFinal.Text));

            string fStatus = "";
            if (CheckBoxBasketRezerv.IsChecked)
            {
                fStatus = "1";
            }

            if (sumPrice > 0)
            {
                ButtonPay.IsEnabled = false;
                CalculatePrice(true);

                int timeout = 600; // 600 x 100 == 60000 ms -> 1 min
                while (!IsOKGo && (timeout > 0))
                {
                    await Task.Delay(100);
                    --timeout;
                }
                ButtonPay.IsEnabled = false;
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
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new DisplayAlertPopup("توجه", "متاسفانه در روند ثبت فاکتور مشکلی بوجود آمده، لطفاً بعد از بررسی فاکتورها دوباره تلاش نمائید!", "بله متوجه شدم", "", 2));
                    CalculatePrice(false);
                }
            }
        }

        private void CheckBoxBasketRezerv_Tapped(object sender, EventArgs e)
        {
            CheckBoxBasketRezerv.IsChecked = !CheckBoxBasketRezerv.IsChecked;
        }

    }
}
