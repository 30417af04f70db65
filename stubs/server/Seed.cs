// Replaces the shop's backend: the shape of seed.json, the data the stand-in server starts from.
namespace TorriTec.Server
{
    internal class Seed
    {
        public string ShopTel { get; set; }
        public SeedVersion Version { get; set; }
        public List<SeedUser> Users { get; set; } = new();
        public List<SeedGroup> Groups { get; set; } = new();
        public List<SeedColor> Colors { get; set; } = new();
        public List<SeedTextile> Textiles { get; set; } = new();
        public List<Product> Products { get; set; } = new();
        public List<SeedProvince> Provinces { get; set; } = new();
        public List<SeedShipping> Shipping { get; set; } = new();
        public List<SeedPayment> Payments { get; set; } = new();
        public List<SeedDiscount> Discounts { get; set; } = new();
        public List<SeedInvoice> Invoices { get; set; } = new();
        public List<SeedChargeOffer> ChargeOffers { get; set; } = new();
        public List<SeedPMsg> PMsg { get; set; } = new();
        public List<SeedPNotf> PNotf { get; set; } = new();
        public Dictionary<string, string> Pages { get; set; } = new();
        public List<SeedBgImage> BgImages { get; set; } = new();
        public SeedGroupBox GroupBoxVideo { get; set; }
    }

    internal class SeedVersion
    {
        public int LastVersion { get; set; }
        public string LastVersionTitle { get; set; }
        public string DownloadLink { get; set; }
        public bool Force { get; set; }
    }

    internal class SeedUser
    {
        public int UID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string SurName { get; set; }
        public bool? Jensiyat { get; set; }
        public string Telphone { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        /// <summary>Password sign-in is followed by an SMS code to Mobile.</summary>
        public bool TwoStep { get; set; }
        /// <summary>The code the Telegram bot gives this user ("" = none).</summary>
        public string TelegramCode { get; set; }
        /// <summary>Opening wallet balance (a ledger credit at start).</summary>
        public long Wallet { get; set; }
        // kept at run time
        public string Picture { get; set; } = "";
        public string SenderMobile { get; set; } = "";
        public string SenderNamefamily { get; set; } = "";
    }

    internal class SeedGroup { public int ID { get; set; } public string Title { get; set; } public string Picture { get; set; } }
    internal class SeedColor { public string Title { get; set; } public string RGB { get; set; } }
    internal class SeedTextile { public string Title { get; set; } public string Image { get; set; } }
    internal class SeedGroupBox { public string Title { get; set; } public string Link { get; set; } public string Picture { get; set; } }

    internal class Product
    {
        public int PID { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public string Mark { get; set; }
        public string Color { get; set; }
        public string Material { get; set; }
        public int GroupID { get; set; }
        public long Price { get; set; }
        public long SalePrice { get; set; }
        public string Picture { get; set; }
        public string PictureSmall { get; set; }
        public List<string> OtherPics { get; set; } = new();
        public string Video { get; set; }
        public string Video2 { get; set; }
        public string OtherAttr { get; set; }
        public bool IsNew { get; set; }
        public bool IsCharge { get; set; }
        public bool IsFestival { get; set; }
        public int AddedDaysAgo { get; set; }
        public int UpdatedDaysAgo { get; set; }
        public List<ProductSize> Sizes { get; set; } = new();
        // set at load
        public DateTime Added { get; set; }
        public DateTime Updated { get; set; }
        public int TotalStock => Sizes.Sum(s => s.Stock);
    }

    internal class ProductSize
    {
        public int SPID { get; set; }
        public string Title { get; set; }
        public int Stock { get; set; }
    }

    internal class SeedCity { public int ID { get; set; } public string Title { get; set; } }
    internal class SeedProvince { public int ID { get; set; } public string Title { get; set; } public List<SeedCity> Cities { get; set; } = new(); }
    internal class SeedShipping
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public long Price { get; set; }
        /// <summary>Cities it serves; empty = everywhere.</summary>
        public List<int> CityIDs { get; set; } = new();
    }
    internal class SeedPayment { public int ID { get; set; } public string Key { get; set; } public string Title { get; set; } }
    internal class SeedDiscount
    {
        public string Code { get; set; }
        public int Percent { get; set; }
        public long MaxPrice { get; set; }
        public long MinBasket { get; set; }
    }
    /// <summary>An earlier invoice of a seed user that the shop's staff have since moved on (packing, posted, cancelled).</summary>
    internal class SeedInvoice
    {
        public int FID { get; set; }
        public int UID { get; set; }
        public int StatusID { get; set; }
        public int DaysAgo { get; set; }
        public string NameFamily { get; set; }
        public string Mobile { get; set; }
        public int ProvinceID { get; set; }
        public int CityID { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public int ShippingID { get; set; }
        public int PaymentID { get; set; }
        public bool Paid { get; set; }
        /// <summary>The post's tracking code (CodeRahgiri2), once posted.</summary>
        public string Tracking { get; set; } = "";
        public List<SeedInvoiceLine> Lines { get; set; } = new();
    }
    internal class SeedInvoiceLine { public int SPID { get; set; } public int Count { get; set; } }
    internal class SeedChargeOffer
    {
        public string Title { get; set; }
        public string StarCount { get; set; }
        public long PayPrice { get; set; }
        public long ChargePrice { get; set; }
        public string BankNames { get; set; }
    }
    internal class SeedPMsg
    {
        public string MsgID { get; set; }
        public string Msg { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
        public string SearchQ { get; set; }
        public string BalonBGColor { get; set; }
        public int Mode { get; set; }
    }
    internal class SeedPNotf { public string ID { get; set; } public string Title { get; set; } public string Message { get; set; } }
    internal class SeedBgImage { public string Key { get; set; } public string Picture { get; set; } public string Title { get; set; } public string Description { get; set; } }
}
