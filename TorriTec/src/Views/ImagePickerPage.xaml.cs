/*
 * Either button asks for the matching permission, then takes a photo from the gallery or the
 * camera and hands its path to a square cropper. A successful crop is uploaded on the main thread.
 * During the upload, IsWorking and the disabled buttons block new picks, dismiss and back. Only a
 * successful upload closes the page. A rejected upload shows a toast and leaves the page open for
 * another try, and a null answer closes nothing.
 */
using System;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Stormlion.ImageCropper;
using TorriTec.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    /// <summary>
    /// Profile picture: a picture from the gallery or the camera is cropped square and uploaded
    /// ("uploadprofilepic"). On success the menu reloads the profile ("RefreshProfile"); however it
    /// closes, the menu's dark background goes away ("hidepopupBG").
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePickerPage : ContentPage
    {
        /// <summary>
        /// This is true only while Upload waits for the server. It stays false during permission
        /// prompts, picking and cropping, so those steps do not block the buttons.
        /// </summary>
        private bool IsWorking = false;

        public ImagePickerPage()
        {
            InitializeComponent();
        }

        protected async void OnGalleryButtonClicked(object sender, EventArgs args)
        {
            if (IsWorking) return;

            if (await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>() != PermissionStatus.Granted)
            {
                DependencyService.Get<IToast>().Show("برای انتخاب تصویر، اجازه دسترسی به حافظه را بدهید");
                return;
            }

            // This is null when the user leaves the picker without choosing a photo.
            MediaFile file = await CrossMedia.Current.PickPhotoAsync();
            if (file == null)
            {
                DependencyService.Get<IToast>().Show("تصویری انتخاب نشد");
                return;
            }

            CropAndUpload(file.Path);
        }

        protected async void OnCameraButtonClicked(object sender, EventArgs args)
        {
            if (IsWorking) return;

            if (await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>() != PermissionStatus.Granted)
            {
                DependencyService.Get<IToast>().Show("برای گرفتن عکس، اجازه دسترسی به دوربین را بدهید");
                return;
            }

            // The photo is saved under the "Profile" directory as "profile.jpg".
            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Profile", Name = "profile.jpg" });
            if (file == null)
            {
                DependencyService.Get<IToast>().Show("عکسی گرفته نشد");
                return;
            }

            CropAndUpload(file.Path);
        }

        private void CropAndUpload(string imageFile)
        {
            new ImageCropper()
            {
                // A 1:1 ratio makes the cropped picture square.
                AspectRatioX = 1,
                AspectRatioY = 1,
                Success = (croppedFile) =>
                {
                    // Upload changes views, so the success callback runs it on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Upload(croppedFile);
                    });
                },
                Failure = () =>
                {
                    // The failure toast is also shown on the main thread, and the page stays open.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IToast>().Show("برش تصویر انجام نشد، لطفاً تصویر دیگری انتخاب نمائید");
                    });
                }
            }.Show(this, imageFile);
        }

        private async Task Upload(string imageFile)
        {
            // These are set before the await so that the buttons, dismiss and back do nothing
            // until the server answers.
            IsWorking = true;
            ActivityIndicatorPage.IsVisible = true;
            ButtonGallery.IsEnabled = ButtonCamera.IsEnabled = false;

            UploadProfilePicResponse getresp = await App.rcs.ClientPicUploadAsync<UploadProfilePicResponse>("uploadprofilepic", imageFile);

            // The page is restored before the answer is checked, so any outcome leaves it usable
            // again.
            ActivityIndicatorPage.IsVisible = false;
            ButtonGallery.IsEnabled = ButtonCamera.IsEnabled = true;
            IsWorking = false;

            // A null answer has already shown the no-internet popup.
            if (getresp != null && getresp.Status)
            {
                DependencyService.Get<IToast>().Show("تصویر پروفایل شما با موفقیت تغییر کرد");
                // The profile reload is requested before the page starts closing.
                MessagingCenter.Send(this, "RefreshProfile");
                await Close();
            }
            else if (getresp != null)
            {
                DependencyService.Get<IToast>().Show("متاسفانه ارسال تصویر انجام نشد، لطفاً دوباره امتحان نمائید");
            }
        }

        private async Task Close()
        {
            // This is sent before the pop, so the menu's background hides on each path through
            // Close.
            MessagingCenter.Send(this, "hidepopupBG");
            await Navigation.PopModalAsync(true);
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            if (IsWorking) return;

            await Close();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back is always consumed. While uploading it does nothing; otherwise Close runs
            // without being awaited.
            if (!IsWorking)
                _ = Close();
            return true;
        }
    }
}
