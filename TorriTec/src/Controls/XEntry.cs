using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// An Entry without the native underline and padding (XEntryRenderer on Android); styled in App.xaml.
    /// </summary>
    public class XEntry : Entry
    {
    }
}
