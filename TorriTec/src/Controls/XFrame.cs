using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// A Frame with a radius per corner (XAML "9, 9, 9, 0": top-left, top-right, bottom-left,
    /// bottom-right), applied by XFrameRenderer on Android.
    /// </summary>
    public class XFrame : Frame
    {
        public static new readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(XFrame), default(CornerRadius));

        public new CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
