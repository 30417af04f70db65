using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// A Label drawn by XLabelRenderer on Android; styled in App.xaml.
    /// </summary>
    public class XLabel : Label
    {
    }
}
