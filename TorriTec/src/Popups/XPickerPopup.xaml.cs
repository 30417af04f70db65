/*
 * Shows a titled list of XPickerItem entries in a popup and hands the tapped item back to whoever
 * awaits Show. Show stores a TaskCompletionSource and pushes the page. The selection, cancel,
 * close, background and back handlers each complete it, with the item or with null.
 * App.IsShowPopup is set on push and cleared on every exit path. Search text swaps the list's
 * ItemsSource between a filtered view and the full list.
 */
using Rg.Plugins.Popup.Services;
using TorriTec.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XPickerPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        readonly LgC Lg = new LgC();
        /// <summary>
        /// Set by Show and completed with TrySetResult, so only the first exit path decides the
        /// result and later ones do nothing.
        /// </summary>
        private TaskCompletionSource<object> _tcs = null;
        private readonly ObservableCollection<XPickerItem> ilist = null;

        public XPickerPopup(string title,ObservableCollection<TorriTec.Models.XPickerItem> xpikeritem,  string searchplaceholder="",string cancelTitle= "لغو")
        {
            InitializeComponent();
            // The popup shown is closed first, so its caller goes on.
            if (App.IsShowPopup)
            {
                App.CloseShownPopup();
            }

            if (!string.IsNullOrEmpty(title))
            {
                LabelTitle.Text = title;
                LabelTitle.IsVisible = true;
            }
            ilist = xpikeritem;
            PopupList.ItemsSource = ilist;
            // With 10 items or fewer, each row gets 45 units, so 4 items give a 180-high list.
            // Longer lists keep their default height.
            if (ilist.Count <=10)
                PopupList.HeightRequest = ilist.Count * 45;
            //Show search box if hase any placeholder
            if (!string.IsNullOrEmpty(searchplaceholder))
            {
                SearchBarBox.Placeholder = searchplaceholder;
                SearchBarBoxFrame.IsVisible = true;
            }
            //-Show Cancel buttom if cancel buttom text is not empty
            if (!string.IsNullOrEmpty(cancelTitle))
            {
                ButtonCancel.Text = cancelTitle;
                ButtonCancel.IsVisible = true;
            }
        }

        protected void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            if (ilist != null)
            {
                PopupList.BeginRefresh();
                // Empty or whitespace-only text restores the full list. Otherwise an item stays if
                // its Title contains the raw text, or if its Lg.FarsiProblem form contains the
                // trimmed Lg.FarsiProblem form of the text.
                PopupList.ItemsSource = !string.IsNullOrWhiteSpace(e.NewTextValue) ? ilist.Where(x => x.Title.Contains(e.NewTextValue) || Lg.FarsiProblem(x.Title).Contains(Lg.FarsiProblem(e.NewTextValue).Trim())) : ilist;
                PopupList.EndRefresh();
            }
        }

        public async Task<object> Show()
        {
            _tcs = new TaskCompletionSource<object>();
            await PopupNavigation.Instance.PushAsync(this);
            App.IsShowPopup = true;
            // Resumes with the selected item, or with null when the user cancels, closes, taps
            // outside or presses back.
            return await _tcs.Task;
        }

        /// <summary>
        /// Returnd selets object to caler
        /// </summary>
        private async void PopupList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the next step raises this event again with null, and this
            // check ignores that second call.
            if (((ListView)sender).SelectedItem==null)
                return;
            // The item is kept before the selection is cleared, so the same row can be tapped
            // again later.
            var selecteditm = e.SelectedItem;
            ((ListView)sender).SelectedItem = null;
            // The popup is popped before the result is set, so the caller resumes only after the
            // popup has closed.
            await PopupNavigation.Instance.PopAsync();
            App.IsShowPopup = false;
            _tcs?.TrySetResult(selecteditm);
        }

        // Close Popup pag wheb cancel button clicked
        private async void ButtonCancel_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync();
            App.IsShowPopup = false;
            _tcs?.TrySetResult(null);
        }

        //Close Popup pag wheb cancel Xclose clicked
        private async void OnClose(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync();
            App.IsShowPopup = false;
            _tcs?.TrySetResult(null);
        }

        protected override bool OnBackgroundClicked()
        {
            App.IsShowPopup = false;
            _tcs?.TrySetResult(null);
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            App.IsShowPopup = false;
            _tcs?.TrySetResult(null);
            return base.OnBackButtonPressed();
        }
    }
}
