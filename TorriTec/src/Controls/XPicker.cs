using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// A Picker drawn by XPickerRenderer on Android; styled in App.xaml.
    /// </summary>
    public class XPicker : Picker
    {
    }
}
