// Stand-in for AndroidX.Core.Content.PM and AndroidX.Core.Graphics.Drawable (AndroidX.Core): the head
// opens these namespaces and calls nothing in them; ShortcutManagerCompat and IconCompat are their types.
namespace AndroidX.Core.Content.PM
{
    public class ShortcutManagerCompat : Java.Lang.Object
    {
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public class IconCompat : Java.Lang.Object
    {
    }
}
