// Stand-in for Android.Graphics.Color (Android SDK): an ARGB colour value.
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        Color(uint argb)
        {
            Value = new SKColor(argb);
        }

        public static Color White => new Color(0xFFFFFFFF);
        public static Color Transparent => new Color(0x00000000);
        internal static Color Black => new Color(0xFF000000);

        // The colour for SkiaSharp; its Alpha, Red, Green, Blue give the parts.
        internal SKColor Value { get; }
    }
}
