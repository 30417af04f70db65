// Stand-in for FFImageLoading.Forms: FFImageLoading.Cache.CacheType, which caches keep a loaded picture
// (the project asks for All only).
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        All
    }
}
