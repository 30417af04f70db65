/*
 * Renders XEntry as a native edit text with no background and zero padding, which removes the
 * platform underline and inset; this is applied once, when the renderer gets its first element.
 */
using Android.Content;
using Android.Graphics.Drawables;
using TorriTec.Droid;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TorriTec.XEntry), typeof(XEntryRenderer))]

namespace TorriTec.Droid
{
    class XEntryRenderer : EntryRenderer
    {
		public XEntryRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement == null)
			{
				Control.Background = null;
                Control.SetPadding(0, 0, 0, 0);
			}
		}

	}
}
