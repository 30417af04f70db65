/*
 * Binds a modal settings page: on construction each switch and editor is filled from stored
 * settings read by key, and a list of background images is fetched from the "bgimages" endpoint
 * and the stored choice is selected. Switch and editor values are written back under the same keys
 * only when the page is dismissed or the back button is pressed. A picked background is saved at
 * once. Two basket switches are kept consistent with each other.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TorriTec.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorriTec
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        LgC Lg = new LgC();
        /// <summary>
        /// Lets the first SelectionChanged event through without saving; every later change is
        /// written immediately.
        /// </summary>
        bool IsCollectionBgInstaLoaded = false;

        public SettingsPage()
        {
            InitializeComponent();
            
            SwitchLoginTwoStep.IsToggled = Lg.GetSettingsBool("SwitchLoginTwoStep");
            SwitchMoreInfo.IsToggled = Lg.GetSettingsBool("SwitchMoreInfo");
            SwitchFactorNoKadr.IsToggled = Lg.GetSettingsBool("SwitchFactorNoKadr");
            SwitchFactorNoDesc.IsToggled = Lg.GetSettingsBool("SwitchFactorNoDesc");
            SwitchFactorNotShow.IsToggled = Lg.GetSettingsBool("SwitchFactorNotShow");
            SwitchAddToBasketFast.IsToggled = Lg.GetSettingsBool("SwitchAddToBasketFast");
            SwitchAddToBasketGo.IsToggled = Lg.GetSettingsBool("SwitchAddToBasketGo");
            SwitchSizeListShow.IsToggled = Lg.GetSettingsBool("SwitchSizeListShow");
            SwitchAlertOn.IsToggled = Lg.GetSettingsBool("SwitchAlertOn");
            SwitchShowAlertFinished.IsToggled = Lg.GetSettingsBool("SwitchShowAlertFinished");
            SwitchNoSaveChart.IsToggled = Lg.GetSettingsBool("SwitchNoSaveChart");
            SwitchNoSaveBazshodeh.IsToggled = Lg.GetSettingsBool("SwitchNoSaveBazshodeh");
            // The stored "SwitchNoSaveClip" value is shown inverted, and SaveState inverts it
            // again, so both places must change together.
            SwitchNoSaveClip.IsToggled = !Lg.GetSettingsBool("SwitchNoSaveClip");

            var sharetemplate = Lg.GetSettingsString("EditorMatnAkharShareNew");
            // A missing or empty stored share text falls back to StaticsText.ShareTemplate, so the
            // editor never starts blank.
            if (string.IsNullOrEmpty(sharetemplate))
            {
                sharetemplate = StaticsText.ShareTemplate;
            }
            EditorMatnAkharShare.Text = sharetemplate;
            EditorHashtags.Text = Lg.GetSettingsString("EditorHashtags");



            ObservableCollection<MenuList> BgInsta = new ObservableCollection<MenuList>();
            CollectionViewBgInsta.ItemsSource = BgInsta;
            CollectionViewBgInsta.SelectedItem = new Binding("Key");
            // get bgimages
            Device.BeginInvokeOnMainThread(async () => {
                var getresp = await App.rcs.ClientPostAsync<NullRequest, BgImagesResponse>("bgimages", null);
                if (getresp != null && getresp.Status && getresp.Items != null)
                {
                    foreach (var readitem in getresp.Items)
                    {
                        BgInsta.Add(readitem);
                        // The item whose Key equals the stored "SelectedBgInsta" becomes the
                        // selection and is scrolled to the centre once all items are added.
                        if (readitem.Key == Lg.GetSettingsString("SelectedBgInsta"))
                        {
                            CollectionViewBgInsta.SelectedItem = readitem;
                        }
                    }
                    CollectionViewBgInsta.ScrollTo(CollectionViewBgInsta.SelectedItem, -1, ScrollToPosition.Center, false);
                }
            });
            
            
        }

        private void SaveState()
        {
            Lg.SetSettings("SwitchLoginTwoStep", SwitchLoginTwoStep.IsToggled);
            Lg.SetSettings("SwitchMoreInfo", SwitchMoreInfo.IsToggled);
            Lg.SetSettings("SwitchFactorNoKadr", SwitchFactorNoKadr.IsToggled);
            Lg.SetSettings("SwitchFactorNoDesc", SwitchFactorNoDesc.IsToggled);
            Lg.SetSettings("SwitchFactorNotShow", SwitchFactorNotShow.IsToggled);
            Lg.SetSettings("SwitchAddToBasketFast", SwitchAddToBasketFast.IsToggled);
            Lg.SetSettings("SwitchAddToBasketGo", SwitchAddToBasketGo.IsToggled);
            Lg.SetSettings("SwitchSizeListShow", SwitchSizeListShow.IsToggled);
            Lg.SetSettings("SwitchAlertOn", SwitchAlertOn.IsToggled);
            Lg.SetSettings("SwitchShowAlertFinished", SwitchShowAlertFinished.IsToggled);
            Lg.SetSettings("SwitchNoSaveChart", SwitchNoSaveChart.IsToggled);
            Lg.SetSettings("SwitchNoSaveBazshodeh", SwitchNoSaveBazshodeh.IsToggled);
            Lg.SetSettings("SwitchNoSaveClip", !SwitchNoSaveClip.IsToggled);
            Lg.SetSettings("EditorMatnAkharShareNew", EditorMatnAkharShare.Text);
            // Normalises the hashtag text into one space-separated line, for example "sale\nnew
            // #hot" becomes " #sale #new #hot", leading space included. Empty text is saved as "".
            string HashtagsValue = "";
            if (!string.IsNullOrEmpty(EditorHashtags.Text))
            {
                var words = EditorHashtags.Text.Replace(System.Environment.NewLine, " ").Split(' ');
                foreach (string word in words)
                {
                    if (!string.IsNullOrWhiteSpace(word))
                    {
                        // Words that contain "#" anywhere are kept as typed; only words without
                        // one get a "#" prefix.
                        if (!word.Contains("#"))
                        {
                            HashtagsValue += " #" + word;
                        }
                        else
                        {
                            HashtagsValue += " " + word;
                        }
                    }
                }
            }
            Lg.SetSettings("EditorHashtags", HashtagsValue);
        }

        void OnToggledAddToBasketFast(object sender, ToggledEventArgs e)
        {
            // Turning Fast on forces Go on, and turning Go off forces Fast off, so Fast on always
            // implies Go on. Each change raises the other handler once, which then does nothing,
            // so there is no loop.
            if (SwitchAddToBasketFast.IsToggled)
            {
                SwitchAddToBasketGo.IsToggled = true;
            }
            
        }

        void OnToggledAddToBasketGo(object sender, ToggledEventArgs e)
        {
            if (!SwitchAddToBasketGo.IsToggled)
            {
                SwitchAddToBasketFast.IsToggled = false;
            }
        }

        void OnCollectionViewBgInstaChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsCollectionBgInstaLoaded)
            {
                // A cleared selection saves a null key.
                var selecteditem = e.CurrentSelection.FirstOrDefault() as MenuList;
                Lg.SetSettings("SelectedBgInsta", selecteditem?.Key);
            } else
            {
                IsCollectionBgInstaLoaded = true;
            }
        }

        void Handle_ScrollChanged(object sender, ScrolledEventArgs e)
        {
            var newvalue = e.ScrollY;
            // The header is 128 high at or above the top and shrinks one unit per unit scrolled
            // down to 48 at 80; for example, ScrollY 30 gives 98.
            TopImage.HeightRequest = newvalue > 0 ? (newvalue <= 80) ? 128 - newvalue : 48 : 128;
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            // Saves before closing, because switch and editor changes are not written anywhere
            // else.
            SaveState();
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            SaveState();
            Navigation.PopModalAsync(false);
            // Returning true suppresses the default back handling; the page saves and pops itself
            // without awaiting the pop.
            return true;
        }
    }
}
