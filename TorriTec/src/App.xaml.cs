/*
 * Sets up the application and runs its startup checks. The constructor restores the saved sign-in,
 * picks the main or login page, and, when launched with `opendata` after a payment, queues an
 * alert with the result and may open the invoice. `OnStart` posts device details to "checkupgrade"
 * through the shared `rcs` client. If that fails, it asks a fallback host for a new `ResourceUrl`,
 * rebuilds `rcs` and the main page, and tries again. A newer version prompts an update, opens the
 * download and quits. Otherwise, pinned messages are broadcast through `MessagingCenter`.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TorriTec.Models;
using TorriTec.Popups;
using TorriTec.Services;
using TorriTec.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace TorriTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Set from the persisted "Token" property in the constructor, only when "LoggedIn" is
        /// true.
        /// </summary>
        public static string XToken;
        public static readonly string EmbededImagePath = "TorriTec.Images.";
        /// <summary>
        /// Not readonly because `OnStart` replaces it when the fallback check returns a `NewURL`.
        /// </summary>
        public static string ResourceUrl = "https://www.store.example/";
        public static readonly string ResourceMap = "/Users/Market.aspx";
        public static readonly string LinkToProduct = "Searchshop.aspx?SearchBox=";
        /// <summary>
        /// Shared client, built in the constructor and rebuilt in `OnStart` once `ResourceUrl`
        /// changes.
        /// </summary>
        public static RestClient rcs;
        public static readonly string TelegramBotName = "@examplestorebot";
        public static bool IsShowPopup = false;
        public static bool IsShowBasketFinalPage = false;
        /// <summary>
        /// Used both to pull named values out of `opendata` and to read the `SwitchFactorNotShow`
        /// setting.
        /// </summary>
        private readonly LgC Lg = new LgC();

        /// <summary>
        /// Closes the popup shown as the back key does, so the page awaiting it gets its cancel answer
        /// and goes on; the popup's back handler clears IsShowPopup.
        /// </summary>
        public static void CloseShownPopup()
        {
            // Takes the topmost popup. With an empty stack this is null and nothing happens. The
            // popup is popped explicitly only when its own back handling returns false.
            PopupPage shown = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (shown != null && !shown.SendBackButtonPressed())
                PopupNavigation.Instance.PopAsync(true);
        }

        public App(string opendata = "")
        {
            // Resize mode shrinks the window when the soft keyboard opens, so focused inputs stay
            // visible.
            Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            InitializeComponent();
            // Created before any page or queued work, since both the `opendata` handling and
            // `OnStart` use `rcs`.
            rcs = new RestClient();

            // `ContainsKey` guards the first run, when nothing has been saved; the cast expects a
            // stored bool.
            if (Properties.ContainsKey("LoggedIn") && (bool)Application.Current.Properties["LoggedIn"])
            {
                XToken = (string)Current.Properties["Token"];

                if (!string.IsNullOrWhiteSpace(opendata))
                {
                    // Queued on the main thread, so it runs after the constructor has set
                    // `MainPage` below, which the modal push on `Current.MainPage` needs.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var retfromapp = Lg.Request(opendata, "retfromapp");
                        var fid = Lg.Request(opendata, "fid");
                        var bsp = Lg.Request(opendata, "bsp");
                        var chargeid = Lg.Request(opendata, "chargeid");

                        // Without `retfromapp` nothing is shown. `fid` with `bsp` gives the
                        // invoice alert; `chargeid` with `bsp` gives the charge alert; anything
                        // else gives the failure alert.
                        if (!string.IsNullOrEmpty(retfromapp))
                        {
                            if (!string.IsNullOrEmpty(fid) && !string.IsNullOrEmpty(bsp))
                            {
                                _ = await new DisplayAlertPopup("💯😍💜 با تشکر از خرید شما 💜😍💯", "📜 فاکتور شماره " + fid + " به مبلغ " + bsp + " تومان با موفقیت ایجاد گردید.\n\nبرای جزئیات بیشتر به قسمت فاکتورها مراجعه فرمائید.", "بستن و ادامه", "", 3).Show();

                                // When `SwitchFactorNotShow` is true, only the alert is shown.
                                // Otherwise one invoice is fetched by `FactorID`; `int.Parse`
                                // throws if `fid` is not numeric.
                                if (!Lg.GetSettingsBool("SwitchFactorNotShow"))
                                {
                                    // show last factor

                                    FactorListResponse getresp = await rcs.ClientPostAsync<FactorListRequest, FactorListResponse>("factors", new FactorListRequest { Q = "", RowNumber = 1, FactorID = int.Parse(fid) });

                                    if (getresp != null && getresp.Status && getresp.Items != null) {
                                        // The `break` means only the first returned item is
                                        // opened, so the loop acts as "open the first one if any".
                                        foreach (FactorListItem readitem in getresp.Items) {
                                            await Current.MainPage.Navigation.PushModalAsync(new FactorPopupPage(readitem), false);
                                            break;
                                        }
                                    }
                                }

                            }
                            else if (!string.IsNullOrEmpty(chargeid) && !string.IsNullOrEmpty(bsp))
                            {
                                _ = await new DisplayAlertPopup("💯🤑💰 با تشکر از شارژ شما 💰🤑💯", "📜 شارژ شماره " + chargeid + " به مبلغ " + bsp + " تومان با موفقیت انجام گردید.\n\nبرای اطمینان از شارژ موجودی اعتبار خود را چک نمائید.", "بستن و ادامه", "", 3).Show();
                            }
                            else
                            {
                                _ = await new DisplayAlertPopup("نتیجه پرداخت", "😔 متاسفانه عملیات پرداخت موفقیت آمیز نبود. لطفاً دوباره مراحل خرید را تکرار فرمائید.", "بستن و ادامه", "", 2).Show();
                            }
                        }
                    });
                }

                // Notifications are initialised only on the signed-in path; the login path skips
                // this.
                DependencyService.Get<INotificationManager>().Initialize();

                MainPage = new MainPage();
            }
            else
            {
                MainPage = new LoginPage();
            }
        }

        protected override void OnStart()
        {
            // The async lambda is queued, so `OnStart` returns at once while the checks run.
            Device.BeginInvokeOnMainThread(async () =>
            {
                //go for see new version app
                int thisversion = (int)Application.Current.Resources["Version"];

                var versionInfo = new VersionInfo
                {
                    Version = thisversion,
                    DeviceModel = DeviceInfo.Model,
                    Manufacturer = DeviceInfo.Manufacturer,
                    DeviceName = DeviceInfo.Name,
                    DeviceVersion = DeviceInfo.VersionString,
                    Platform = DeviceInfo.Platform.ToString(),
                    Idiom = DeviceInfo.Idiom.ToString(),
                    DeviceType = DeviceInfo.DeviceType.ToString(),
                };

                // A null response or a false `Status` both count as failure and trigger the
                // fallback below.
                VersionResponse getItems = await rcs.ClientPostAsync<VersionInfo, VersionResponse>("checkupgrade", versionInfo);

                if (getItems == null || !getItems.Status)
                {
                    // Any exception here is swallowed, and `getItems` keeps the first failed
                    // result.
                    try
                    {
                        var client = new HttpClient { BaseAddress = new Uri(@"https://www.store-mirror.example/") };
                        // Posts an empty JSON body; only a success status leads to reading the
                        // reply.
                        var response = await client.PostAsync("/Users/CheckFilter.aspx", new StringContent("", Encoding.UTF8, "application/json"));
                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();

                            // Deserialisation runs on a pool thread, and the result is used back
                            // in this lambda.
                            FilterResponse filterResponse = await Task.Run(() =>
                                Newtonsoft.Json.JsonConvert.DeserializeObject<FilterResponse>(content)
                            );

                            if (filterResponse.Status && !string.IsNullOrEmpty(filterResponse.NewURL))
                            {
                                // ResourceUrl is assigned before the client and main page are
                                // rebuilt, so both are created after the new address is in place;
                                // a login page stays, as no one is signed in.
                                ResourceUrl = filterResponse.NewURL;

                                rcs = new RestClient();

                                if (!(MainPage is LoginPage))
                                    MainPage = new MainPage();

                                // Repeats the same request through the rebuilt client; the result
                                // goes through the same checks below.
                                getItems = await rcs.ClientPostAsync<VersionInfo, VersionResponse>("checkupgrade", versionInfo);
                            }
                        }

                        response.Dispose();
                    }
                    catch (Exception) { }
                }

                // Stops here when both attempts failed, so no update prompt or pinned messages are
                // sent.
                if (getItems == null || !getItems.Status)
                    return;

                // For example, with `thisversion` 12 and `LastVersion` 14 the prompt is shown;
                // with 14 and 14 it is skipped.
                if (thisversion < getItems.LastVersion)
                {
                    bool result = await new DisplayAlertPopup("بروز رسانی نرم افزار", "آخرین نسخه " + getItems.LastVersionTitle + " از برنامه برای نصب آماده است\nلطفاً نسخه جدید را برای استفاده بهینه و برطرف شدن خطاهای احتمالی دانلود و نصب نمائید", "دانلود نسخه جدید", "بله متوجه شدم", 3).Show();

                    // With `Force` set, the download goes ahead whatever the popup returned.
                    if (result || getItems.Force)
                    {
                        // An empty link skips the download and exit, and flow falls through to the
                        // pinned messages.
                        if (!string.IsNullOrEmpty(getItems.DownloadLink))
                        {
                            await Browser.OpenAsync(getItems.DownloadLink, BrowserLaunchMode.SystemPreferred);

                            IDownloader downloader = DependencyService.Get<IDownloader>(DependencyFetchTarget.NewInstance);

                            downloader.OpenApk("");

                            // quit app
                            try
                            {
                                // Three exit calls run in order. An exception from any of them
                                // skips the rest and is ignored.
                                Application.Current.Quit();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                                System.Environment.Exit(0);
                            }
                            catch { }

                            // Returns so pinned messages are not broadcast while the app is
                            // shutting down.
                            return;
                        }
                    }
                }


                // Subscribers listening for "PinnedMsg" with `App` as sender receive the list.
                if (getItems.PMsg != null)
                {
                    MessagingCenter.Send<App, IEnumerable<PinnedMsg>>(this, "PinnedMsg", getItems.PMsg);
                }
            });
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
