/*
 * Shows one purchase invoice as a modal page over a dimmed backdrop and lets the user correct
 * parts of it. The constructor wraps the invoice in a one-item collection bound to FactorPopUp,
 * and LoadFactorTemplate builds the visible tree, attaching tap handlers to its labels and rows.
 * When the invoice opens with status 0 or 1, double taps on recipient fields, the status or an
 * item's size post the change to the server through App.rcs. The local copy is changed only after
 * success and then rebound. Province and city lists are static and shared by every instance. They
 * are filled through a hidden pair of pickers, which chain the address edit from province to city
 * to text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Stormlion.ImageCropper;
using TorriTec.Converter;
using TorriTec.Models;
using TorriTec.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FactorPopupPage : ContentPage
    {
        private readonly LgC Lg = new();

        /// <summary>
        /// Set only in the constructor. Every server edit handler checks it first, so a page opened
        /// on any other status stays read-only for as long as it lives.
        /// </summary>
        private readonly bool CanEdit = false;
        /// <summary>
        /// The single invoice on screen. Handlers change its properties in place and then rebind
        /// it, so it is the only source the template reads from.
        /// </summary>
        private readonly FactorListItem? LastItem = null;
        /// <summary>
        /// Created in InitializeComponent with LoadFactorTemplate as its item template. It must
        /// exist before the constructor binds to it.
        /// </summary>
        StackLayout FactorPopUp;
        /// <summary>
        /// Both pickers sit in a row that InitializeComponent makes invisible. They hold the
        /// current province and city choice, and their popups are opened from code.
        /// </summary>
        XPicker PickerProvince;
        XPicker PickerCity;

        /// <summary>
        /// The item must not be null, because it is written to at once. It is changed in place, so
        /// the caller's object also gets the visibility flags and the saved sender name.
        /// </summary>
        public FactorPopupPage(FactorListItem item)
        {
            // Must run first. It creates FactorPopUp and both pickers, and the rest of the
            // constructor dereferences all three.
            InitializeComponent();
            // These settings are switches that hide parts of the invoice, so their values are
            // inverted into visibility.
            item.FerestandeKadrVisible = !Lg.GetSettingsBool("SwitchFactorNoKadr");
            item.DescriptionVisible = !Lg.GetSettingsBool("SwitchFactorNoDesc");
            string senderName = Lg.GetSettingsString("senderName");
            if (!String.IsNullOrEmpty(senderName))
            {
                // A saved sender name replaces the one on the order. An empty setting keeps the
                // order's own name.
                item.SenderName = senderName;
            }
            ObservableCollection<FactorListItem> items = new ObservableCollection<FactorListItem>
            {
                item
            };
            // The layout is bound to a fresh one-item collection. Every edit below rebinds the
            // same way so the template is rebuilt with the changed values.
            BindableLayout.SetItemsSource(FactorPopUp, items);
            // This is the same object that was passed in, not a copy, so later edits through
            // LastItem change the caller's item too.
            LastItem = items[0];
            // CanEdit is fixed here, once, from the status the page opened with. The list always
            // holds one item, so the Count check always passes.
            if (items.Count > 0 && (items[0].StatusID == 0 || items[0].StatusID == 1))
            {
                CanEdit = true;
                // The hint appears every time an editable invoice is opened.
                DependencyService.Get<IToast>().Show("برای ویرایش مشخصات در صورت نیاز روی آنها دوبار بزنید");
            }

            if (CanEdit)
            {
                // The pickers are wired to the shared static lists only on an editable page. On
                // other pages their items stay empty, although the address chain cannot start
                // there because of the CanEdit check.
                PickerProvince.ItemsSource = ProvinceItems;
                PickerProvince.ItemDisplayBinding = new Binding("Title");
                PickerProvince.SelectedItem = new Binding("ID");

                PickerCity.ItemsSource = CityItems;
                PickerCity.ItemDisplayBinding = new Binding("Title");
                PickerCity.SelectedItem = new Binding("ID");

                if (ProvinceItems.Count == 0)
                {
                    // Provinces are fetched only while the collection is empty, so a filled list
                    // is reused. Items are added one at a time into the collection already bound
                    // to the picker.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The request is posted with a null body. A null response, a false Status
                        // or null Items leaves the list empty, so the next editable page tries
                        // again.
                        ProvinceResponse? getresp = await App.rcs.ClientPostAsync<NullRequest, ProvinceResponse>("loadprovince", null); 
                        if (getresp != null && getresp.Status && getresp.Items != null)
                        {
                            foreach (ProvinceItem readitem in getresp.Items)
                            {
                                ProvinceItems.Add(readitem);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Attached with a single tap to each item image by FactorDetItemTemplate. The viewer gets
        /// a one-element list holding the tapped source and an empty string as its second argument,
        /// and it is pushed without animation.
        /// </summary>
        async void OnPicTapped(object sender, EventArgs e)
        {
            CachedImage cimg = (CachedImage)sender;
            // A full-screen view opens only when the tapped image has a non-empty source.
            if (cimg != null && cimg.Source != null && !cimg.Source.IsEmpty)
            {
                await Navigation.PushModalAsync(new FullScreenImagePage(new List<ImageSource>() { cimg.Source }, ""), false);
            }
        }

        /// <summary>
        /// Wired by a double tap on the sender row. Unlike the other edit handlers, it does not
        /// check CanEdit, so it works on an invoice in any status.
        /// </summary>
        protected async void EditFerestandehTapped(object sender, EventArgs e)
        {
            if (LastItem != null)
            {
                // The sender name is saved only to local settings and never sent to the server.
                // The prompt limits it to 50 characters, and a blank or cancelled entry keeps the
                // old name.
                string? senderName = await new DisplayPromptPopup("ویرایش ظاهری فرستنده", "لطفاً نام فرستنده را وارد نمائید. توجه کنید تغییر نام فرستنده حالت نمایشی فقط برای فاکتورهای شما دارد", "ویرایش", "لغو", LastItem.SenderName, 50).Show();
                if (!String.IsNullOrWhiteSpace(senderName))
                {
                    LastItem.SenderName = senderName;
                    // Saved under the key the constructor reads, so every invoice opened later
                    // shows this name in place of its own.
                    Lg.SetSettings("senderName", senderName);
                    ObservableCollection<FactorListItem> items = new ObservableCollection<FactorListItem>
                    {
                        LastItem
                    };
                    BindableLayout.SetItemsSource(FactorPopUp, items);
                }
            }
        }

        /// <summary>
        /// Wired by a single tap on the description label, and it acts on the label that was
        /// tapped. The next rebind builds a new label whose visibility comes from
        /// DescriptionVisible again.
        /// </summary>
        protected void DescriptionVisibilityChange(object sender, EventArgs e)
        {
            Label? lbl = (Label) sender;
            // The toggle works only on labels that carry a gesture recognizer. Other labels routed
            // here are left as they are.
            if (lbl.GestureRecognizers.Count > 0)
            {
                lbl.IsVisible = !lbl.IsVisible;
            }
        }

        /// <summary>
        /// Wired by a single tap on the whole price block. The first total label is not among the
        /// three looked up, so it stays visible while the other three price lines hide or show
        /// together.
        /// </summary>
        protected void PriceVisibilityChange(object sender, EventArgs e)
        {
            StackLayout? stack = (StackLayout) sender;
            if (stack.GestureRecognizers.Count > 0)
            {
                // These names must exist inside the tapped layout; a missing one gives a null
                // label and the toggle below fails.
                Label lblT = (Label) stack.FindByName("LblTakhfif");
                // The lookups succeed because LoadFactorTemplate registers these three names in a
                // NameScope set on the template root, and the tapped stack is a descendant of that
                // root.
                Label lblHN = (Label) stack.FindByName("LblHazineHamloNagl");
                Label lblS = (Label) stack.FindByName("LblSumPrice");
                lblT.IsVisible = !lblT.IsVisible;
                lblHN.IsVisible = !lblHN.IsVisible;
                lblS.IsVisible = !lblS.IsVisible;
            }
        }

        /// <summary>
        /// Wired by a single tap on the tracking-code label. The label text includes a fixed prefix
        /// from its binding format, so the code is taken from the text through Lg.ToNumberStr and
        /// not read directly.
        /// </summary>
        protected async void GoToPost(object sender, EventArgs e)
        {
            Label lbl = (Label) sender;
            // The label is dimmed for 100 ms as tap feedback, even when there is no code to copy.
            lbl.Opacity = 0.50;
            await Task.Delay(100);
            lbl.Opacity = 1;
            // The code is copied and the tracking page opened only when the label yields a
            // non-empty number string. That same string is used as the q value.
            if (lbl.GestureRecognizers.Count > 0 && Lg.ToNumberStr(lbl.Text) != "")
            {
                await Clipboard.SetTextAsync(Lg.ToNumberStr(lbl.Text));
                DependencyService.Get<IToast>().Show("کد رهگیری در حافظه کپی شد");
                // App.ResourceUrl and the relative page path are joined directly, with no
                // separator added between them.
                string Url = App.ResourceUrl + "Users/post.aspx?q=" + Lg.ToNumberStr(lbl.Text);
                await Browser.OpenAsync(Url, BrowserLaunchMode.SystemPreferred);
            }
        }

        /// <summary>
        /// Wired by a single tap on the title label. The modal is popped without animation, the
        /// same way the back button does it.
        /// </summary>
        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back handling, so the modal is popped once, without
            // animation. The pop is not awaited.
            Navigation.PopModalAsync(false);
            return true;
        }

        /// <summary>
        /// Wired by a double tap on the buyer label. The sequence is prompt, length check, server
        /// post, and local update on success; the rest of the edit handlers follow the same shape.
        /// </summary>
        protected async void EditNameFamilyTapped(object sender, EventArgs e)
        {
            if (CanEdit && LastItem != null)
            {
                string? namefamily = await new DisplayPromptPopup("ویرایش نام و نام خانوادگی", "لطفاً نام و نام خانوادگی گیرنده را وارد نمائید", "ویرایش", "لغو", LastItem.NameFamily, 60).Show();
                if (!String.IsNullOrWhiteSpace(namefamily))
                {
                    // Whitespace and cancel are already ruled out above. The prompt accepts up to
                    // 60 characters, but only 5 to 30 pass this check; for example, 31 characters
                    // are rejected.
                    if (String.IsNullOrEmpty(namefamily) || (!String.IsNullOrEmpty(namefamily) && (namefamily.Length < 5 || namefamily.Length > 30)))
                    {
                        await new DisplayAlertPopup("توجه", "لطفاً نام و نام خانوادگی را به دقت وارد نمائید!", "بله متوجه شدم").Show();
                        return;
                    }
                    // Field edits send StatusID -1. Only EditStatusTitleTapped sends a real
                    // status, 0 or 1.
                    EditFactorRequest sendmodel = new()
                    {
                        FactorID = LastItem.FID,
                        Customer = new CustomerListItem
                        {
                            StatusID = -1,
                            NameFamily = namefamily
                        }
                    };
                    // The request holds only the invoice ID and the changed field. Every other
                    // customer field keeps its default value in the posted model.
                    StatusResponse getresult = await App.rcs.ClientPostAsync<EditFactorRequest, StatusResponse>("editfactor", sendmodel);
                    if (getresult != null && getresult.Status)
                    {
                        // The local copy changes only after the server reports success. On failure
                        // the old value stays on screen with no message.
                        LastItem.NameFamily = namefamily;
                        ObservableCollection<FactorListItem> items = new ObservableCollection<FactorListItem>
                        {
                            LastItem
                        };
                        // Rebinding to a new collection makes LoadFactorTemplate build the whole
                        // tree again, so the changed name shows even if the item raises no change
                        // notice.
                        BindableLayout.SetItemsSource(FactorPopUp, items);
                    }
                }
            }
        }

        /// <summary>
        /// Wired by a double tap on the mobile label. The prompt allows up to 11 characters with a
        /// telephone keyboard, and the final decision rests with Lg.Checkmobile. A rejected value
        /// shows an alert and sends nothing.
        /// </summary>
        protected async void EditMobileTapped(object sender, EventArgs e)
        {
            if (CanEdit && LastItem != null)
            {
                string? mobile = await new DisplayPromptPopup("ویرایش موبایل گیرنده", "لطفاً موبایل گیرنده را وارد نمائید", "ویرایش", "لغو", LastItem.Mobile, 11, Keyboard.Telephone).Show();
                if (!String.IsNullOrWhiteSpace(mobile))
                {
                    if (!Lg.Checkmobile(mobile))
                    {
                        await new DisplayAlertPopup("توجه", "لطفاً موبایل را به دقت وارد نمائید!", "بله متوجه شدم").Show();
                        return;
                    }
                    EditFactorRequest sendmodel = new()
                    {
                        FactorID = LastItem.FID,
                        Customer = new CustomerListItem
                        {
                            StatusID = -1,
                            Mobile = mobile
                        }
                    };
                    StatusResponse getresult = await App.rcs.ClientPostAsync<EditFactorRequest, StatusResponse>("editfactor", sendmodel);
                    if (getresult != null && getresult.Status)
                    {
                        // As with the other fields, the mobile number shown changes only after the
                        // server reports success.
                        LastItem.Mobile = mobile;
                        ObservableCollection<FactorListItem> items = new ObservableCollection<FactorListItem>
                        {
                            LastItem
                        };
                        BindableLayout.SetItemsSource(FactorPopUp, items);
                    }
                }
            }
        }

        /// <summary>
        /// Wired by a double tap on the postal code label. The prompt's own limit of 10 characters
        /// and the check below together mean only a value of exactly 10 characters is posted.
        /// </summary>
        protected async void EditPostalCodeTapped(object sender, EventArgs e)
        {
            if (CanEdit && LastItem != null)
            {
                string? postalcode = await new DisplayPromptPopup("ویرایش کدپستی", "لطفاً کدپستی گیرنده را وارد نمائید", "ویرایش", "لغو", LastItem.PostalCode, 10, Keyboard.Numeric).Show();
                if (!String.IsNullOrWhiteSpace(postalcode))
                {
                    // Exactly 10 characters are required. The numeric keyboard is the only thing
                    // that limits which characters are typed.
                    if (!String.IsNullOrEmpty(postalcode) && postalcode.Length != 10)
                    {
                        await new DisplayAlertPopup("توجه", "لطفاً کدپستی ده رقمی را به دقت وارد نمائید!", "بله متوجه شدم").Show();
                        return;
                    }
                    EditFactorRequest sendmodel = new()
                    {
                        FactorID = LastItem.FID,
                        Customer = new CustomerListItem
                        {
                            StatusID = -1,
                            PostalCode = postalcode
                        }
                    };
                    StatusResponse getresult = await App.rcs.ClientPostAsync<EditFactorRequest, StatusResponse>("editfactor", sendmodel);
                    if (getresult != null && getresult.Status)
                    {
                        LastItem.PostalCode = postalcode;
                        ObservableCollection<FactorListItem> items = new ObservableCollection<FactorListItem>
                        {
                            LastItem
                        };
                        BindableLayout.SetItemsSource(FactorPopUp, items);
                    }
                }
            }
        }

        /// <summary>
        /// Wired by a double tap on the address label. The event args are passed on unchanged
        /// through the chain; none of the links reads them.
        /// </summary>
        protected void EditAddressTapped(object sender, EventArgs e)
        {
            if (CanEdit && LastItem != null)
            {
                // Address editing is a chain: province popup, then the city list loads for that
                // province, then the city popup opens, then the address prompt appears and the
                // server is called. If any step is cancelled or fails, the chain stops and nothing
                // is sent.
                PickerProvince_Focused(PickerProvince, e);
            }
        }

        /// <summary>
        /// Copies each province into an XPickerItem for the popup, then maps the chosen item back
        /// to its source object. The foreach casts every source element to ProvinceItem, so this
        /// picker must stay bound to ProvinceItems.
        /// </summary>
        protected async void PickerProvince_Focused(object sender, EventArgs e)
        {
            XPicker? xpicker = (XPicker) sender;
            // An empty picker means the provinces have not loaded yet, so focus is dropped instead
            // of opening an empty popup.
            if (xpicker.Items.Count == 0)
            {
                xpicker.Unfocus();
                return;
            }
            // IsEnabled doubles as a re-entry guard: a second tap while the popup is open returns
            // here. It is restored once the popup closes.
            if (!xpicker.IsEnabled) return;
            xpicker.IsEnabled = false;
            ObservableCollection<XPickerItem> xpikeritem = new();
            foreach (ProvinceItem itm in xpicker.ItemsSource)
            {
                xpikeritem.Add(new XPickerItem { ID = itm.ID, Title = itm.Title });
            }
            // A null result means the popup closed without a choice, and the current selection is
            // kept.
            var xpickerresult = await new XPickerPopup(xpicker.Title, xpikeritem, "جستجوی استان", "لغو").Show();
            if (xpickerresult != null)
            {
                XPickerItem? xpres = (XPickerItem) xpickerresult;
                foreach (ProvinceItem itm in xpicker.ItemsSource)
                {
                    // Matching on both ID and Title picks the source object itself, so the
                    // picker's selection stays a ProvinceItem. Choosing the province already
                    // selected does not change the index, so the city list is not reloaded.
                    if (itm.ID == xpres.ID && itm.Title == xpres.Title)
                    {
                        // When this changes the index, the picker raises SelectedIndexChanged, and
                        // PickerProvince_SelectedIndexChanged then loads that province's cities.
                        xpicker.SelectedItem = itm;
                        break;
                    }
                }
            }
            // Re-enabled on both paths, whether a province was chosen or the popup was cancelled.
            xpicker.IsEnabled = true;
        }

        /// <summary>
        /// Raised by PickerProvince whenever its index changes. It drives the middle of the address
        /// chain by clearing the shared cities, loading the new ones, and opening the city popup.
        /// </summary>
        protected void PickerProvince_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the city list can drop the city picker's selection, which raises
            // PickerCity_SelectedIndexChanged with no city; the province and city checks there
            // stop that call before any prompt.
            CityItems.Clear();
            // SelectedItem is null when nothing is selected. The null check and the positive-ID
            // check below skip the load in that case, which leaves the city list empty.
            ProvinceItem selectedProvince = (ProvinceItem) PickerProvince.SelectedItem;
            if (selectedProvince != null && selectedProvince.ID > 0)
            {
                // The load and the additions to CityItems, which PickerCity is bound to, are
                // queued onto the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CityRequest sendmodel = new()
                    {
                        ProvinceID = selectedProvince.ID
                    };
                    // The request carries only the province ID, for example 7 for a province whose
                    // ID is 7. A null response, a false Status or null Items ends the chain.
                    CityResponse? getresp = await App.rcs.ClientPostAsync<CityRequest, CityResponse>("loadcity", sendmodel);
                    if (getresp != null && getresp.Status && getresp.Items != null)
                    {
                        foreach (CityItem readitem in getresp.Items)
                        {
                            CityItems.Add(readitem);
                        }
                        // The city popup opens only after the cities have arrived. If the load
                        // fails, the chain stops here without a message.
                        PickerCity_Focused(PickerCity, e);
                    }
                });
            }
        }

        /// <summary>
        /// Works like PickerProvince_Focused, but for CityItem. The picker is disabled while the
        /// popup is open and re-enabled afterwards, whether or not a city was chosen.
        /// </summary>
        protected async void PickerCity_Focused(object sender, EventArgs e)
        {
            XPicker? xpicker = (XPicker) sender;
            if (xpicker.Items.Count == 0)
            {
                xpicker.Unfocus();
                return;
            }
            xpicker.IsEnabled = false;
            ObservableCollection<XPickerItem> xpikeritem = new();
            // Each source element is cast to CityItem, so this picker must stay bound to
            // CityItems.
            foreach (CityItem itm in xpicker.ItemsSource)
            {
                xpikeritem.Add(new XPickerItem { ID = itm.ID, Title = itm.Title });
            }
            var xpickerresult = await new XPickerPopup(xpicker.Title, xpikeritem, "جستجوی شهر", "لغو").Show();
            if (xpickerresult != null)
            {
                XPickerItem? xpres = (XPickerItem) xpickerresult;
                foreach (CityItem itm in xpicker.ItemsSource)
                {
                    if (itm.ID == xpres.ID && itm.Title == xpres.Title)
                    {
                        // A changed index raises PickerCity_SelectedIndexChanged, which opens the
                        // address prompt. If the chosen city is already selected, the index stays
                        // the same and no prompt follows.
                        xpicker.SelectedItem = itm;
                        break;
                    }
                }
            }
            xpicker.IsEnabled = true;
        }

        /// <summary>
        /// The last link of the address chain, raised by PickerCity whenever its index changes. It
        /// reads both pickers directly instead of using the sender.
        /// </summary>
        protected async void PickerCity_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CanEdit && LastItem != null)
            {
                // A SelectedIndex of -1 means nothing is chosen, and the ID then falls back to 0.
                ProvinceItem selectedProvince = PickerProvince.SelectedIndex > -1 ? (ProvinceItem) PickerProvince.SelectedItem : null;
                int provinceID = selectedProvince != null ? selectedProvince.ID : 0;
                CityItem selectedCity = PickerCity.SelectedIndex > -1 ? (CityItem) PickerCity.SelectedItem : null;
                int cityID = selectedCity != null ? selectedCity.ID : 0;
                // Both IDs must be positive. This also ends the calls raised while the city list
                // is cleared or refilled, so the address prompt only follows a real city choice.
                if (provinceID <= 0) return;
                if (cityID <= 0) return;
                // The prompt starts with the full address shown now, which already includes the
                // province and city titles from an earlier edit. No maximum length is passed to
                // it.
                string? address = await new DisplayPromptPopup("ویرایش آدرس گیرنده", "لطفاً آدرس گیرنده را وارد نمائید", "ویرایش", "لغو", LastItem.Address).Show();
                if (!String.IsNullOrWhiteSpace(address))
                {
                    // The address text alone must be at least 16 characters; the province and city
                    // titles do not count toward it.
                    if (String.IsNullOrEmpty(address) || (!String.IsNullOrEmpty(address) && address.Length < 16))
                    {
                        await new DisplayAlertPopup("توجه", "لطفاً آدرس را به دقت وارد نمائید!", "بله متوجه شدم").Show();
                        return;
                    }
                    EditFactorRequest sendmodel = new()
                    {
                        FactorID = LastItem.FID,
                        Customer = new CustomerListItem
                        {
                            StatusID = -1,
                            ProvinceID = provinceID,
                            CityID = cityID,
                            Address = address
                        }
                    };
                    // The same editfactor endpoint serves every field edit; which fields are
                    // filled in the Customer model sets what is being changed.
                    StatusResponse getresult = await App.rcs.ClientPostAsync<EditFactorRequest, StatusResponse>("editfactor", sendmodel);
                    if (getresult != null && getresult.Status)
                    {
                        // The server gets the province, city and text as separate fields, but the
                        // shown address joins them with spaces. For example, province "A", city
                        // "B" and text "C St 12" become "A B C St 12".
                        LastItem.Address = selectedProvince.Title + " " + selectedCity.Title + " " + address;
                        ObservableCollection<FactorListItem> items = new ObservableCollection<FactorListItem>
                        {
                            LastItem
                        };
                        BindableLayout.SetItemsSource(FactorPopUp, items);
                    }
                }
            }
        }

        /// <summary>
        /// Wired by a double tap on the status label. A chosen mode is mapped to a status ID and
        /// title, posted, and on success copied into the local item.
        /// </summary>
        protected async void EditStatusTitleTapped(object sender, EventArgs e)
        {
            if (CanEdit && LastItem != null)
            {
                // The popup returns 1 for the first button and 2 for the second. Any other value,
                // such as cancel, leaves statusid at -1 and nothing is sent.
                int StatusMode = await new SelectPopup("ویرایش وضعیت فاکتور", "برای تغییر وضعیت فاکتور یکی از حالتهای زیر را انتخاب کنید.\n\nتوجه نمائید تا زمانی که وضعیت را به حالت 'درحال بررسی' یا همان 'ارسال شود' تغییر ندهید فاکتور ارسال نخواهد شد.", "ارسال شود", "رزرو شود", "لغو").Show();
                int statusid = -1;
                // The title shown after a change comes from this local text, not from the server
                // response.
                string? statustitle = "";
                // 1 maps to status 0 and 2 maps to status 1. These are the same two statuses that
                // allow editing, so the page stays editable after a change.
                if (StatusMode == 1) { statusid = 0; statustitle = "درحال بررسی"; }
                else if (StatusMode == 2) { statusid = 1; statustitle = "رزرو شد"; }
                if (statusid > -1)
                {
                    EditFactorRequest sendmodel = new()
                    {
                        FactorID = LastItem.FID,
                        Customer = new CustomerListItem
                        {
                            StatusID = statusid
                        }
                    };
                    StatusResponse getresult = await App.rcs.ClientPostAsync<EditFactorRequest, StatusResponse>("editfactor", sendmodel);
                    if (getresult != null && getresult.Status)
                    {
                        // CanEdit is not recalculated here. Both values that can be set are
                        // editable statuses, so editing stays on.
                        LastItem.StatusID = statusid;
                        LastItem.StatusTitle = statustitle;
                        ObservableCollection<FactorListItem> items = new ObservableCollection<FactorListItem>
                        {
                            LastItem
                        };
                        BindableLayout.SetItemsSource(FactorPopUp, items);
                    }
                }
            }
        }

        /// <summary>
        /// Wired by a double tap on an item's text block, whose BindingContext is the FactorDetItem
        /// row. EditFactorDetPopup returns the chosen size as an XPickerItem, with the size ID in
        /// ID and its label in Title.
        /// </summary>
        private async void OnSizeChgTapped(object sender, EventArgs e)
        {
            if (CanEdit && LastItem != null)
            {
                StackLayout stl = (StackLayout) sender;
                // The template binds the text block's BindingContext to the row itself, which is
                // what makes this cast work.
                FactorDetItem FdetItm = (FactorDetItem) stl.BindingContext;
                if (FdetItm != null)
                {
                    // The popup is given the row itself, so it can read the current size from it.
                    XPickerItem EditFdetResult = await new EditFactorDetPopup(FdetItm).Show();
                    // A null result or an ID of 0 or less means the size was not changed.
                    if (EditFdetResult != null && EditFdetResult.ID > 0 && EditFdetResult.ID != FdetItm.SizeID)
                    {
                        // The request carries the row as it is now, including the old SizeID,
                        // together with NewSizeID. Only a positive size that differs from the
                        // current one gets this far.
                        EditFactorDetRequest sendmodel = new()
                        {
                            FactorID = LastItem.FID,
                            NewSizeID = EditFdetResult.ID,
                            FactorDetItm = new FactorDetItem()
                            {
                                CodeGrp = FdetItm.CodeGrp,
                                Count = FdetItm.Count,
                                Price = FdetItm.Price,
                                SizeID = FdetItm.SizeID,
                                SizeSt = FdetItm.SizeSt
                            }
                        };
                        // Only Status is read from the response; its list content is not used
                        // here.
                        EditFactorDetListResponse getresult = await App.rcs.ClientPostAsync<EditFactorDetRequest, EditFactorDetListResponse>("chgfactordet", sendmodel);
                        if (getresult != null && getresult.Status)
                        {
                            // The alert is awaited, so the local relabel and rebind happen only
                            // after the user closes it.
                            await new DisplayAlertPopup("موفقیت آمیز", "ویرایش سایز فاکتور شما موفقیت آمیز بود. لطفا فاکتور را دوباره بررسی فرمائید.", "بله متوجه شدم", "", 3).Show();

                            // Only the first local row with the same CodeGrp and old SizeID is
                            // relabelled, because the loop breaks after it.
                            foreach (FactorDetItem fd in LastItem.FactorDetItems)
                            {
                                if (fd.CodeGrp == FdetItm.CodeGrp && fd.SizeID == FdetItm.SizeID)
                                {
                                    // The tapped row comes from this same list through the item
                                    // template, so it is normally the row matched here. Its new ID
                                    // and label are written directly into it.
                                    fd.SizeID = EditFdetResult.ID;
                                    fd.SizeSt = EditFdetResult.Title;
                                    break;
                                }
                            }

                            ObservableCollection<FactorListItem> items = new ObservableCollection<FactorListItem>
                            {
                                LastItem
                            };
                            // The rebind rebuilds the item grid, so the new SizeSt label shows on
                            // screen.
                            BindableLayout.SetItemsSource(FactorPopUp, items);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so every instance of this page shares one list.
        /// </summary>
        private static ObservableCollection<ProvinceItem> ProvinceItems { get; set; } = new ObservableCollection<ProvinceItem>();

        /// <summary>
        /// Shared by all instances like ProvinceItems, but cleared on every province change, so it
        /// only ever holds the cities from the latest province load.
        /// </summary>
        private static ObservableCollection<CityItem> CityItems { get; set; } = new ObservableCollection<CityItem>();

        /// <summary>
        /// Builds the page in code. The "Lg" converter goes into the page resources first, because
        /// GetConverter and FactorDetItemTemplate look it up there when templates are built.
        /// FactorPopUp sits in a scroll view inside a rounded frame. The two pickers get their
        /// SelectedIndexChanged handlers here, in a horizontal row that is never made visible, so
        /// they act only as selection holders for the address chain.
        /// </summary>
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

            BindableLayout.SetItemTemplate(FactorPopUp, new DataTemplate(LoadFactorTemplate));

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

        /// <summary>
        /// Light grey for the thin lines between fields. Black lines are used around the item grid
        /// instead.
        /// </summary>
        private static readonly Color SeparatorColor = new Color(0.8, 0.8, 0.8);
        private static readonly Color SecondaryTextColor = Color.FromHex("#444444");

        /// <summary>
        /// Called by the DataTemplate each time FactorPopUp is given a new items source, so every
        /// rebind builds a new tree with new gesture recognizers. Tap counts follow one pattern
        /// here: single taps view, close or toggle, and double taps start an edit.
        /// </summary>
        private object LoadFactorTemplate()
        {
            // Looked up once per build and shared by every converted binding below. The converter
            // parameter string chooses the conversion used for each field.
            IValueConverter lg = GetConverter("Lg");

            var layout = new StackLayout { Padding = new Thickness(5) };
            // This NameScope lets PriceVisibilityChange find the three price labels by name from
            // the tapped price block.
            var nameScope = new NameScope();
            NameScope.SetNameScope(layout, nameScope);

            var titleLabel = new Label { Text = "فاکتور خرید", FontSize = 18, HorizontalTextAlignment = TextAlignment.Center };
            // A single tap on the title closes the page.
            titleLabel.GestureRecognizers.Add(CreateTap(OnDismissButtonClicked, 1));
            layout.Children.Add(titleLabel);

            var factorNumberLabel = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.Start };
            // The binding format wraps the raw value in a fixed prefix. For example, FID 1523
            // shows as the prefix followed by 1523.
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
            // Visibility comes from FerestandeKadrVisible, which the constructor derived from the
            // settings switch.
            senderFrame.SetBinding(VisualElement.IsVisibleProperty, "FerestandeKadrVisible");
            var senderLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The double tap sits on the whole sender row, so either label in it starts the sender
            // name edit.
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
            // Buyer, address, mobile, postal code and status each take a double tap, and each of
            // those handlers also checks CanEdit.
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
            // The item grid is bound to the invoice's FactorDetItems, laid out right to left and
            // wrapping onto new rows.
            itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "FactorDetItems");
            // FactorDetItemTemplate returns a new DataTemplate on each read, so each build of this
            // tree gets its own template.
            BindableLayout.SetItemTemplate(itemsLayout, FactorDetItemTemplate);
            detailsLayout.Children.Add(itemsLayout);
            detailsLayout.Children.Add(CreateSeparator(Color.Black));

            var priceLayout = new StackLayout();
            // A single tap anywhere in the price block toggles the three registered labels.
            priceLayout.GestureRecognizers.Add(CreateTap(PriceVisibilityChange, 1));

            var sumAllPriceLabel = new Label { FontSize = 15, HorizontalOptions = LayoutOptions.Center };
            sumAllPriceLabel.SetBinding(Label.TextProperty, new Binding("SumAllPrice", converter: lg, converterParameter: "ToPol", stringFormat: "جمع کل : {0} تومان"));
            priceLayout.Children.Add(sumAllPriceLabel);

            // The name is set both as StyleId and in the NameScope, but FindByName depends only on
            // the NameScope registration.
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
            // Visibility starts from DescriptionVisible; DescriptionVisibilityChange can then
            // toggle it until the next rebind.
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "DescriptionVisible");
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description", stringFormat: "توضیحات : {0}"));
            descriptionLabel.GestureRecognizers.Add(CreateTap(DescriptionVisibilityChange, 1));
            detailsLayout.Children.Add(descriptionLabel);
            detailsLayout.Children.Add(CreateSeparator(SeparatorColor));

            var statusLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5) };
            var statusLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            // This binding has no format, so the status title is shown as it is stored, including
            // a title set locally after a status edit.
            statusLabel.SetBinding(Label.TextProperty, "StatusTitle");
            statusLabel.GestureRecognizers.Add(CreateTap(EditStatusTitleTapped, 2));
            statusLayout.Children.Add(statusLabel);

            var paymentLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            paymentLabel.SetBinding(Label.TextProperty, "NahvePardakht");
            statusLayout.Children.Add(paymentLabel);
            detailsLayout.Children.Add(statusLayout);

            var trackingCodeLabel = new Label { FontSize = 13, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            trackingCodeLabel.SetBinding(Label.TextProperty, new Binding("CodeRahgiri2", stringFormat: "کدرهگیری پستی : {0}"));
            // A single tap on the tracking code copies it and opens the tracking page.
            trackingCodeLabel.GestureRecognizers.Add(CreateTap(GoToPost, 1));
            detailsLayout.Children.Add(trackingCodeLabel);

            detailsFrame.Content = detailsLayout;
            layout.Children.Add(detailsFrame);

            return layout;
        }

        /// <summary>
        /// Searches the page resources first, then the application resources. It returns null when
        /// neither holds an IValueConverter under the key, and a binding with no converter shows
        /// the raw value.
        /// </summary>
        private IValueConverter GetConverter(string key)
        {
            object converter;
            if (!Resources.TryGetValue(key, out converter) && Application.Current != null)
                Application.Current.Resources.TryGetValue(key, out converter);
            return converter as IValueConverter;
        }

        /// <summary>
        /// Each call makes a new recognizer bound to one handler. The tap count is what separates a
        /// view or toggle action (1) from an edit (2).
        /// </summary>
        private static TapGestureRecognizer CreateTap(EventHandler handler, int numberOfTaps)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = numberOfTaps };
            tap.Tapped += handler;
            return tap;
        }

        /// <summary>
        /// A full-width line with a height of 1, used to separate the invoice sections.
        /// </summary>
        private static BoxView CreateSeparator(Color color)
        {
            return new BoxView { HeightRequest = 1, BackgroundColor = color, HorizontalOptions = LayoutOptions.FillAndExpand };
        }

        /// <summary>
        /// Builds one invoice line: a tappable picture with a text block under it. The picture
        /// takes a single tap to open the full-screen view, and the text block takes a double tap
        /// to change the size.
        /// </summary>
        public DataTemplate FactorDetItemTemplate => new DataTemplate(() =>
        {
            // The image is requested at 70 by 99 and downsampled to its view size, so large
            // pictures are not decoded at full resolution.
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
            // OnPicTapped reads this bound Source and ignores the tap when it is null or empty.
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
            // The double tap sits only on the text block, so a single tap on the picture and a
            // double tap on the text do not interfere.
            tfSz.Tapped += OnSizeChgTapped;

            var SFact = new StackLayout();
            // Binding the context to "." makes it the FactorDetItem row itself, which
            // OnSizeChgTapped casts back.
            SFact.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            SFact.GestureRecognizers.Add(tfSz);

            var lblCount = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            // One label joins fixed text with the bound code, count and size label, so the whole
            // line shows in one row of text.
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
            // InitializeComponent always places "Lg" in the page resources before any template is
            // built, so the first branch is the one taken.
            var lgConverter = (IValueConverter)(Resources.ContainsKey("Lg") ? Resources["Lg"] : App.Current.Resources["Lg"]);
            var spPrice = new Span { FontSize = 10 };
            spPrice.SetBinding(Span.TextProperty, new Binding("Price", converter: lgConverter, converterParameter: "ToPol"));
            fsPrice.Spans.Add(spPrice);
            fsPrice.Spans.Add(new Span { Text = " تومان ", FontSize = 10, });
            lblPrice.FormattedText = fsPrice;
            SFact.Children.Add(lblPrice);
            // The text block is added after the picture, so it appears under it in the vertical
            // stack.
            SPic.Children.Add(SFact);
            return SPic;
        });
    }
}
