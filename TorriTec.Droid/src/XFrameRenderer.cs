/*
 * Renders XFrame with its own radius for each corner by reshaping the frame's GradientDrawable
 * background. The radii are set after the base renderer when an element attaches, and again when
 * the CornerRadius or XFrame property changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using TorriTec.Droid;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TorriTec.XFrame), typeof(XFrameRenderer))]

namespace TorriTec.Droid
{
    class XFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
		public XFrameRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null && Control != null)
            {
				UpdateCornerRadius();
            }
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == "CornerRadius" || e.PropertyName == "XFrame")
            {
				UpdateCornerRadius();
            }
		}

		private void UpdateCornerRadius()
        {
			var drawable = Control.Background as GradientDrawable;
			// Any other background type is left unchanged.
			if (drawable != null)
			{
				// Get border radius
				var radius = (Element as XFrame)?.CornerRadius;
				if (radius == null)
					return;

				// Convert dp to pixels
				float topLeft = Context.ToPixels(radius.Value.TopLeft);
				float topRight = Context.ToPixels(radius.Value.TopRight);
				float bottomLeft = Context.ToPixels(radius.Value.BottomLeft);
				float bottomRight = Context.ToPixels(radius.Value.BottomRight);

				// Android reads x,y pairs clockwise from top-left, and each corner repeats one
				// value, so corners are circular; 8 dp at density 2 becomes 16 px.
				float[] outerRadii = new[] { topLeft, topLeft, topRight, topRight, bottomRight, bottomRight, bottomLeft, bottomLeft };
				drawable.SetCornerRadii(outerRadii);
			}
		}

	}
}
