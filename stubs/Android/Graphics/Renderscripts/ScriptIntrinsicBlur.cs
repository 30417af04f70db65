// Stand-in for Android.Renderscripts.ScriptIntrinsicBlur (Android SDK): a Gaussian blur of one allocation
// into another, done by SkiaSharp's blur image filter with the edges clamped.
using System;
using SkiaSharp;

namespace Android.Renderscripts
{
    public class ScriptIntrinsicBlur
    {
        Allocation input;
        float radius = 5f;

        ScriptIntrinsicBlur()
        {
        }

        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e)
        {
            return new ScriptIntrinsicBlur();
        }

        public void SetInput(Allocation ain)
        {
            input = ain;
        }

        // Android accepts a radius above 0 and up to 25.
        public void SetRadius(float radius)
        {
            if (radius <= 0 || radius > 25)
                throw new ArgumentException("Radius out of range (0 < r <= 25).");
            this.radius = radius;
        }

        // Writes the blurred input into aout.
        public void ForEach(Allocation aout)
        {
            // Skia's own radius-to-sigma rule for blurs.
            float sigma = 0.57735f * radius + 0.5f;
            using (var filter = SKImageFilter.CreateBlur(sigma, sigma, SKShaderTileMode.Clamp))
            using (var paint = new SKPaint { ImageFilter = filter, BlendMode = SKBlendMode.Src })
            using (var canvas = new SKCanvas(aout.Pixels))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(input.Pixels, 0, 0, paint);
            }
        }
    }
}
