// Stand-in for Android.Graphics.BitmapFactory (Android SDK): decodes picture files with SkiaSharp into
// ARGB_8888 bitmaps; resources of the stand-in phone have no picture files, so they decode to a blank bitmap.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public class Options
        {
            // When set, only the file is checked and no bitmap is returned.
            public bool InJustDecodeBounds { get; set; }
        }

        // Size of the blank bitmap a resource id decodes to.
        const int ResourceSize = 96;

        // Like Android: null when the file is missing or not a picture, or when only bounds are asked for.
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;
            using (var codec = SKCodec.Create(pathName))
            {
                if (codec == null || (opts != null && opts.InJustDecodeBounds))
                    return null;
                var alpha = codec.Info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul;
                var pixels = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKImageInfo.PlatformColorType, alpha));
                return pixels == null ? null : new Bitmap(pixels);
            }
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            return Bitmap.Blank(ResourceSize, ResourceSize);
        }
    }
}
