/*
 * Plain data classes for request and response payloads: most responses pair a Status flag with one
 * or more IEnumerable item lists, and requests carry search text, row positions or ids. A few
 * classes add behaviour: SearchShopItem builds its slide list on demand and lets IsFestival clear
 * IsNew and IsCharge; NotifyResources, SearchShopSizeList and BasketItem raise PropertyChanged
 * from setters so bound views refresh; BasketItem and FactorListItem expose computed values;
 * ElanatGroup wraps a named list for grouping. Each instance stands alone, with no shared state.
 */
using System;
using System.Collections.Generic;

namespace TorriTec.Models
{
    /// <summary>
    /// response status
    /// </summary>
    public class StatusResponse
    {
        public bool Status { get; set; }

        public string Msg { get; set; }
    }

    /// <summary>
    /// Has no members, so an instance carries no data; the explicit empty constructor does nothing
    /// beyond the default one.
    /// </summary>
    public class NullRequest
    {
        public NullRequest()
        {
        }
    }

    /// <summary>
    /// post version
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// Version is an int like VersionResponse.LastVersion, so the two compare numerically; the
        /// device strings stay null unless assigned.
        /// </summary>
        public int Version { get; set; }

        public string DeviceModel { get; set; }

        public string Manufacturer { get; set; }

        public string DeviceName { get; set; }

        public string DeviceVersion { get; set; }

        public string Platform { get; set; }

        public string Idiom { get; set; }

