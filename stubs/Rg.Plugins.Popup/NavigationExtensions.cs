// Stand-in for Rg.Plugins.Popup: Rg.Plugins.Popup.Extensions, a namespace the project opens with `using`
// (App.xaml.cs and eight pages) without calling any of its extension methods; so it holds none.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
    }
}
