// Replaces the shop's backend: the shop's in-memory state and every X-MFUNC function the app calls.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace TorriTec.Server
{
    // ---- requests, as the app's models send them ----
    internal class JSUser { public string InitKey { get; set; } public string Username { get; set; } public string Password { get; set; } }
    internal class UserInfoRequest
    {
        public int UID { get; set; }
        public string Username { get; set; }
        public JsonElement Jensiyat { get; set; }
        public string Name { get; set; }
        public string SurName { get; set; }
        public string Telphone { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
    }
    internal class ChangePasswordItem { public string OldPassword { get; set; } public string NewPassword { get; set; } public string SecretON { get; set; } }
    internal class SearchRequest { public string Q { get; set; } public string OrderBy { get; set; } public int RowNumber { get; set; } public int PageCount { get; set; } }
    internal class BasketFinalItem { public int ItemCount { get; set; } public int SumCount { get; set; } public long SumAllPrice { get; set; } public string BasketIDs { get; set; } public string BasketCounts { get; set; } }
    internal class BasketRequest { public BasketFinalItem BasketFItem { get; set; } }
    internal class CityRequest { public int ProvinceID { get; set; } }
    internal class IdTitle { public int ID { get; set; } public string Title { get; set; } }
    internal class DiscountRequest { public string TCode { get; set; } }
    internal class CustomerListItem
    {
        public string NameFamily { get; set; }
        public string Mobile { get; set; }
        public int ProvinceID { get; set; }
        public int CityID { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public int StatusID { get; set; }
    }
    internal class CustomerListRequest { public string Q { get; set; } public int RowNumber { get; set; } }
    internal class SaveFactorRequest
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
    internal class FactorListRequest { public string Q { get; set; } public int FactorID { get; set; } public int RowNumber { get; set; } public int StatusID { get; set; } }
    internal class EditFactorRequest { public int FactorID { get; set; } public CustomerListItem Customer { get; set; } }
    internal class FactorDetItem { public string CodeGrp { get; set; } public int SizeID { get; set; } public string SizeSt { get; set; } public int Count { get; set; } public long Price { get; set; } public string Picture { get; set; } }
    internal class EditFactorDetRequest { public int FactorID { get; set; } public int NewSizeID { get; set; } public FactorDetItem FactorDetItm { get; set; } }
    internal class ChargeLinkRequest { public string BankKey { get; set; } public long PayPrice { get; set; } public long ChargePrice { get; set; } }
    internal class RowRequest { public int RowNumber { get; set; } }
    internal class LoadPageRequest { public string Pagename { get; set; } }

    // ---- state ----
    internal class Session { public SeedUser User; public string InitKey; public string GUID; }
    internal class PendingCode { public string Code; public string InitKey; public DateTime Expires; public int Tries; }
    internal class Checkout { public string DiscountCode; public int ShippingID; }
    internal class InvoiceRow { public int PID; public string Code; public int SPID; public string SizeTitle; public int Count; public long Price; public long SalePrice; public string Picture; }
    internal class Invoice
    {
        public int FID, UID, StatusID, ProvinceID, CityID, ShippingID, PaymentID;
        public string RandomKey, PayKey, NameFamily, Mobile, Address, PostalCode, SenderName, SenderMobile, Tracking = "", DiscountCode;
        public long SumPrice, Takhfif, Postal, Goods;
        public bool Paid;
        public DateTime Added;
        public List<InvoiceRow> Rows = new();
    }
    internal class LedgerRow { public int UID; public long Credit, Debit; public string Description; public DateTime At; public int FID; public int BankID; }
    internal class TopUp { public int ID, UID; public string BankKey, PayKey; public long PayPrice, ChargePrice; public bool Paid; }
    internal class Recipient : CustomerListItem { public int UID; public DateTime At; }

    internal class Shop
    {
        const int SearchPageSize = 20, FactorPageSize = 10, LedgerPageSize = 20, CustomerPageSize = 20;
        const string StatusFalse = "{\"Status\":false}";

        static readonly JsonSerializerOptions ReadOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
        static readonly JsonSerializerOptions WriteOptions = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static readonly Dictionary<string, string> StatusTitles = new()
        {
            ["0"] = "درحال بررسی", ["1"] = "رزرو شد", ["21"] = "درحال بسته بندی", ["2"] = "تحويل به پست", ["4"] = "باطل شده"
        };
        static readonly string[] BankKeys = { "Wallet", "BankMellat", "BankSadad", "BankIkc", "BankCartToCart" };

        readonly object gate = new();
        readonly Seed seed;
        readonly HashSet<string> mediaFiles = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, (byte[] Bytes, string ContentType)> uploads = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> sessions = new();
        readonly Dictionary<string, PendingCode> smsCodes = new();
        readonly Dictionary<int, List<(int SPID, int Count)>> baskets = new();
        readonly Dictionary<int, Checkout> checkouts = new();
        readonly HashSet<string> usedDiscounts = new();
        readonly List<Invoice> invoices = new();
        readonly List<LedgerRow> ledger = new();
        readonly List<TopUp> topUps = new();
        readonly List<Recipient> recipients = new();
        readonly Dictionary<string, Func<Ctx, object>> functions;
        int nextFid = 5001, nextTopUp = 301, nextUpload = 1;

        class Ctx
        {
            public string Body;
            public string Base;
            public Session Session;
            public SeedUser User => Session?.User;
            public string FileName;
            public byte[] File;
            public T Req<T>() where T : class => string.IsNullOrWhiteSpace(Body) ? null : JsonSerializer.Deserialize<T>(Body, ReadOptions);
            public string Url(string file) => string.IsNullOrEmpty(file) ? "" : file.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? file : Base + "pics/" + Uri.EscapeDataString(file);
        }

        public static Seed LoadSeed(string path) => JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), ReadOptions);

        public Shop(Seed seed)
        {
            this.seed = seed;
            var today = DateTime.Now.Date;
            foreach (var p in seed.Products)
            {
                p.Added = today.AddDays(-p.AddedDaysAgo).AddHours(10).AddMinutes(p.PID % 60);
                p.Updated = today.AddDays(-p.UpdatedDaysAgo).AddHours(9);
                if (p.UpdatedDaysAgo == 0 && p.Updated > DateTime.Now) p.Updated = DateTime.Now;
                if (p.AddedDaysAgo == 0 && p.Added > DateTime.Now) p.Added = DateTime.Now;
                AddMedia(p.Picture, p.PictureSmall, p.Video, p.Video2);
                p.OtherPics.ForEach(x => AddMedia(x));
            }
            seed.Groups.ForEach(g => AddMedia(g.Picture));
            seed.Textiles.ForEach(t => AddMedia(t.Image));
            seed.PMsg.ForEach(m => AddMedia(m.Image));
            seed.BgImages.ForEach(b => AddMedia(b.Picture, b.Key));
            AddMedia(seed.GroupBoxVideo?.Picture);
            foreach (var u in seed.Users.Where(u => u.Wallet > 0))
                ledger.Add(new LedgerRow { UID = u.UID, Credit = u.Wallet, Description = "موجودی اولیه کیف پول", At = today.AddDays(-10).AddHours(12) });
            // earlier invoices, priced as SaveFactor prices them (no discount) and, when paid, settled as Pay settles them
            foreach (var si in seed.Invoices)
            {
                var ship = seed.Shipping.First(x => x.ID == si.ShippingID);
                var pay = seed.Payments.First(x => x.ID == si.PaymentID);
                var inv = new Invoice
                {
                    FID = si.FID, UID = si.UID, RandomKey = "", PayKey = NewKey(8), StatusID = si.StatusID, NameFamily = si.NameFamily, Mobile = si.Mobile,
                    ProvinceID = si.ProvinceID, CityID = si.CityID, Address = si.Address, PostalCode = si.PostalCode, SenderName = "", SenderMobile = "",
                    ShippingID = ship.ID, PaymentID = pay.ID, Postal = ship.Price, Tracking = si.Tracking ?? "", Paid = si.Paid, Added = today.AddDays(-si.DaysAgo).AddHours(11)
                };
                foreach (var l in si.Lines)
                {
                    var (p, s) = SizeById(l.SPID);
                    inv.Rows.Add(new InvoiceRow { PID = p.PID, Code = p.Code, SPID = s.SPID, SizeTitle = s.Title, Count = l.Count, Price = p.Price, SalePrice = p.SalePrice, Picture = p.PictureSmall });
                }
                inv.Goods = inv.Rows.Sum(x => x.Count * x.Price);
                inv.SumPrice = inv.Goods + inv.Postal;
                invoices.Add(inv);
                if (inv.Paid)
                    Settle(inv, pay, inv.Added);
                recipients.RemoveAll(x => x.UID == inv.UID && x.Mobile == inv.Mobile && x.NameFamily == inv.NameFamily && x.Address == inv.Address);
                recipients.Add(new Recipient { UID = inv.UID, At = inv.Added, NameFamily = inv.NameFamily, Mobile = inv.Mobile, ProvinceID = inv.ProvinceID, CityID = inv.CityID, Address = inv.Address, PostalCode = inv.PostalCode, StatusID = 0 });
            }

            functions = new(StringComparer.OrdinalIgnoreCase)
            {
                ["profile"] = Profile, ["saveprofile"] = SaveProfile, ["changepassword"] = ChangePassword, ["uploadprofilepic"] = UploadProfilePic,
                ["search"] = Search, ["searchfinished"] = SearchFinished, ["loadmenufull"] = LoadMenuFull, ["searchgroup"] = SearchGroup,
                ["elanat"] = Elanat, ["loadbasket"] = LoadBasket, ["savebasket"] = SaveBasket, ["basketfinal"] = BasketFinal,
                ["loadprovince"] = LoadProvince, ["loadcity"] = LoadCity, ["nahvehersal"] = NahvehErsal, ["nahvehersalchange"] = NahvehErsalChange,
                ["nahvehpardakht"] = NahvehPardakht, ["discountadd"] = DiscountAdd, ["customerlist"] = CustomerList, ["savefactor"] = SaveFactor,
                ["factors"] = Factors, ["editfactor"] = EditFactor, ["chgfactordet"] = ChgFactorDet, ["charge"] = Charge,
                ["chargelink"] = ChargeLink, ["bankpaylist"] = BankPayList, ["bgimages"] = BgImages, ["loadpage"] = LoadPage
            };
        }

        void AddMedia(params string[] files)
        {
            foreach (var f in files)
                if (!string.IsNullOrEmpty(f) && (f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase)))
                    mediaFiles.Add(f);
        }

        /// <summary>Runs one X-MFUNC call and gives the JSON to answer (always HTTP 200).</summary>
        public string Call(string func, string token, string body, string baseUrl, string fileName, byte[] file)
        {
            lock (gate)
            {
                try
                {
                    var call = new Ctx { Body = body, Base = baseUrl, FileName = fileName, File = file };
                    object result;
                    switch ((func ?? "").ToLowerInvariant())
                    {
                        case "checkupgrade": result = CheckUpgrade(call); break;
                        case "login": result = Login(call); break;
                        case "loginmobile": result = LoginMobile(call); break;
                        default:
                            if (!functions.TryGetValue(func ?? "", out var f)) return StatusFalse;
                            if (string.IsNullOrEmpty(token) || !sessions.TryGetValue(token, out call.Session)) return StatusFalse;
                            result = f(call);
                            break;
                    }
                    return result == null ? StatusFalse : JsonSerializer.Serialize(result, WriteOptions);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[server] " + func + ": " + e.Message);
                    return StatusFalse;
                }
            }
        }

        static object Fail(string msg = null) => msg == null ? null : new { Status = false, Msg = msg };

        // ---------------- crypto / helpers ----------------

        /// <summary>The app's EncryptData reversed: AES-256-CBC/PKCS7, key SHA256(UTF8(k)), IV MD5(UTF8(k)), Base64.</summary>
        static string Decrypt(string b64, string key)
        {
            if (string.IsNullOrEmpty(b64) || string.IsNullOrEmpty(key)) return null;
            try
            {
                using var aes = Aes.Create();
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                var plain = aes.DecryptCbc(Convert.FromBase64String(b64), MD5.HashData(Encoding.UTF8.GetBytes(key)), PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return null;
            }
        }

        static string N(string s) => PersianText.Normalize(s);
        static bool IsMobile(string s) => Regex.IsMatch(N(s), @"^09\d{9}$");
        static string NewKey(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        static string Toman(long v) => v.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);

        object Issue(SeedUser user, string initKey, string guid = null)
        {
            var token = NewKey(16);
            var s = new Session { User = user, InitKey = initKey, GUID = guid ?? Guid.NewGuid().ToString() };
            sessions[token] = s;
            var now = DateTime.Now;
            return new { Status = true, Token = token, s.GUID, Date = PersianText.JalaliDate(now).ToString(), Time = PersianText.Time(now).ToString("D4"), Mobile = "" };
        }

        void SendSms(string mobile, string initKey)
        {
            var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            smsCodes[mobile] = new PendingCode { Code = code, InitKey = initKey, Expires = DateTime.UtcNow.AddMinutes(2) };
            Console.WriteLine("[sms] " + mobile + ": " + code);
        }

        long Balance(int uid) => ledger.Where(l => l.UID == uid).Sum(l => l.Credit - l.Debit);

        Product ProductByCode(string code) => seed.Products.FirstOrDefault(p => p.Code == N(code));
        (Product P, ProductSize S) SizeById(int spid)
        {
            foreach (var p in seed.Products)
                foreach (var s in p.Sizes)
                    if (s.SPID == spid) return (p, s);
            return (null, null);
        }
        string GroupTitle(Product p) => seed.Groups.FirstOrDefault(g => g.ID == p.GroupID)?.Title ?? "";
        string ColorRgb(string color) => seed.Colors.FirstOrDefault(c => c.Title == color)?.RGB ?? "#ffffff";

        static IEnumerable<T> Page<T>(IEnumerable<T> items, int page, int size) => items.Skip((Math.Max(page, 1) - 1) * size).Take(size);

        object Item(Ctx c, Product p)
        {
            string pic(int i) => i < p.OtherPics.Count ? c.Url(p.OtherPics[i]) : "";
            return new
            {
                p.PID, p.Code, p.Title, p.Mark, p.Color, ColorRGB = ColorRgb(p.Color), p.SalePrice, p.Price,
                Picture = c.Url(p.Picture), PictureSmall = c.Url(p.PictureSmall),
                OtherPicA = pic(0), OtherPicB = pic(1), OtherPicC = pic(2), OtherPicD = pic(3),
                Video = c.Url(p.Video), Video2 = c.Url(p.Video2),
                SizesLists = p.Sizes.Select(s => new { PPID = p.PID, s.SPID, SizeTitle = s.Title, Invoice = s.Stock, Stock = s.Stock > 0 }).ToList(),
                p.OtherAttr, CatName = GroupTitle(p), p.IsNew, p.IsCharge, p.IsFestival
            };
        }

        // ---------------- sign-in ----------------

        object CheckUpgrade(Ctx c)
        {
            var v = seed.Version;
            return new
            {
                Status = true, v.LastVersion, v.LastVersionTitle, v.Force,
                DownloadLink = string.IsNullOrEmpty(v.DownloadLink) ? "" : v.DownloadLink.StartsWith("http") ? v.DownloadLink : c.Base + v.DownloadLink,
                PMsg = seed.PMsg.Select(m => new { m.MsgID, m.Msg, Image = c.Url(m.Image), m.Link, m.SearchQ, m.BalonBGColor, m.Mode }).ToList(),
                PNotf = seed.PNotf
            };
        }

        object Login(Ctx c)
        {
            var r = c.Req<JSUser>();
            if (r == null || string.IsNullOrEmpty(r.InitKey)) return null;
            if (r.Username == "TELEGRAMLOGIN")
            {
                var code = N(Decrypt(r.Password, r.InitKey));
                var tu = code == "" ? null : seed.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.TelegramCode) && u.TelegramCode == code);
                return tu == null ? null : Issue(tu, r.InitKey);
            }
            var name = Decrypt(r.Username, r.InitKey)?.Trim();
            var pass = Decrypt(r.Password, r.InitKey);
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(pass)) return null;
            var user = seed.Users.FirstOrDefault(u => string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase) && u.Password == pass);
            if (user == null) return null;
            if (user.TwoStep && IsMobile(user.Mobile))
            {
                SendSms(N(user.Mobile), r.InitKey);
                return new { Status = true, Token = "", GUID = "", Mobile = N(user.Mobile) };
            }
            return Issue(user, r.InitKey);
        }

        object LoginMobile(Ctx c)
        {
            var r = c.Req<JSUser>();
            if (r == null || string.IsNullOrEmpty(r.InitKey)) return null;
            var mobile = N(Decrypt(r.Username, r.InitKey));
            if (!IsMobile(mobile)) return null;
            var user = seed.Users.FirstOrDefault(u => N(u.Mobile) == mobile);
            if (string.IsNullOrEmpty(r.Password))
            {
                if (user == null)
                {
                    user = new SeedUser { UID = seed.Users.Max(u => u.UID) + 1, Username = mobile, Password = "", Name = "", SurName = "", Telphone = "", Mobile = mobile, Email = "", TelegramCode = "" };
                    seed.Users.Add(user);
                }
                SendSms(mobile, r.InitKey);
                return new { Status = true, Token = "", GUID = "", Mobile = mobile };
            }
            var code = N(Decrypt(r.Password, r.InitKey));
            if (user == null || !smsCodes.TryGetValue(mobile, out var pending)) return null;
            if (pending.InitKey != r.InitKey || DateTime.UtcNow > pending.Expires || pending.Code != code)
            {
                if (++pending.Tries >= 5 || DateTime.UtcNow > pending.Expires) smsCodes.Remove(mobile);
                return null;
            }
            smsCodes.Remove(mobile);
            return Issue(user, r.InitKey);
        }

        // ---------------- profile ----------------

        object Profile(Ctx c)
        {
            var u = c.User;
            return new
            {
                Status = true, Mojodi = Balance(u.UID), seed.ShopTel, u.SenderMobile, u.SenderNamefamily,
                UInfo = new[]
                {
                    new
                    {
                        u.UID, UTypeID = 1, u.Jensiyat, Name = u.Name ?? "", SurName = u.SurName ?? "", Username = u.Username ?? "", Birthday = 0,
                        Telphone = u.Telphone ?? "", Mobile = u.Mobile ?? "", Email = u.Email ?? "", Picture = c.Url(u.Picture)
                    }
                }
            };
        }

        object SaveProfile(Ctx c)
        {
            var r = c.Req<UserInfoRequest>();
            var u = c.User;
            if (r == null || r.UID != u.UID) return null;
            var username = r.Username?.Trim() ?? "";
            var name = r.Name?.Trim() ?? "";
            var surname = r.SurName?.Trim() ?? "";
            var tel = N(r.Telphone);
            var email = r.Email?.Trim() ?? "";
            bool? jens = r.Jensiyat.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.String when bool.TryParse(r.Jensiyat.GetString(), out var b) => b,
                _ => null
            };
            if (username == "" || seed.Users.Any(x => x != u && string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase))) return null;
            if (jens == null || name.Length < 3 || name.Length > 20 || surname.Length < 3 || surname.Length > 20) return null;
            if (!IsMobile(r.Mobile) || (tel != "" && !Regex.IsMatch(tel, @"^0\d{10}$"))) return null;
            if (email != "" && !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return null;
            u.Username = username; u.Jensiyat = jens; u.Name = name; u.SurName = surname; u.Telphone = tel; u.Mobile = N(r.Mobile); u.Email = email;
            return new { Status = true, Msg = "" };
        }

        object ChangePassword(Ctx c)
        {
            var r = c.Req<ChangePasswordItem>();
            var u = c.User;
            if (r == null || r.OldPassword == null || r.NewPassword == null) return Fail("درخواست نامعتبر است");
            if (Decrypt(r.SecretON, c.Session.InitKey) != r.OldPassword + r.NewPassword) return Fail("درخواست نامعتبر است");
            if (string.IsNullOrEmpty(u.Password) || u.Password != r.OldPassword) return Fail("رمز عبور فعلی اشتباه است");
            if (r.NewPassword.Length < 5) return Fail("رمز عبور جدید باید حداقل ۵ حرف باشد");
            if (r.NewPassword == r.OldPassword) return Fail("رمز جدید نباید با رمز قدیمی یکسان باشد");
            u.Password = r.NewPassword;
            var old = sessions.First(kv => kv.Value == c.Session).Key;
            sessions.Remove(old);
            var token = NewKey(16);
            sessions[token] = new Session { User = u, InitKey = c.Session.InitKey, GUID = c.Session.GUID };
            return new { Status = true, Msg = token };
        }

        object UploadProfilePic(Ctx c)
        {
            if (c.File == null || c.File.Length == 0 || c.File.Length > 10 * 1024 * 1024) return null;
            var ext = Path.GetExtension(c.FileName ?? "").ToLowerInvariant();
            string type = ext switch { ".png" => "image/png", ".gif" => "image/gif", ".webp" => "image/webp", _ => "image/jpeg" };
            if (type == "image/jpeg") ext = ext == ".jpeg" ? ".jpeg" : ".jpg";
            var name = "avatar" + c.User.UID + "-" + nextUpload++ + ext;
            uploads[name] = (c.File, type);
            c.User.Picture = name;
            return new { Status = true, Filename = name };
        }

        // ---------------- search ----------------

        static readonly (string Phrase, string Order)[] Phrases =
        {
            ("جدیدترین ها", "new"), ("قدیمی ها", "old"), ("ارزان ترین ها", "cheap"), ("گران ترین ها", "dear"),
            ("کمترین تعداد ها", "leaststock"), ("بیشترین تعداد ها", "moststock"), ("تخفیف دار ها", "discount"), ("ویدیو دار ها", "video")
        };

        IEnumerable<Product> Find(string q, string orderBy)
        {
            q = N(q);
            var modes = new List<string>();
            foreach (var (phrase, order) in Phrases)
            {
                var ph = N(phrase);
                foreach (var variant in new[] { ph, ph.Replace(" ", "") })
                    if (q.Contains(variant)) { modes.Add(order); q = N(q.Replace(variant, " ")); }
            }
            var ob = N(orderBy);
            if (ob != "") modes.Add(Phrases.FirstOrDefault(x => N(x.Phrase) == ob).Order ?? ob.ToLowerInvariant());

            IEnumerable<Product> list = seed.Products.Where(p => p.TotalStock > 0);
            var prefix = Regex.Match(q, @"^(رنگ|جنس|گروه)\s*:\s*(.+)$");
            if (prefix.Success)
            {
                var v = prefix.Groups[2].Value.Trim();
                list = prefix.Groups[1].Value switch
                {
                    "رنگ" => list.Where(p => N(p.Color).Contains(v)),
                    "جنس" => list.Where(p => N(p.Material).Contains(v)),
                    _ => list.Where(p => N(GroupTitle(p)).Contains(v))
                };
            }
            else if (q != "")
            {
                // space = OR between alternatives, '-' = AND inside one
                var alternatives = q.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(a => a.Split('-', StringSplitOptions.RemoveEmptyEntries)).Where(a => a.Length > 0).ToList();
                if (alternatives.Count > 0)
                    list = list.Where(p => alternatives.Any(all => all.All(t => Matches(p, t))));
            }
            if (modes.Contains("discount")) list = list.Where(p => p.SalePrice > 0);
            if (modes.Contains("video")) list = list.Where(p => !string.IsNullOrEmpty(p.Video) || !string.IsNullOrEmpty(p.Video2));

            var sort = modes.LastOrDefault(m => m is "new" or "old" or "cheap" or "dear" or "leaststock" or "moststock") ?? "new";
            return sort switch
            {
                "old" => list.OrderBy(p => p.Added).ThenBy(p => p.PID),
                "cheap" => list.OrderBy(p => p.Price).ThenByDescending(p => p.Added),
                "dear" => list.OrderByDescending(p => p.Price).ThenByDescending(p => p.Added),
                "leaststock" => list.OrderBy(p => p.TotalStock).ThenByDescending(p => p.Added),
                "moststock" => list.OrderByDescending(p => p.TotalStock).ThenByDescending(p => p.Added),
                _ => list.OrderByDescending(p => p.Added).ThenByDescending(p => p.PID)
            };
        }

        bool Matches(Product p, string term) =>
            p.Code == term || N(p.Title).Contains(term) || N(p.Color).Contains(term) || N(GroupTitle(p)).Contains(term)
            || N(p.Material).Contains(term) || N(p.Mark).Contains(term);

        object Search(Ctx c)
        {
            var r = c.Req<SearchRequest>() ?? new SearchRequest();
            int size = r.PageCount <= 0 ? SearchPageSize : Math.Min(r.PageCount, 100);
            var items = Page(Find(r.Q, r.OrderBy), r.RowNumber, size).Select(p => Item(c, p)).ToList();
            return new { Status = true, Items = items };
        }

        object SearchFinished(Ctx c)
        {
            var p = ProductByCode(c.Req<SearchRequest>()?.Q);
            return p == null ? new { Status = false } : (object)new { Status = true, Items = new[] { Item(c, p) } };
        }

        object LoadMenuFull(Ctx c) => new { Status = true, Items = seed.Groups.Select(g => new { g.ID, g.Title }).ToList() };

        object SearchGroup(Ctx c)
        {
            var boxes = new List<object>();
            if (seed.GroupBoxVideo != null) boxes.Add(new { seed.GroupBoxVideo.Title, seed.GroupBoxVideo.Link, Picture = c.Url(seed.GroupBoxVideo.Picture) });
            boxes.AddRange(seed.Groups.Select(g => new { g.Title, Link = "گروه : " + g.Title, Picture = c.Url(g.Picture) }));
            return new
            {
                Status = true,
                TextileLists = seed.Textiles.Select(t => new { t.Title, Link = "جنس : " + t.Title, Image = c.Url(t.Image) }).ToList(),
                ColorLists = seed.Colors.Select(x => new { x.Title, Link = "رنگ : " + x.Title, Color = x.RGB }).ToList(),
                GroupBoxLists = boxes
            };
        }

        object Elanat(Ctx c)
        {
            var today = DateTime.Now.Date;
            object news(IEnumerable<Product> ps, string what)
            {
                var l = ps.Where(p => p.TotalStock > 0).Select(p => new
                {
                    IDKey = p.Code, Title = p.Title + " - کد " + p.Code, Picture = c.Url(p.PictureSmall),
                    Description = what + " در سایزهای " + string.Join("، ", p.Sizes.Where(s => s.Stock > 0).Select(s => s.Title)) + " به قیمت " + Toman(p.Price) + " تومان",
                    DateUpdated = PersianText.JalaliDate(p.Updated)
                }).ToList();
                return l.Count == 0 ? null : l;
            }
            return new
            {
                Status = true,
                NewItems = news(seed.Products.Where(p => p.IsNew).OrderByDescending(p => p.Added), "جدید"),
                TodayItems = news(seed.Products.Where(p => !p.IsNew && p.Updated.Date == today), "موجود شد"),
                YesterdayItems = news(seed.Products.Where(p => !p.IsNew && p.Updated.Date == today.AddDays(-1)), "موجود شد")
            };
        }

        // ---------------- basket and checkout ----------------

        static List<(int SPID, int Count)> ParseBasket(BasketFinalItem b)
        {
            if (b == null) return null;
            var ids = (b.BasketIDs ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var counts = (b.BasketCounts ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (ids.Length != counts.Length) return null;
            var list = new List<(int, int)>();
            for (int i = 0; i < ids.Length; i++)
            {
                if (!int.TryParse(ids[i], out var id) || !int.TryParse(counts[i], out var n) || n < 0) return null;
                if (n == 0) continue;
                int at = list.FindIndex(x => x.Item1 == id);
                if (at >= 0) list[at] = (id, list[at].Item2 + n); else list.Add((id, n));
            }
            return list;
        }

        List<(int SPID, int Count)> Basket(int uid) => baskets.TryGetValue(uid, out var b) ? b : new();
        Checkout CheckoutOf(int uid) => checkouts.TryGetValue(uid, out var k) ? k : checkouts[uid] = new Checkout();

        object LoadBasket(Ctx c)
        {
            var items = new List<object>();
            foreach (var (spid, count) in Basket(c.User.UID))
            {
                var (p, s) = SizeById(spid);
                if (p == null) continue;
                items.Add(new { PPID = p.PID, SPID = spid, BasketCount = count, Invoice = s.Stock, p.Code, p.Title, PictureSmall = c.Url(p.PictureSmall), SizeTitle = s.Title, p.Price });
            }
            return new { Status = true, Items = items };
        }

        object SaveBasket(Ctx c)
        {
            var list = ParseBasket(c.Req<BasketRequest>()?.BasketFItem);
            if (list == null) return null;
            baskets[c.User.UID] = list.Where(x => SizeById(x.SPID).P != null).ToList();
            return new { Status = true, Msg = "" };
        }

        class Priced
        {
            public List<(Product P, ProductSize S, int Count)> Lines = new();
            public int CountSum; public long SumPrice, Discount, Postal; public string PostalTitle = "";
            public long Final => SumPrice == 0 ? 0 : Math.Max(0, SumPrice - Discount + Postal);
        }

        /// <summary>Prices a basket at the counts the stock allows, with the user's discount code and a shipping method.</summary>
        Priced Price(int uid, List<(int SPID, int Count)> basket, int shippingId)
        {
            var pr = new Priced();
            foreach (var (spid, count) in basket)
            {
                var (p, s) = SizeById(spid);
                if (p == null) continue;
                int n = Math.Min(count, s.Stock);
                if (n <= 0) continue;
                pr.Lines.Add((p, s, n));
                pr.CountSum += n;
                pr.SumPrice += n * p.Price;
            }
            var co = CheckoutOf(uid);
            var d = seed.Discounts.FirstOrDefault(x => string.Equals(x.Code, co.DiscountCode, StringComparison.OrdinalIgnoreCase));
            if (d != null && pr.SumPrice > 0 && pr.SumPrice >= d.MinBasket)
                pr.Discount = Math.Min(pr.SumPrice * d.Percent / 100, d.MaxPrice > 0 ? d.MaxPrice : long.MaxValue);
            var ship = seed.Shipping.FirstOrDefault(x => x.ID == shippingId) ?? seed.Shipping.FirstOrDefault();
            if (ship != null && pr.SumPrice > 0) { pr.Postal = ship.Price; pr.PostalTitle = ship.Title; }
            return pr;
        }

        object BasketFinal(Ctx c)
        {
            var list = ParseBasket(c.Req<BasketRequest>()?.BasketFItem);
            if (list == null) return null;
            baskets[c.User.UID] = list.Where(x => SizeById(x.SPID).P != null).ToList();
            var pr = Price(c.User.UID, list, CheckoutOf(c.User.UID).ShippingID);
            return new
            {
                Status = true,
                BasketIDs = string.Join(",", pr.Lines.Select(l => l.S.SPID)),
                BasketCounts = string.Join(",", pr.Lines.Select(l => l.Count)),
                CountSum = pr.CountSum, DiscountPrice = pr.Discount, PostalPrice = pr.Postal, pr.PostalTitle,
                pr.SumPrice, SumPriceFinal = pr.Final, SumPriceFinalHorofi = PersianText.Words(pr.Final)
            };
        }

        object LoadProvince(Ctx c) => new { Status = true, Items = seed.Provinces.Select(p => new { p.ID, p.Title }).ToList() };

        object LoadCity(Ctx c)
        {
            var p = seed.Provinces.FirstOrDefault(x => x.ID == (c.Req<CityRequest>()?.ProvinceID ?? 0));
            return p == null ? null : new { Status = true, Items = p.Cities.Select(x => new { x.ID, x.Title }).ToList() };
        }

        object NahvehErsal(Ctx c) => new { Status = true, Items = seed.Shipping.Select(s => new { s.ID, s.Title }).ToList() };

        object NahvehErsalChange(Ctx c)
        {
            var s = seed.Shipping.FirstOrDefault(x => x.ID == (c.Req<IdTitle>()?.ID ?? 0));
            if (s == null) return Fail("روش ارسال نامعتبر است");
            CheckoutOf(c.User.UID).ShippingID = s.ID;
            return new { Status = true, Msg = "" };
        }

        object NahvehPardakht(Ctx c) => new { Status = true, Items = seed.Payments.Select(p => new { p.ID, p.Key, p.Title }).ToList() };

        object DiscountAdd(Ctx c)
        {
            var code = N(c.Req<DiscountRequest>()?.TCode);
            var d = seed.Discounts.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
            if (d == null || usedDiscounts.Contains(c.User.UID + ":" + d.Code.ToUpperInvariant())) return null;
            CheckoutOf(c.User.UID).DiscountCode = d.Code;
            return new { Status = true, Msg = "" };
        }

        object CustomerList(Ctx c)
        {
            var r = c.Req<CustomerListRequest>() ?? new CustomerListRequest();
            var q = N(r.Q);
            var list = recipients.Where(x => x.UID == c.User.UID).OrderByDescending(x => x.At)
                .Where(x => q == "" || N(x.NameFamily).Contains(q) || x.Mobile.Contains(q) || N(x.Address).Contains(q))
                .Select(x => new { x.NameFamily, x.Mobile, x.ProvinceID, x.CityID, x.Address, x.PostalCode, x.StatusID });
            var page = Page(list, r.RowNumber, CustomerPageSize).ToList();
            return new { Status = true, Items = page.Count == 0 ? null : page };
        }

        string CheckPlace(int provinceId, int cityId, out string place)
        {
            place = null;
            var pv = seed.Provinces.FirstOrDefault(x => x.ID == provinceId);
            var ct = pv?.Cities.FirstOrDefault(x => x.ID == cityId);
            if (ct == null) return "استان یا شهر نامعتبر است";
            place = pv.Title + " " + ct.Title;
            return null;
        }

        string PayUrl(Ctx c, Invoice inv) => c.Base + "Users/Pay.aspx?fid=" + inv.FID + "&key=" + inv.PayKey;

        object SaveFactor(Ctx c)
        {
            var r = c.Req<SaveFactorRequest>();
            var u = c.User;
            var cu = r?.Customer;
            if (cu == null) return null;
            var same = invoices.FirstOrDefault(i => i.UID == u.UID && !string.IsNullOrEmpty(r.RandomKey) && i.RandomKey == r.RandomKey);
            if (same != null) return new { Status = true, Url = PayUrl(c, same) };

            var nameFamily = cu.NameFamily?.Trim() ?? "";
            var address = (cu.Address ?? "").Replace("'", " ").Trim();
            var postal = N(cu.PostalCode);
            if (nameFamily.Length < 5 || nameFamily.Length > 30 || !IsMobile(cu.Mobile) || address.Length < 16) return null;
            if (postal != "" && !Regex.IsMatch(postal, @"^\d{10}$")) return null;
            if (CheckPlace(cu.ProvinceID, cu.CityID, out _) != null) return null;
            var ship = seed.Shipping.FirstOrDefault(x => x.ID == r.NahvehErsalID);
            if (ship == null || (ship.CityIDs.Count > 0 && !ship.CityIDs.Contains(cu.CityID))) return null;
            var pay = seed.Payments.FirstOrDefault(x => x.ID == r.NahvehPardakhtID && x.Key == r.NahvehPardakhtKey);
            if (pay == null) return null;
            var senderMobile = N(r.SenderMobile);
            var senderName = r.SenderNamefamily?.Trim() ?? "";
            if ((senderMobile != "" || senderName != "") && (!IsMobile(senderMobile) || senderName.Length < 3)) return null;

            var basket = Basket(u.UID);
            var pr = Price(u.UID, basket, ship.ID);
            // every line must still be in stock at the count asked for, and the total the same as shown
            if (pr.Lines.Count == 0 || pr.CountSum != basket.Sum(b => b.Count) || pr.Final != r.SumPrice) return null;

            var co = CheckoutOf(u.UID);
            var inv = new Invoice
            {
                FID = nextFid++, UID = u.UID, RandomKey = r.RandomKey ?? "", PayKey = NewKey(8),
                StatusID = r.FStatus == "1" ? 1 : 0, NameFamily = nameFamily, Mobile = N(cu.Mobile), ProvinceID = cu.ProvinceID, CityID = cu.CityID,
                Address = address, PostalCode = postal, SenderName = senderName, SenderMobile = senderMobile,
                ShippingID = ship.ID, PaymentID = pay.ID, SumPrice = pr.Final, Takhfif = pr.Discount, Postal = pr.Postal, Goods = pr.SumPrice,
                DiscountCode = pr.Discount > 0 ? co.DiscountCode : null, Added = DateTime.Now
            };
            foreach (var (p, s, n) in pr.Lines)
            {
                s.Stock -= n;
                inv.Rows.Add(new InvoiceRow { PID = p.PID, Code = p.Code, SPID = s.SPID, SizeTitle = s.Title, Count = n, Price = p.Price, SalePrice = p.SalePrice, Picture = p.PictureSmall });
            }
            invoices.Add(inv);
            baskets.Remove(u.UID);
            if (inv.DiscountCode != null) usedDiscounts.Add(u.UID + ":" + inv.DiscountCode.ToUpperInvariant());
            co.DiscountCode = null;
            if (senderName != "") { u.SenderMobile = senderMobile; u.SenderNamefamily = senderName; }
            recipients.RemoveAll(x => x.UID == u.UID && x.Mobile == inv.Mobile && x.NameFamily == inv.NameFamily && x.Address == inv.Address);
            recipients.Add(new Recipient { UID = u.UID, At = DateTime.Now, NameFamily = inv.NameFamily, Mobile = inv.Mobile, ProvinceID = inv.ProvinceID, CityID = inv.CityID, Address = inv.Address, PostalCode = inv.PostalCode, StatusID = 0 });
            return new { Status = true, Url = PayUrl(c, inv) };
        }

        object FactorView(Ctx c, Invoice i)
        {
            CheckPlace(i.ProvinceID, i.CityID, out var place);
            string description = i.Paid ? "پرداخت شده" : "در انتظار پرداخت";
            return new
            {
                i.FID, i.NameFamily, i.SumPrice, i.Takhfif, HazineHamloNagl = i.Postal, i.Mobile, i.PostalCode,
                CodeRahgiri1 = "", CodeRahgiri2 = i.Tracking, i.StatusID, StatusTitle = StatusTitles.GetValueOrDefault(i.StatusID.ToString(), ""),
                AllCountsSum = i.Rows.Sum(x => x.Count), DateAdded = PersianText.JalaliDate(i.Added), TimeAdded = PersianText.Time(i.Added),
                Address = (place + " " + i.Address).Trim(),
                NahveErsal = seed.Shipping.FirstOrDefault(x => x.ID == i.ShippingID)?.Title ?? "",
                NahvePardakht = seed.Payments.FirstOrDefault(x => x.ID == i.PaymentID)?.Title ?? "",
                Description = description, SenderName = i.SenderName,
                FactorDetItems = i.Rows.Select(x => new { CodeGrp = x.Code, SizeID = x.SPID, SizeSt = x.SizeTitle, x.Count, x.Price, Picture = c.Url(x.Picture) }).ToList(),
                FerestandeKadrVisible = i.SenderName != "", DescriptionVisible = description != ""
            };
        }

        object Factors(Ctx c)
        {
            var r = c.Req<FactorListRequest>() ?? new FactorListRequest { StatusID = -1 };
            var mine = invoices.Where(i => i.UID == c.User.UID).OrderByDescending(i => i.FID).ToList();
            List<Invoice> list;
            if (r.FactorID > 0)
            {
                list = mine.Where(i => i.FID == r.FactorID).ToList();
                if (list.Count == 0) return null;
            }
            else
            {
                var q = N(r.Q);
                list = mine.Where(i => (r.StatusID == -1 || i.StatusID == r.StatusID)
                    && (q == "" || i.FID.ToString() == q || N(i.NameFamily).Contains(q) || i.Mobile.Contains(q) || N(i.Address).Contains(q) || i.Rows.Any(x => x.Code == q))).ToList();
            }
            var info = new
            {
                CountOfFactors = list.Count,
                SumOfFactors = list.Sum(i => i.Rows.Sum(x => x.Count)),
                SumOfPriceT = (int)(list.Sum(i => i.SumPrice) / 1000),
                SumOfSoodT = (int)(list.Sum(i => i.Takhfif + i.Rows.Sum(x => x.SalePrice > x.Price ? (x.SalePrice - x.Price) * x.Count : 0)) / 1000)
            };
            var page = (r.FactorID > 0 ? list : Page(list, r.RowNumber, FactorPageSize)).Select(i => FactorView(c, i)).ToList();
            return new { Status = true, Infos = new[] { info }, Items = page.Count == 0 ? null : page };
        }

        Invoice EditableInvoice(Ctx c, int fid) => invoices.FirstOrDefault(i => i.FID == fid && i.UID == c.User.UID && (i.StatusID == 0 || i.StatusID == 1));

        object EditFactor(Ctx c)
        {
            var r = c.Req<EditFactorRequest>();
            var cu = r?.Customer;
            var inv = r == null ? null : EditableInvoice(c, r.FactorID);
            if (cu == null || inv == null) return null;
            if (cu.StatusID == 0 || cu.StatusID == 1)
            {
                inv.StatusID = cu.StatusID;
                return new { Status = true, Msg = "" };
            }
            if (cu.StatusID != -1) return null;
            bool hasName = !string.IsNullOrEmpty(cu.NameFamily), hasMobile = !string.IsNullOrEmpty(cu.Mobile),
                 hasPostal = !string.IsNullOrEmpty(cu.PostalCode), hasPlace = cu.ProvinceID > 0 || cu.CityID > 0 || !string.IsNullOrEmpty(cu.Address);
            if (new[] { hasName, hasMobile, hasPostal, hasPlace }.Count(x => x) != 1) return null;
            if (hasName)
            {
                var v = cu.NameFamily.Trim();
                if (v.Length < 5 || v.Length > 30) return null;
                inv.NameFamily = v;
            }
            else if (hasMobile)
            {
                if (!IsMobile(cu.Mobile)) return null;
                inv.Mobile = N(cu.Mobile);
            }
            else if (hasPostal)
            {
                var v = N(cu.PostalCode);
                if (!Regex.IsMatch(v, @"^\d{10}$")) return null;
                inv.PostalCode = v;
            }
            else
            {
                var address = (cu.Address ?? "").Replace("'", " ").Trim();
                if (address.Length < 16 || CheckPlace(cu.ProvinceID, cu.CityID, out _) != null) return null;
                var ship = seed.Shipping.FirstOrDefault(x => x.ID == inv.ShippingID);
                if (ship != null && ship.CityIDs.Count > 0 && !ship.CityIDs.Contains(cu.CityID)) return null;
                inv.ProvinceID = cu.ProvinceID; inv.CityID = cu.CityID; inv.Address = address;
            }
            return new { Status = true, Msg = "" };
        }

        object ChgFactorDet(Ctx c)
        {
            var r = c.Req<EditFactorDetRequest>();
            var d = r?.FactorDetItm;
            var p = d == null ? null : ProductByCode(d.CodeGrp);
            if (p == null) return null;
            if (r.FactorID == 0)
            {
                int need = Math.Max(d.Count, 1);
                var sizes = p.Sizes.Where(s => s.SPID == d.SizeID || s.Stock >= need)
                    .Select(s => new { CodeGrp = p.Code, SizeID = s.SPID, SizeSt = s.Title, d.Count, p.Price, Picture = "#ffffff" }).ToList();
                return new { Status = true, Items = sizes };
            }
            var inv = EditableInvoice(c, r.FactorID);
            var row = inv?.Rows.FirstOrDefault(x => x.Code == p.Code && x.SPID == d.SizeID);
            var to = p.Sizes.FirstOrDefault(s => s.SPID == r.NewSizeID);
            if (row == null || to == null || to.SPID == row.SPID || to.Stock < row.Count) return null;
            var from = p.Sizes.FirstOrDefault(s => s.SPID == row.SPID);
            if (from != null) from.Stock += row.Count;
            to.Stock -= row.Count;
            var existing = inv.Rows.FirstOrDefault(x => x != row && x.SPID == to.SPID);
            if (existing != null) { existing.Count += row.Count; inv.Rows.Remove(row); }
            else { row.SPID = to.SPID; row.SizeTitle = to.Title; }
            return new { Status = true, Items = inv.Rows.Select(x => new { CodeGrp = x.Code, SizeID = x.SPID, SizeSt = x.SizeTitle, x.Count, x.Price, Picture = c.Url(x.Picture) }).ToList() };
        }

        // ---------------- wallet ----------------

        object Charge(Ctx c)
        {
            var paid = topUps.Where(t => t.UID == c.User.UID && t.Paid).ToList();
            return new
            {
                Status = true,
                Infos = new[] { new { SumOfBonosT = (int)(paid.Sum(t => t.ChargePrice - t.PayPrice) / 1000), SumOfChargeT = (int)(paid.Sum(t => t.ChargePrice) / 1000) } },
                Items = seed.ChargeOffers.Select(o => new { o.Title, o.StarCount, o.PayPrice, o.ChargePrice, BankNames = o.BankNames ?? "" }).ToList()
            };
        }

        object ChargeLink(Ctx c)
        {
            var r = c.Req<ChargeLinkRequest>();
            if (r == null) return null;
            var offer = seed.ChargeOffers.FirstOrDefault(o => o.PayPrice == r.PayPrice && o.ChargePrice == r.ChargePrice);
            if (offer == null || !(offer.BankNames ?? "").Split(',', StringSplitOptions.TrimEntries).Contains(r.BankKey)) return null;
            var t = new TopUp { ID = nextTopUp++, UID = c.User.UID, BankKey = r.BankKey, PayPrice = offer.PayPrice, ChargePrice = offer.ChargePrice, PayKey = NewKey(8) };
            topUps.Add(t);
            return new { Status = true, PayLink = c.Base + "Users/Pay.aspx?chargeid=" + t.ID + "&key=" + t.PayKey };
        }

        object BankPayList(Ctx c)
        {
            var r = c.Req<RowRequest>() ?? new RowRequest();
            var u = c.User;
            var rows = ledger.Where(l => l.UID == u.UID).OrderBy(l => l.At).ToList();
            long running = 0;
            var all = rows.Select((l, i) =>
            {
                running += l.Credit - l.Debit;
                return new
                {
                    OrderBy = i + 1, NameFamily = ((u.Name ?? "") + " " + (u.SurName ?? "")).Trim(), Username = u.Username ?? "", l.Description,
                    Bestankar = l.Credit, Bedehkar = l.Debit, Total = running, DateAdded = PersianText.JalaliDate(l.At), TimeAdded = PersianText.Time(l.At), l.FID, l.BankID
                };
            }).ToList();
            all.Reverse();
            var page = Page(all, r.RowNumber, LedgerPageSize).ToList();
            return new
            {
                Status = true,
                Infos = new[] { new { SumOfBestankariT = (int)(rows.Sum(l => l.Credit) / 1000), SumOfBedehkariT = (int)(rows.Sum(l => l.Debit) / 1000), SumOfMandehT = (int)(running / 1000) } },
                Items = page.Count == 0 ? null : page
            };
        }

        /// <summary>The ledger rows of a paid invoice: the bank's payment in (none for the wallet), then the purchase out.</summary>
        void Settle(Invoice inv, SeedPayment pay, DateTime at)
        {
            int bank = Math.Max(0, Array.IndexOf(BankKeys, pay.Key));
            if (pay.Key != "Wallet")
                ledger.Add(new LedgerRow { UID = inv.UID, Credit = inv.SumPrice, Description = pay.Title, At = at, FID = inv.FID, BankID = bank });
            ledger.Add(new LedgerRow { UID = inv.UID, Debit = inv.SumPrice, Description = "خرید کالا", At = at, FID = inv.FID, BankID = bank });
        }

        /// <summary>
        /// The bank's page: settles the invoice (bank: credit then debit; wallet: debit if the balance allows) or the
        /// top-up (credit), once, and gives the app's return link; null for an unknown link.
        /// </summary>
        public string Pay(string fid, string chargeId, string key)
        {
            lock (gate)
            {
                var now = DateTime.Now;
                if (int.TryParse(fid, out var f))
                {
                    var inv = invoices.FirstOrDefault(i => i.FID == f && i.PayKey == key);
                    if (inv == null) return null;
                    if (!inv.Paid)
                    {
                        var pay = seed.Payments.First(p => p.ID == inv.PaymentID);
                        if (pay.Key == "Wallet" && Balance(inv.UID) < inv.SumPrice) return "torritec://pay?retfromapp=1&status=failed";
                        Settle(inv, pay, now);
                        inv.Paid = true;
                    }
                    return "torritec://pay?retfromapp=1&fid=" + inv.FID + "&bsp=" + inv.SumPrice;
                }
                if (int.TryParse(chargeId, out var cid))
                {
                    var t = topUps.FirstOrDefault(x => x.ID == cid && x.PayKey == key);
                    if (t == null) return null;
                    if (!t.Paid)
                    {
                        ledger.Add(new LedgerRow
                        {
                            UID = t.UID, Credit = t.ChargePrice, At = now, BankID = Math.Max(0, Array.IndexOf(BankKeys, t.BankKey)),
                            Description = "شارژ کیف پول شماره " + t.ID + " (پرداخت " + Toman(t.PayPrice) + " تومان، هدیه " + Toman(t.ChargePrice - t.PayPrice) + " تومان)"
                        });
                        t.Paid = true;
                    }
                    return "torritec://pay?retfromapp=1&chargeid=" + t.ID + "&bsp=" + t.ChargePrice;
                }
                return null;
            }
        }

        // ---------------- pages and media ----------------

        object BgImages(Ctx c) => new { Status = true, Items = seed.BgImages.Select(b => new { b.Key, Picture = c.Url(b.Picture), b.Title, b.Description }).ToList() };

        object LoadPage(Ctx c)
        {
            var name = c.Req<LoadPageRequest>()?.Pagename ?? "";
            var page = seed.Pages.FirstOrDefault(kv => string.Equals(kv.Key, name.Trim(), StringComparison.OrdinalIgnoreCase));
            return page.Key == null ? null : new { Status = true, LoadPageItems = new[] { new { ContentHTML = page.Value } } };
        }

        /// <summary>The product page that App.LinkToProduct opens: what the app's search finds for q, with code, title, price and picture.</summary>
        public string ProductsHtml(string q, string baseUrl)
        {
            lock (gate)
            {
                var c = new Ctx { Base = baseUrl };
                var rows = Find(q, "").Select(p => "<div><img src=\"" + WebUtility.HtmlEncode(c.Url(p.Picture)) + "\"/><p>کد محصول : " + WebUtility.HtmlEncode(p.Code) +
                    "</p><p>" + WebUtility.HtmlEncode(p.Title) + "</p><p>" + Toman(p.Price) + " تومان</p></div>").ToList();
                return rows.Count == 0 ? "<p>متاسفانه موردی یافت نشد</p>" : string.Concat(rows);
            }
        }

        /// <summary>Whether path (without its leading slash) is the download link that checkupgrade gives.</summary>
        public bool IsDownload(string path) => !string.IsNullOrEmpty(seed.Version?.DownloadLink) && path.Equals(seed.Version.DownloadLink, StringComparison.OrdinalIgnoreCase);

        /// <summary>The HTML of the seed's page of that name (the rules page the app opens in the browser).</summary>
        public string PageHtml(string name) => seed.Pages.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value ?? "";

        /// <summary>The post-tracking page's text for a tracking code given as its digits: the state of the parcel it names.</summary>
        public string PostTracking(string q)
        {
            lock (gate)
            {
                var inv = invoices.FirstOrDefault(i => i.Tracking != "" && string.Concat(i.Tracking.Where(char.IsAsciiDigit)) == q);
                return inv == null ? "کد رهگیری " + q + " یافت نشد" : "مرسوله با کد رهگیری " + inv.Tracking + " : " + StatusTitles[inv.StatusID.ToString()];
            }
        }

        public (byte[] Bytes, string ContentType)? GetMedia(string name)
        {
            lock (gate)
            {
                if (uploads.TryGetValue(name, out var up)) return up;
                if (!mediaFiles.Contains(name)) return null;
                return name.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) ? (Media.Mp4, "video/mp4") : (Media.BlankJpeg, "image/jpeg");
            }
        }
    }
}
