// Stand-in for Android.Graphics.Matrix (Android SDK): a 3x3 transform kept as a SkiaSharp SKMatrix.
using SkiaSharp;

namespace Android.Graphics
{
    public class Matrix
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        // Post: the shift is applied after what the matrix already does.
        public void PostTranslate(float dx, float dy)
        {
            Value = Value.PostConcat(SKMatrix.CreateTranslation(dx, dy));
        }

        // Post: the rotation (degrees, about the origin) is applied after what the matrix already does.
        public void PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
        }
    }
}
