// Stand-in for Xamarin.Essentials: Share and ShareTextRequest, handing a text to another app through the
// system's share sheet (printed as `[share] android.intent.action.SEND text/plain TEXT`, as stubs/Android
// prints a share intent; the sheet's title is not shown).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Phone.Show("[share]", "android.intent.action.SEND text/plain " + request.Text);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }
}
