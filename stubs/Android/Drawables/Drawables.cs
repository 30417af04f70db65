// Stand-in for Android.Graphics.Drawables.Drawable and GradientDrawable (Mono.Android): a view's
// background; a GradientDrawable keeps its corner radii.
namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class GradientDrawable : Drawable
    {
        float[] radii;

        // x/y radius pairs of the corners, clockwise from top-left.
        public void SetCornerRadii(float[] radii)
        {
            this.radii = (float[])radii?.Clone();
        }
    }
}

namespace Android.Graphics.Drawables
{
    // A plain colour fill (View.SetBackgroundColor).
    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
