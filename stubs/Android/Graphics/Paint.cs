// Stand-in for Android.Graphics.Paint (Android SDK): colour and style of a drawing, handed to SkiaSharp as an SKPaint.
using SkiaSharp;

namespace Android.Graphics
{
    public class Paint
    {
        public enum Style { Fill = (int)SKPaintStyle.Fill }

        Style style = Style.Fill;

        // Black, as Android's default.
        public Color Color { get; set; } = Color.Black;

        public void SetStyle(Style style)
        {
            this.style = style;
        }

        internal SKPaint ToSkia()
        {
            return new SKPaint { Color = Color.Value, Style = (SKPaintStyle)style };
        }
    }
}