        public string DeviceType { get; set; }
    }

    /// <summary>
    /// version response
    /// </summary>
    public class VersionResponse
    {
        public bool Status { get; set; }

        public int LastVersion { get; set; }

        public string LastVersionTitle { get; set; }

        public bool Force { get; set; }

        public string DownloadLink { get; set; }

        /// <summary>
        /// PMsg and PNotf, like every IEnumerable list in these classes, stay null unless assigned,
        /// so readers check before enumerating.
        /// </summary>
        public IEnumerable<PinnedMsg> PMsg { get; set; }

        public IEnumerable<PinnedNotification> PNotf { get; set; }
    }

    /// <summary>
    /// after load filter
    /// </summary>
    public class FilterResponse
    {
        public bool Status { get; set; }

        public string NewURL { get; set; }
    }

    public class PinnedMsg
    {
        public string MsgID { get; set; }
        public string Msg { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
        public string SearchQ { get; set; }
        public string BalonBGColor { get; set; }
        /// <summary>
        /// Mode is an int whose values are not interpreted here, and BalonBGColor is a plain
        /// string, not a parsed colour.
        /// </summary>
        public int Mode { get; set; }
    }

    public class PinnedNotification
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// get profile response
    /// </summary>
    public class ProfileResponse
    {
        public bool Status { get; set; }

        /// <summary>
        /// چقدر موجودی داره
        /// </summary>
        public long Mojodi { get; set; }

        public string ShopTel { get; set; }

        public string SenderMobile { get; set; }

        public string SenderNamefamily { get; set; }

        /// <summary>
        /// UInfo is a sequence even though it describes one profile, so a reader takes the entry it
        /// needs and handles null or empty.
        /// </summary>
        public IEnumerable<UserInfo> UInfo { get; set; }
    }

    /// <summary>
    /// get profile upload response
    /// </summary>
    public class UploadProfilePicResponse
    {
        /// <summary>
        /// آیا ویرایش انجام شده
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// نام عکس آپلود
        /// </summary>
        public string Filename { get; set; }
    }

    public class UserInfo
    {
        /// <summary>
        /// Birthday is an int rather than a date type, so its encoding is whatever the sender uses;
        /// Jensiyat is typed object and holds whatever was assigned, with no conversion.
        /// </summary>
        public int UID { get; set; }

        public int UTypeID { get; set; }

        /// <summary>
        /// Gender
        /// </summary>
        public object Jensiyat { get; set; }

        public string Name { get; set; }

        public string SurName { get; set; }

        public string Username { get; set; }

        public int Birthday { get; set; }

        public string Telphone { get; set; }

        public string Mobile { get; set; }

        public string Email { get; set; }

        public string Picture { get; set; }
    }

    /// <summary>
    /// request change password
    /// </summary>
    public class ChangePasswordItem
    {
        /// <summary>
        /// رمز فعلی
        /// </summary>
        public string OldPassword { get; set; }

        /// <summary>
        /// رمز جدید
        /// </summary>
        public string NewPassword { get; set; }

        /// <summary>
        /// روشن کردن تعویت رمز برای دستکاری های بعدی
        /// </summary>
        public string SecretON { get; set; }
    }

    /// <summary>
    /// Side Menu Item
    /// </summary>
    public class MenuList
    {
        public string Title { get; set; }

        public string Key { get; set; }

        public string Description { get; set; }

        public string Picture { get; set; }

        /// <summary>
        /// TargetType holds a System.Type rather than a name string; BgImagesResponse below reuses
        /// this whole class for its Items.
        /// </summary>
        public Type TargetType { get; set; }
    }

    public class JSUser
    {

        /// <summary>
        /// The three values are held as plain strings, with no processing in this class.
        /// </summary>
        public string InitKey { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class JSUserResponse
    {
        public bool Status { get; set; }

        /// <summary>
        /// برای هر لاگین/کد فرستادن موبا یل باید تغییر کند (با دیتا و زمان و جی یو آی دی) - هرشی+سمی و جلو تر
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// یک جی یوآی دی روز به روز برای هر آی و تاریخ که همان کد رندم خودمان است
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// Date and Time are strings here, while most other classes hold dates and times as ints,
        /// so they need separate handling when shown.
        /// </summary>
        public string Date { get; set; }

        public string Time { get; set; }
        public string Mobile { get; set; }
    }

    public class SearchRequest
    {
        public string Q { get; set; }

        public string OrderBy { get; set; }

        /// <summary>
        /// RowNumber and PageCount are ints and default to 0 when not set.
        /// </summary>
        public int RowNumber { get; set; }

        public int PageCount { get; set; }
    }

    public class SearchResponse
    {
        public bool Status { get; set; }

        public IEnumerable<SearchShopItem> Items { get; set; }
    }

    /// <summary>
    /// One product in SearchResponse.Items: prices, pictures, videos, sizes and flags, plus a
    /// NotifyResources object for its changing view state and the size chosen in
    /// CurrentSizeSelected.
    /// </summary>
    public class SearchShopItem
    {
        public int PID { get; set; }

        public string Code { get; set; }

        public string Title { get; set; }

        public string Mark { get; set; }

        public string Color { get; set; }

        public string ColorRGB { get; set; }

        /// <summary>
        /// 0=not special
        /// </summary>
        public long SalePrice { get; set; }


        public long Price { get; set; }


        public string Picture { get; set; }


        public string PictureSmall { get; set; }

        public string OtherPicA { get; set; }

        public string OtherPicB { get; set; }

        public string OtherPicC { get; set; }

        public string OtherPicD { get; set; }

        public string Video { get; set; }

        public string Video2 { get; set; }

        /// <summary>
        /// Builds a new list on every read, so later changes to the picture fields show on the next
        /// get, and a binding sees a new instance each time. The order is fixed: main picture,
        /// OtherPicA to OtherPicD, then Video and Video2. Example: with Picture, OtherPicB and
        /// Video set, the list has three slides.
        /// </summary>
        public IEnumerable<SliderItem> PicList
        {
            get
            {
                // The main picture is added even when Picture is null, so the list is never empty;
                // PictureSmall serves as its loading image.
                var PL = new List<SliderItem>() {
                    new SliderItem() { Picture=Picture, PictureLoading=PictureSmall, Type=0 }
                };
                // Extra pictures are skipped when null or empty, and each serves as its own
                // loading image because there is no separate small field for them.
                if (!string.IsNullOrEmpty(OtherPicA)) PL.Add(new SliderItem() { Picture = OtherPicA, PictureLoading = OtherPicA, Type = 0 });
                if (!string.IsNullOrEmpty(OtherPicB)) PL.Add(new SliderItem() { Picture = OtherPicB, PictureLoading = OtherPicB, Type = 0 });
                if (!string.IsNullOrEmpty(OtherPicC)) PL.Add(new SliderItem() { Picture = OtherPicC, PictureLoading = OtherPicC, Type = 0 });
                if (!string.IsNullOrEmpty(OtherPicD)) PL.Add(new SliderItem() { Picture = OtherPicD, PictureLoading = OtherPicD, Type = 0 });
                // Videos get Type 1 and borrow the main Picture as PictureLoading.
                if (!string.IsNullOrEmpty(Video)) PL.Add(new SliderItem() { Picture = Video, PictureLoading = Picture, Type = 1 });
                if (!string.IsNullOrEmpty(Video2)) PL.Add(new SliderItem() { Picture = Video2, PictureLoading = Picture, Type = 1 });
                return PL;
            }
        }


        /// <summary>
        /// May be null when not supplied; each entry carries its own Selected and Stock flags.
        /// </summary>
        public IEnumerable<SearchShopSizeList> SizesLists { get; set; }


        public string OtherAttr { get; set; }


        public string CatName { get; set; }

        /// <summary>
        /// Backing field for IsFestival; only this flag has a side effect, so IsNew and IsCharge
        /// stay auto-properties.
        /// </summary>
        private bool _IsFestival;

        public bool IsNew { get; set; }


        public bool IsCharge { get; set; }

        public bool IsFestival
        {
            get
            {
                return _IsFestival;
            }

            // Setting true clears IsNew and IsCharge; setting false leaves them as they are. The
            // clearing happens only at set time, so a later assignment to IsNew or IsCharge, such
            // as one made in a different order while filling the object, turns them back on.
            set
            {
                _IsFestival = value;
                if (value == true)
                {
                    IsNew = false;
                    IsCharge = false;
                }
            }
        }

        /// <summary>
        /// Separate object that raises change events; it stays null until something assigns it.
        /// </summary>
        public NotifyResources NotifyR { get; set; }

        /// <summary>
        /// Plain property with no change event, so bindings do not refresh when it is reassigned;
        /// each size marks itself through SearchShopSizeList.Selected.
        /// </summary>
        public SearchShopSizeList CurrentSizeSelected { get; set; }
    }

    /// <summary>
    /// Holds flags and counters that change after load; every setter raises PropertyChanged with
    /// the property's own name, even when the value is unchanged, so bound views redraw.
    /// </summary>
    public class NotifyResources : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        //
        // Summary:
        //     Called when [property changed].
        //
        // Parameters:
        //   propertyName:
        //     The name of the property that has been changed.
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising with no subscribers a no-op instead of
            // throwing; the same holds in the classes below.
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private bool _IsShowMoreInfo;

        /// <summary>
        /// نشان داده شدن آیکون باز کردن دیتیل ایتم ها
        /// </summary>
        public bool IsShowMoreInfo
        {
            get
            {
                return _IsShowMoreInfo;
            }
            set
            {
                _IsShowMoreInfo = value;
                // The name string must match the property exactly, otherwise bound views stay
                // stale without any error.
                OnPropertyChanged("IsShowMoreInfo");
            }
        }

        private bool _IsShowAddToBasket;

        /// <summary>
        /// نشان داده شدن آیکون اضافه کردن به سبد خرید
        /// </summary>
        public bool IsShowAddToBasket
        {
            get
            {
                return _IsShowAddToBasket;
            }
            set
            {
                _IsShowAddToBasket = value;
                OnPropertyChanged("IsShowAddToBasket");
            }
        }

        private int _BasketCount;

        /// <summary>
        /// Unlike BasketItem.BasketCount, this setter raises only its own event and touches no
        /// other field.
        /// </summary>
        public int BasketCount
        {
            get
            {
                return _BasketCount;
            }
            set
            {
                _BasketCount = value;
                OnPropertyChanged("BasketCount");
            }
        }

        private bool _IsShowSizesInFirstPage;

        /// <summary>
        /// نشان داده شدن سایزها در صفحه اول
        /// </summary>
        public bool IsShowSizesInFirstPage
        {
            get
            {
                return _IsShowSizesInFirstPage;
            }
            set
            {
                _IsShowSizesInFirstPage = value;
                OnPropertyChanged("IsShowSizesInFirstPage");
            }
        }

        private int _LongPressCount;

        /// <summary>
        /// No bounds are enforced, so any int, including a negative one, is stored and announced.
        /// </summary>
        public int LongPressCount
        {
            get
            {
                return _LongPressCount;
            }
            set
            {
                _LongPressCount = value;
                OnPropertyChanged("LongPressCount");
            }
        }
    }

    /// <summary>
    /// One size option of a product; only Selected raises PropertyChanged, so changes to Stock,
    /// Invoice or SizeTitle after binding are not shown.
    /// </summary>
    public class SearchShopSizeList : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        //
        // Summary:
        //     Called when [property changed].
        //
        // Parameters:
        //   propertyName:
        //     The name of the property that has been changed.
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public int PPID { get; set; }
        public int SPID { get; set; }
        public string SizeTitle { get; set; }

        public int Invoice { get; set; }

        public bool Stock { get; set; }

        private bool _Selected;

        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                _Selected = value;
                OnPropertyChanged("Selected");
            }
        }
    }

    /// <summary>
    /// A basket line whose count can change in place; change events cover BasketCount, SumPrice,
    /// BackColor and UpdatedInvoice, and the other fields are plain.
    /// </summary>
    public class BasketItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        //
        // Summary:
        //     Called when [property changed].
        //
        // Parameters:
        //   propertyName:
        //     The name of the property that has been changed.
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public int PPID { get; set; }

        public int SPID { get; set; }

        /// <summary>
        /// Private auto-property used as the backing store for BasketCount; BackColor_ and
        /// UpdatedInvoice_ follow the same pattern.
        /// </summary>
        private int BasketCount_ { get; set; }

        public int BasketCount
        {
            get
            {
                return BasketCount_;
            }
            // Any write, including the first one, resets BackColor to "#FFFFFF" and UpdatedInvoice
            // to -1, so a line that was given another colour or value returns to that state once
            // its count is set. SumPrice is announced here because it has no setter of its own.
            set
            {
                BasketCount_ = value;
                OnPropertyChanged(nameof(BasketCount));
                OnPropertyChanged(nameof(SumPrice));
                BackColor = "#FFFFFF";
                UpdatedInvoice = -1;
            }
        }

        public int Invoice { get; set; }

        public string Code { get; set; }

        public string Title { get; set; }

        public string PictureSmall { get; set; }

        public string SizeTitle { get; set; }

        public long Price { get; set; }

        /// <summary>
        /// Computed on each read; the int count is widened to long before multiplying, so 3 ×
        /// 120000 = 360000 and larger products do not wrap at the int limit.
        /// </summary>
        public long SumPrice { get => BasketCount * Price; }

        private string BackColor_ { get; set; }

        public string BackColor
        {
            get
            {
                return BackColor_;
            }
            set
            {
                BackColor_ = value;
                OnPropertyChanged(nameof(BackColor));
            }
        }

        private int UpdatedInvoice_ { get; set; }
        /// <summary>
        /// -1 is what the BasketCount setter writes; any other value comes only from a direct
        /// assignment.
        /// </summary>
        public int UpdatedInvoice
        {
            get
            {
                return UpdatedInvoice_;
            }
            set
            {
                UpdatedInvoice_ = value;
                OnPropertyChanged(nameof(UpdatedInvoice));
            }
        }
    }

    public class LoadBasketResponse
    {
        public bool Status { get; set; }

        public IEnumerable<BasketItem> Items { get; set; }
    }

    public class ProvinceResponse
    {
        public bool Status { get; set; }

        public IEnumerable<ProvinceItem> Items { get; set; }
    }

    public class ProvinceItem
    {
        public int ID { get; set; }
        public string Title { get; set; }
    }

    public class CityRequest
    {
        /// <summary>
        /// Same int type as ProvinceItem.ID, and 0 when unset.
        /// </summary>
        public int ProvinceID { get; set; }
    }

    public class CityResponse
    {
        public bool Status { get; set; }

        public IEnumerable<CityItem> Items { get; set; }
    }

    public class CityItem
    {
        public int ID { get; set; }
        public string Title { get; set; }
    }

    public class MenuFullItem
    {
        public int ID { get; set; }
        public string Title { get; set; }
    }

    public class MenuFullIResponse
    {
        public bool Status { get; set; }

        public IEnumerable<MenuFullItem> Items { get; set; }
    }

    public class NahvehErsalResponse
    {
        public bool Status { get; set; }

        public IEnumerable<NahvehErsalItem> Items { get; set; }
    }

    public class NahvehErsalItem
    {
        public int ID { get; set; }
        public string Title { get; set; }
    }

    public class NahvehPardakhtResponse
    {
        public bool Status { get; set; }

        public IEnumerable<NahvehPardakhtItem> Items { get; set; }
    }

    /// <summary>
    /// Unlike the other ID/Title items, it also has Key; SaveFactorRequest carries both
    /// NahvehPardakhtID and NahvehPardakhtKey, matching these two fields.
    /// </summary>
    public class NahvehPardakhtItem
    {
        public int ID { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
    }

    public class DiscountRequest
    {
        public string TCode { get; set; }
    }

    /// <summary>
    /// BasketIDs and BasketCounts are single strings, not lists, so several ids or counts share one
    /// text value; BasketResponse returns fields with the same names.
    /// </summary>
    public class BasketFinalItem
    {
        public int ItemCount { get; set; }
        public int SumCount { get; set; }
        public long SumAllPrice { get; set; }
        public string BasketIDs { get; set; }
        public string BasketCounts { get; set; }
    }

    public class BasketRequest
    {
        public BasketFinalItem BasketFItem { get; set; }
    }

    public class BasketResponse
    {
        public bool Status { get; set; }

        /// <summary>
        /// لیست ای دی ها برای حذف ایتم یا تعداد در لیست سبد 
        /// </summary>
        public string BasketIDs { get; set; }

        /// <summary>
        /// لیست تعدادها برای حذف ایتم یا تعداد در لیست سبد 
        /// </summary>
        public string BasketCounts { get; set; }

        /// <summary>
        /// An int count beside long amounts; all the money fields in this response are long.
        /// </summary>
        public int CountSum { get; set; }

        /// <summary>
        /// تخفیف کد تخفیف
        /// </summary>
        public long DiscountPrice { get; set; }

        /// <summary>
        /// هزینه پست
        /// </summary>
        public long PostalPrice { get; set; }

        /// <summary>
        /// عنوان هزینه پست
        /// </summary>
        public string PostalTitle { get; set; }

        /// <summary>
        /// مبلغ کل سبد
        /// </summary>
        public long SumPrice { get; set; }

        /// <summary>
        ///  مبلغ کل نهایی
        /// </summary>
        public long SumPriceFinal { get; set; }

        /// <summary>
        ///  مبلغ کل نهایی به حروف
        /// </summary>
        public string SumPriceFinalHorofi { get; set; }
    }

    /// <summary>
    /// Reused as the Customer payload in SaveFactorRequest and EditFactorRequest; ProvinceID and
    /// CityID have the same int types as ProvinceItem.ID and CityItem.ID.
    /// </summary>
    public class CustomerListItem
    {
        public string NameFamily { get; set; }
        public string Mobile { get; set; }
        public int ProvinceID { get; set; }
        public int CityID { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public int StatusID { get; set; }
    }

    public class CustomerListRequest
    {
        public string Q { get; set; }
        public int RowNumber { get; set; }
    }

    public class CustomerListResponse
    {
        public bool Status { get; set; }

        public IEnumerable<CustomerListItem> Items { get; set; }
    }

    /// <summary>
    /// Gathers the customer, the sender fields, the two chosen list ids plus the payment key, and
    /// SumPrice as a long; FStatus and RandomKey are plain strings with no format imposed here.
    /// </summary>
    public class SaveFactorRequest
    {
        public CustomerListItem Customer { get; set; }

        public string SenderMobile { get; set; }

        public string SenderNamefamily { get; set; }

        public int NahvehErsalID { get; set; }

        public int NahvehPardakhtID { get; set; }

        public string NahvehPardakhtKey { get; set; }

        public long SumPrice { get; set; }

        public string FStatus { get; set; }

        public string RandomKey { get; set; }
    }

    public class SaveFactorResponse
    {
        public bool Status { get; set; }

        public string Url { get; set; }
    }

    /// <summary>
    /// All four totals are int, so each is capped at 2,147,483,647, while FactorListItem holds its
    /// amounts as long.
    /// </summary>
    public class FactorListInfo
    {
        public int CountOfFactors { get; set; }
        public int SumOfFactors { get; set; }
        public int SumOfPriceT { get; set; }
        public int SumOfSoodT { get; set; }
    }

    public class FactorListItem
    {
        public int FID { get; set; }

        public string NameFamily { get; set; }

        public long SumPrice { get; set; }

        public long Takhfif { get; set; }

        public long HazineHamloNagl { get; set; }

        /// <summary>
        /// The goods' total: the amount paid plus the discount, less the shipping. E.g. 500000 + 20000 - 30000 = 490000.
        /// </summary>
        public long SumAllPrice { get => SumPrice + Takhfif - HazineHamloNagl; }

        public string Mobile { get; set; }

        public string PostalCode { get; set; }

        public string CodeRahgiri1 { get; set; }

        public string CodeRahgiri2 { get; set; }

        /// <summary>
        /// 0=invest, 4 = ebtal
        /// </summary>
        public int StatusID { get; set; }

        public string StatusTitle { get; set; }

        public int AllCountsSum { get; set; }

        /// <summary>
        /// Date and time are ints, which matches LgConverter's IntToTime and FormatDate keys: both
        /// unbox the bound value as int.
        /// </summary>
        public int DateAdded { get; set; }

        public int TimeAdded { get; set; }

        public string Address { get; set; }

        public string NahveErsal { get; set; }

        public string NahvePardakht { get; set; }
        public string Description { get; set; }
        public string SenderName { get; set; }

        /// <summary>
        /// Stays null unless supplied.
        /// </summary>
        public IEnumerable<FactorDetItem> FactorDetItems { get; set; }

        /// <summary>
        /// نشان دادن فرستنده کادر
        /// </summary>
        public bool FerestandeKadrVisible { get; set; }

        /// <summary>
        /// نشان دادن توضیحات
        /// </summary>
        public bool DescriptionVisible { get; set; }

        /// <summary>
        /// Read-only and computed from StatusID: 4 gives strikethrough text and any other value
        /// gives none. It raises no change event, so a binding refreshes only when the item is
        /// rebound.
        /// </summary>
        public Xamarin.Forms.TextDecorations EbtalDecoration { get => StatusID == 4 ? Xamarin.Forms.TextDecorations.Strikethrough : Xamarin.Forms.TextDecorations.None; }
    }

    /// <summary>
    /// Also sent inside EditFactorDetRequest as the line being changed, alongside NewSizeID.
    /// </summary>
    public class FactorDetItem
    {
        public string CodeGrp { get; set; }
        public int SizeID { get; set; }
        public string SizeSt { get; set; }
        public int Count { get; set; }
        public long Price { get; set; }
        public string Picture { get; set; }
    }

    public class FactorListRequest
    {
        public string Q { get; set; }
        /// <summary>
        /// شماره فاکتور مربوط به جزئیات مشخص
        /// </summary>
        public int FactorID { get; set; }
        /// <summary>
        /// One shape carries both FactorID and the Q, RowNumber and StatusID values; an unset int
        /// defaults to 0.
        /// </summary>
        public int RowNumber { get; set; }
        public int StatusID { get; set; }
    }

    public class FactorListResponse
    {
        public bool Status { get; set; }

        /// <summary>
        /// Infos is a sequence of totals rather than a single object, so readers pick an entry and
        /// handle null or empty; the charge and bank responses below follow the same pattern.
        /// </summary>
        public IEnumerable<FactorListInfo> Infos { get; set; }

        public IEnumerable<FactorListItem> Items { get; set; }
    }

    public class ChargeListItem
    {
        public string Title { get; set; }

        public string StarCount { get; set; }

        /// <summary>
        /// PayPrice and ChargePrice are long amounts, the same pair that ChargeLinkRequest sends
        /// back together with a BankKey.
        /// </summary>
        public long PayPrice { get; set; }

        public long ChargePrice { get; set; }

        public string BankNames { get; set; }
    }

    public class ChargeListInfo
    {
        /// <summary>
        /// Int totals, so each is capped at 2,147,483,647, while the item amounts are long.
        /// </summary>
        public int SumOfBonosT { get; set; }
        public int SumOfChargeT { get; set; }
    }

    public class ChargeLinkRequest
    {
        public string BankKey { get; set; }
        public long PayPrice { get; set; }
        public long ChargePrice { get; set; }
    }
    public class ChargeLinkResponse
    {
        public bool Status { get; set; }

        /// <summary>
        /// لینک بعدازخرید
        /// </summary>
        public string PayLink { get; set; }
    }

    public class ChargeListResponse
    {
        public bool Status { get; set; }

        public IEnumerable<ChargeListInfo> Infos { get; set; }

        public IEnumerable<ChargeListItem> Items { get; set; }
    }

    public class BankPayListItem
    {
        public int OrderBy { get; set; }

        /// <summary>
        /// نام و فامیلی سرگروه
        /// </summary>
        public string NameFamily { get; set; }
        /// <summary>
        /// همان موبایل سرگروه
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// توضیحات صفحه بانک
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// بستانکاری
        /// </summary>
        public long Bestankar { get; set; }
        /// <summary>
        /// بدهکاری
        /// </summary>
        public long Bedehkar { get; set; }
        /// <summary>
        /// مانده کل ردیف
        /// </summary>
        public long Total { get; set; }
        /// <summary>
        /// تاریخ نثتب هر کدام
        /// </summary>
        public int DateAdded { get; set; }
        /// <summary>
        /// زمان نثتب هر کدام
        /// </summary>
        public int TimeAdded { get; set; }
        /// <summary>
        /// فاکتور مربوطه
        /// </summary>
        public int FID { get; set; }
        /// <summary>
        /// انواع بانک در اشخاص
        /// </summary>
        public int BankID { get; set; }
    }

    public class BankPayListInfo
    {
        /// <summary>
        /// جمع کل بستانکاری
        /// </summary>
        public int SumOfBestankariT { get; set; }
        /// <summary>
        /// جمع کل بدهکاری
        /// </summary>
        public int SumOfBedehkariT { get; set; }
        /// <summary>
        /// جمع کل مانده تا الان
        /// </summary>
        public int SumOfMandehT { get; set; }
    }

    public class BankPayListRequest
    {
        /// <summary>
        /// RowNumber is the only value sent and defaults to 0.
        /// </summary>
        public int RowNumber { get; set; }
    }

    public class BankPayListResponse
    {
        public bool Status { get; set; }

        public IEnumerable<BankPayListInfo> Infos { get; set; }

        public IEnumerable<BankPayListItem> Items { get; set; }
    }

    /// <summary>
    /// اسلایدر متریال
    /// </summary>
    public class TextileListItem
    {
        /// <summary>
        /// Three plain strings; ColorListItem and GroupBoxListItem share the Title and Link shape,
        /// with Color or Picture as the third field.
        /// </summary>
        public string Title { get; set; }

        public string Link { get; set; }

        public string Image { get; set; }
    }

    /// <summary>
    /// اسلایدر رنگ ها
    /// </summary>
    public class ColorListItem
    {
        public string Title { get; set; }

        public string Link { get; set; }

        public string Color { get; set; }
    }

    public class GroupBoxListItem
    {
        public string Title { get; set; }

        public string Link { get; set; }

        public string Picture { get; set; }
    }

    public class SearchGroupListResponse
    {
        public bool Status { get; set; }

        /// <summary>
        /// Each of the three lists can be null independently of the others.
        /// </summary>
        public IEnumerable<TextileListItem> TextileLists { get; set; }

        public IEnumerable<ColorListItem> ColorLists { get; set; }

        public IEnumerable<GroupBoxListItem> GroupBoxLists { get; set; }
    }

    public class LoadPageRequest
    {
        public string Pagename { get; set; }
    }

    public class LoadPageResponse
    {
        public bool Status { get; set; }

        public IEnumerable<LoadPageItem> LoadPageItems { get; set; }
    }

    public class LoadPageItem
    {
        /// <summary>
        /// Raw HTML carried as a string; nothing here parses or escapes it.
        /// </summary>
        public string ContentHTML { get; set; }
    }

    public class ElanatListResponse
    {
        public bool Status { get; set; }

        /// <summary>
        /// Three lists of the same item type; ElanatGroup below wraps one such list with a name for
        /// grouped display.
        /// </summary>
        public IEnumerable<ElanatListItem> NewItems { get; set; }

        public IEnumerable<ElanatListItem> TodayItems { get; set; }

        public IEnumerable<ElanatListItem> YesterdayItems { get; set; }
    }

    public class ElanatListItem
    {
        public string IDKey { get; set; }
        public string Title { get; set; }
        public string Picture { get; set; }
        public string Description { get; set; }
        public int DateUpdated { get; set; }
    }

    /// <summary>
    /// A List of items that also carries a GroupName, which is fixed after construction. The
    /// constructor copies the given items, so later changes to the source are not seen, and a null
    /// sequence throws ArgumentNullException.
    /// </summary>
    public class ElanatGroup : List<ElanatListItem>
    {
        public string GroupName { get; private set; }
        public ElanatGroup(string groupname, IEnumerable<ElanatListItem> elanats) : base(elanats)
        {
            GroupName = groupname;
        }
    }

    public class EditFactorRequest
    {
        /// <summary>
        /// FactorID selects the factor, and Customer reuses CustomerListItem for the new details.
        /// </summary>
        public int FactorID { get; set; }

        public CustomerListItem Customer { get; set; }
    }

    public class EditFactorDetRequest
    {
        public int FactorID { get; set; }

        /// <summary>
        /// سایز یا پک جدید
        /// </summary>
        public int NewSizeID { get; set; }

        public FactorDetItem FactorDetItm { get; set; }
    }

    public class EditFactorDetListResponse
    {
        public bool Status { get; set; }

        public IEnumerable<FactorDetItem> Items { get; set; }
    }
    #region Bg-Image
    public class BgImagesResponse
    {
        public bool Status { get; set; }

        /// <summary>
        /// Items reuses MenuList, so each entry has Title, Key, Description, Picture and
        /// TargetType.
        /// </summary>
        public IEnumerable<MenuList> Items { get; set; }
    }
    #endregion
    #region Xamarin Picker Item
    /// <summary>
    /// ToString is not overridden, so a picker needs a display binding to Title or it shows the
    /// type name.
    /// </summary>
    public class XPickerItem
    {
        public int ID { get; set; }

        public string Title { get; set; }
    }
    #endregion
}
