// Stand-in for Android.Widget (Mono.Android): the native views the head's renderers style (TextView,
// EditText, ImageView, SearchView with its query plate, FrameLayout) and Toast, shown on the stand-in
// phone as `[toast] text`.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Phone.Show("[toast]", text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public Android.Text.JustificationMode JustificationMode { get; set; }
    }

    public class EditText : TextView
    {
        // Its default background is the drawable that draws the field's underline.
        public EditText(Context context) : base(context)
        {
            Background = new Android.Graphics.Drawables.GradientDrawable();
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    // Its query field sits in the framework's "search_plate", which draws the underline.
    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
            var plate = new LinearLayout(context) { Id = Android.Content.Res.Resources.FrameworkId("id/search_plate") };
            plate.AddView(new EditText(context));
            AddView(plate);
        }
    }
}
