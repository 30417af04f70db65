using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// A SearchBar drawn by XSearchBarRenderer on Android; styled in App.xaml.
    /// </summary>
    public class XSearchBar : SearchBar
    {
    }
}
