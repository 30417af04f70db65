// Stand-in for Android.Graphics.Canvas (Android SDK): draws into its Bitmap's pixels through a SkiaSharp SKCanvas.
using SkiaSharp;

namespace Android.Graphics
{
    public class Canvas
    {
        readonly Bitmap bitmap;

        public Canvas(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        // A null paint draws the bitmap as it is, unfiltered.
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            using (var canvas = new SKCanvas(this.bitmap.Pixels))
            using (var skPaint = paint?.ToSkia())
            {
                canvas.DrawBitmap(bitmap.Pixels, left, top, skPaint);
            }
        }

        // Draws the bitmap with its top-left corner moved by the matrix (rotated, shifted, ...).
        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
        {
            using (var canvas = new SKCanvas(this.bitmap.Pixels))
            using (var skPaint = paint?.ToSkia())
            {
                canvas.SetMatrix(matrix.Value);
                canvas.DrawBitmap(bitmap.Pixels, 0, 0, skPaint);
            }
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            using (var canvas = new SKCanvas(bitmap.Pixels))
            using (var skPaint = paint.ToSkia())
            {
                canvas.DrawRect(new SKRect(left, top, right, bottom), skPaint);
            }
        }
    }
}
