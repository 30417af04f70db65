// Stand-in for Xamarin.Essentials: Clipboard, the phone's clipboard (a copy is printed as `[clipboard] text`).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        // What the phone's clipboard holds.
        static string Text { get; set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            Phone.Show("[clipboard]", text);
            return Task.CompletedTask;
        }
    }
}
