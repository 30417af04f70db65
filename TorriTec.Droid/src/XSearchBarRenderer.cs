/*
 * Renders XSearchBar as a standard Forms search bar whose native query container is made
 * transparent when an element is set.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using TorriTec.Droid;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TorriTec.XSearchBar), typeof(XSearchBarRenderer))]

namespace TorriTec.Droid
{
    class XSearchBarRenderer : SearchBarRenderer
    {
		public XSearchBarRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.SearchBar> e)
		{
			base.OnElementChanged(e);

			// Runs only once the native SearchView exists; search_plate is then found by name at
			// runtime, because it is an internal framework id.
			if (Control != null)
			{
				// search_plate is the framework SearchView's query container. Making it
				// transparent removes its underline.
				int searchPlateId = Resources.GetIdentifier("android:id/search_plate", null, null);
				View searchPlateView = Control.FindViewById(searchPlateId);
				searchPlateView.SetBackgroundColor(Color.Transparent);
			}
		}
	}
}
