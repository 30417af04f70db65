// Stand-in for Javax.Net (Mono.Android): the head only opens the namespace; SocketFactory is its type.
namespace Javax.Net
{
    public abstract class SocketFactory : Java.Lang.Object
    {
    }
}
