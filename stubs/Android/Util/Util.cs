// Stand-in for Android.Util (Mono.Android): the head opens the namespace and calls nothing in it; Log is
// its type here.
namespace Android.Util
{
    public static class Log
    {
    }
}
