// Stand-in for Xamarin.CommunityToolkit: Xamarin.CommunityToolkit.Helpers.XCT, the platform start-up call.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        // The real call readies the toolkit's Android side; the stand-in's views need nothing readied.
        public static void Init()
        {
        }
    }
}
