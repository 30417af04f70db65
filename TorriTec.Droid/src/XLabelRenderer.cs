/*
 * Renders XLabel with inter-word justification, which Android offers only from API 26; older
 * versions and labels of other types keep the default alignment.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using TorriTec.Droid;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TorriTec.XLabel), typeof(XLabelRenderer))]

namespace TorriTec.Droid
{
    class XLabelRenderer : LabelRenderer
    {
		public XLabelRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
		{
			base.OnElementChanged(e);

			if (Element is XLabel)
			{
				if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
				{
					Control.JustificationMode = JustificationMode.InterWord;
				}
			}
		}

	}
}
