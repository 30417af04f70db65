// Stand-in for AndroidX.CardView.Widget.CardView (AndroidX.CardView): a frame with rounded corners,
// drawn by its GradientDrawable background.
using Android.Content;

namespace AndroidX.CardView.Widget
{
    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context)
        {
            Background = new Android.Graphics.Drawables.GradientDrawable();
        }
    }
}
