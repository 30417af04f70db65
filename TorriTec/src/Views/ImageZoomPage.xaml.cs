using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    /// <summary>
    /// One picture on black; pinching zooms it (1x to 5x) around the fingers.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageZoomPage : ContentPage
    {
        private const double MaxScale = 5;

        public ImageZoomPage(ImageSource source)
        {
            InitializeComponent();

            ZoomImage.Source = source;
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                // ScaleOrigin is relative (0..1) to the image, as AnchorX/AnchorY are.
                ZoomImage.AnchorX = e.ScaleOrigin.X;
                ZoomImage.AnchorY = e.ScaleOrigin.Y;
            }
            else if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the last update.
                ZoomImage.Scale = Math.Max(1, Math.Min(MaxScale, ZoomImage.Scale * e.Scale));
            }
        }

        protected async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(false);
            return true;
        }
    }
}
