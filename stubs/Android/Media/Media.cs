// Stand-in for Android.Media (Mono.Android): the head opens the namespace and calls nothing in it;
// MediaScannerConnection is its type here.
namespace Android.Media
{
    public class MediaScannerConnection : Java.Lang.Object
    {
    }
}
