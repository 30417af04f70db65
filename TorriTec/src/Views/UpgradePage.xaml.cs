/*
 * Checks a server for a newer app version as soon as the page is built, then offers or forces a
 * download. The constructor calls CheckUpgrade, which posts the installed version number and
 * device details and compares that number with the server's latest version. If the server's
 * version is newer, the page shows a download button and stores DownloadLink; otherwise it shows
 * an up-to-date message. DownloadNew runs from the button, or straight away when the server sets
 * Force. It opens the link in a browser and then tries to end the app. The back button and the
 * dismiss button both close the modal page.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TorriTec.Models;
using TorriTec.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradePage : ContentPage
    {
        /// <summary>
        /// Stays empty until the server reports a newer version, and DownloadNew does nothing while
        /// it is empty.
        /// </summary>
        public string DownloadLink = "";

        public UpgradePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it uses the named controls built there.
            CheckUpgrade();
        }

        public void CheckUpgrade()
        {
            // Shown before the server call and hidden again at the end of the main-thread block.
            ActivityIndicatorPage.IsVisible = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                var thisversion = (int)Application.Current.Resources["Version"];
                var thisversionTitle = (string)Application.Current.Resources["VersionTitle"];

                VersionResponse getItems = await App.rcs.ClientPostAsync<VersionInfo, VersionResponse>("checkupgrade", new VersionInfo { Version = thisversion, DeviceModel = DeviceInfo.Model, Manufacturer = DeviceInfo.Manufacturer, DeviceName = DeviceInfo.Name, DeviceVersion = DeviceInfo.VersionString, Platform = DeviceInfo.Platform.ToString(), Idiom = DeviceInfo.Idiom.ToString(), DeviceType = DeviceInfo.DeviceType.ToString() });
                // A null response or a false Status leaves the label as it is and only hides the
                // indicator.
                if ((getItems != null) && (getItems.Status))
                {
                    // With an installed version of 5, a server version of 7 shows the download
                    // button, and a server version of 5 shows the up-to-date message.
                    if (thisversion < getItems.LastVersion)
                    {
                        LabelWait.Text = "نسخه فعلی شما " + thisversionTitle + " می باشد و آخرین نسخه " + getItems.LastVersionTitle;
                        ButtonDownload.Text = "دانلود و نصب نسخه جدید " + getItems.LastVersionTitle;
                        ButtonDownload.IsVisible = true;
                        DownloadLink = getItems.DownloadLink;

                        // Force starts the download without waiting for a tap, after the link has
                        // been stored above.
                        if (getItems.Force == true)
                        {
                            DownloadNew();
                        }
                    }
                    else
                    {
                        LabelWait.Text = "برنامه بروز است\nشما از آخرین نسخه استفاده می کنید\n\nنسخه "+ getItems.LastVersionTitle;
                    }
                }

                ActivityIndicatorPage.IsVisible = false;
            });
        }

        protected async void DownloadNew()
        {
            if (!String.IsNullOrEmpty(DownloadLink))
            {
                // The app is only shut down after the browser has been asked to open the link.
                await Browser.OpenAsync(DownloadLink);
                // The empty catch swallows any exception, so once one call throws, the calls after
                // it are skipped.
                try
                {
                    Application.Current.Quit();
                    Process.GetCurrentProcess().Kill();
                    System.Environment.Exit(0);
                }
                catch { }
            }
           
        }

        protected void ButtonDownload_Clicked(object sender, System.EventArgs args)
        {
            DownloadNew();
        }

        protected async void OnDismissButtonClicked(object sender, System.EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back handling, and the pop is not awaited.
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
