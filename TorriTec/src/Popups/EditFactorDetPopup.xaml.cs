/*
 * Shows one factor-detail line in a popup and lets the user pick a different size for it. The
 * constructor displays the line, posts a copy of it to "chgfactordet" on the main thread and lists
 * the returned sizes, marking the one that matches the current size. Tapping a size frame
 * highlights it and records its ID and title. Show pushes the popup and returns a task that accept
 * completes with the chosen size, while cancel, close, background tap and back button complete it
 * with null, each clearing App.IsShowPopup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorriTec.Models;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;

namespace TorriTec.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFactorDetPopup : PopupPage
    {
        /// <summary>
        /// Created afresh by each Show call and null before it, so the handlers below use ?. to
        /// skip completion when Show was never called.
        /// </summary>
        private TaskCompletionSource<XPickerItem> _tcs = null;
        private readonly int currentSizeID = 0;
        /// <summary>
        /// Zero means no size has been chosen yet, which accept rejects.
        /// </summary>
        private int selectedSizeID = 0;
        private string selectedSizeSt = "";
        public EditFactorDetPopup(FactorDetItem FdetItm)
        {
            InitializeComponent();
            // The popup shown is closed first, so its caller goes on.
            if (App.IsShowPopup) App.CloseShownPopup();

            ButtonAccept.Text = "ویرایش";
            ButtonCancel.Text = "لغو";
            currentSizeID = FdetItm.SizeID;
            BindableLayout.SetItemsSource(CurrentFDetLay, new ObservableCollection<FactorDetItem> { FdetItm });
            // The request finishes after the constructor has returned, so the size list and the
            // initial selection appear later.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var getresult = await App.rcs.ClientPostAsync<EditFactorDetRequest, EditFactorDetListResponse>("chgfactordet", new EditFactorDetRequest
                {
                    FactorDetItm = new FactorDetItem
                    {
                        CodeGrp = FdetItm.CodeGrp,
                        Count = FdetItm.Count,
                        Price = FdetItm.Price,
                        SizeID = FdetItm.SizeID,
                        SizeSt = FdetItm.SizeSt
                    }
                });

                // On a null or failed response the loading indicator stays visible and no list or
                // NotFound message is shown.
                if (getresult != null && getresult.Status)
                {
                    LoadSizeactivityIndicator.IsVisible = false;

                    var itemcnt = 0;
                    if (getresult.Items != null)
                    {
                        foreach (FactorDetItem slchild in getresult.Items)
                        {
                            itemcnt++;
                            if (slchild.SizeID == FdetItm.SizeID)
                            {
                                // Gives the matching size the same hex value the tap handler uses
                                // to highlight, and preselects it, so the current size shows as
                                // chosen.
                                slchild.Picture = "#dddddd";
                                selectedSizeID = FdetItm.SizeID;
                                selectedSizeSt = FdetItm.SizeSt;
                            }
                        }
                        BindableLayout.SetItemsSource(LayoutSizeLists, getresult.Items);
                    }
                    // Shows NotFound when Items is null or empty, since itemcnt then stays zero.
                    if (itemcnt == 0) NotFound.IsVisible = true;
                }
            });
        }

        private void LayoutSizeListsTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var FdetSizeFrame = (Frame)sender;
            if (FdetSizeFrame.GestureRecognizers.Count > 0)
            {
                // Relies on the frame's first recognizer being a tap recognizer whose
                // BindingContext is the size item.
                var tapGesture = (TapGestureRecognizer)FdetSizeFrame.GestureRecognizers[0];
                var FactorDetSizeItem = (FactorDetItem)tapGesture.BindingContext;

                // Resets every Frame to white first so only the tapped size stays highlighted.
                foreach (var child in LayoutSizeLists.Children)
                    if (child.GetType() == typeof(Frame))
                        child.BackgroundColor = Color.FromHex("#ffffff");

                FdetSizeFrame.BackgroundColor = Color.FromHex("#dddddd");
                selectedSizeID = FactorDetSizeItem.SizeID;
                selectedSizeSt = FactorDetSizeItem.SizeSt;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public async Task<XPickerItem> Show()
        {
            _tcs = new TaskCompletionSource<XPickerItem>();
            await PopupNavigation.Instance.PushAsync(this, true);
            App.IsShowPopup = true;
            return await _tcs.Task;
        }

        private async void ButtonAccept_Clicked(object sender, EventArgs args)
        {
            // Picking the current size does nothing, leaving the popup open: with current size 3
            // and selection 3, no result is set.
            if (currentSizeID != selectedSizeID && selectedSizeID > 0)
            {
                await PopupNavigation.Instance.PopAsync(true);
                App.IsShowPopup = false;
                _tcs?.TrySetResult(new XPickerItem { ID = selectedSizeID, Title = selectedSizeSt });
            }
        }

        private async void ButtonCancel_Clicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            _tcs?.TrySetResult(null);
        }

        private async void OnClose(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAsync(true);
            App.IsShowPopup = false;
            _tcs?.TrySetResult(null);
        }

        /// <summary>
        /// The base class closes the popup here. TrySetResult makes a second completion harmless,
        /// because it returns false once the task is already set.
        /// </summary>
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
