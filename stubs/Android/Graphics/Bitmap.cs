// Stand-in for Android.Graphics.Bitmap (Android SDK): an ARGB_8888 picture held in a SkiaSharp SKBitmap,
// with the scaling, copying and JPEG writing the Android head calls.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : IDisposable
    {
        public enum Config { Argb8888 }

        public enum CompressFormat { Jpeg }

        SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
        {
            this.pixels = pixels;
        }

        // The pixels; like Android, a recycled bitmap can no longer be used.
        internal SKBitmap Pixels => pixels ?? throw new InvalidOperationException("Can't use a recycled bitmap");

        // A transparent ARGB_8888 bitmap; Android refuses a width or height of 0 or less.
        internal static Bitmap Blank(int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("width and height must be > 0");
            var bitmap = new SKBitmap(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap);
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return Blank(width, height);
        }

        // A new bitmap with the same pixels; later changes to either leave the other alone.
        public static Bitmap CreateBitmap(Bitmap src)
        {
            return new Bitmap(src.Pixels.Copy());
        }

        // filter chooses bilinear sampling; without it the nearest pixel is taken.
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var scaled = Blank(dstWidth, dstHeight);
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
            using (var image = SKImage.FromBitmap(src.Pixels))
            using (var canvas = new SKCanvas(scaled.Pixels))
            using (var paint = new SKPaint { BlendMode = SKBlendMode.Src })
            {
                canvas.DrawImage(image, new SKRect(0, 0, dstWidth, dstHeight), sampling, paint);
            }
            return scaled;
        }

        public BitmapInfo GetBitmapInfo()
        {
            return new BitmapInfo((uint)Pixels.Width, (uint)Pixels.Height);
        }

        // Writes the picture to the stream; JPEG has no alpha, so transparent pixels come out black.
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            return Pixels.Encode(stream, SKEncodedImageFormat.Jpeg, quality);
        }

        public void Recycle()
        {
            pixels?.Dispose();
            pixels = null;
        }

        public void Dispose()
        {
            Recycle();
        }
    }

    // What GetBitmapInfo reports: the size in pixels.
    public struct BitmapInfo
    {
        public BitmapInfo(uint width, uint height)
        {
            Width = width;
            Height = height;
        }

        public uint Width { get; }
        public uint Height { get; }
    }
}
