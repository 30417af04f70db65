// Stand-in for Android.Renderscripts.Allocation, Type and AllocationUsage (Android SDK): a block of pixels
// for a script, kept as a SkiaSharp SKBitmap, with the copying in and out of Bitmaps the Android head calls.
using System;
using Android.Graphics;
using SkiaSharp;

namespace Android.Renderscripts
{
    [Flags]
    public enum AllocationUsage
    {
        Script = 1
    }

    // The shape of an allocation: its size in pixels.
    public class Type
    {
        internal Type(int x, int y)
        {
            X = x;
            Y = y;
        }

        internal int X { get; }
        internal int Y { get; }
    }

    public class Allocation
    {
        public enum MipmapControl { MipmapFull }

        internal SKBitmap Pixels { get; }

        Allocation(SKBitmap pixels)
        {
            Pixels = pixels;
            Type = new Type(pixels.Width, pixels.Height);
        }

        public Type Type { get; }

        // The allocation holds its own copy of the bitmap's pixels.
        public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b, MipmapControl mips, AllocationUsage usage)
        {
            return new Allocation(b.Pixels.Copy());
        }

        // A transparent allocation of the given shape.
        public static Allocation CreateTyped(RenderScript rs, Type type)
        {
            var pixels = new SKBitmap(new SKImageInfo(type.X, type.Y, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
            pixels.Erase(SKColors.Transparent);
            return new Allocation(pixels);
        }

        // Overwrites the bitmap's pixels with the allocation's; both must be the same size.
        public void CopyTo(Bitmap b)
        {
            var target = b.Pixels;
            if (target.Width != Pixels.Width || target.Height != Pixels.Height)
                throw new ArgumentException("Cannot copy to a bitmap of a different size");
            using (var canvas = new SKCanvas(target))
            using (var paint = new SKPaint { BlendMode = SKBlendMode.Src })
            {
                canvas.DrawBitmap(Pixels, 0, 0, paint);
            }
        }
    }
}
