/*
 * Renders XPicker through the standard Forms picker renderer and links Control_Click to the native
 * control's Click event. The handler is attached when an element is set and detached in Dispose,
 * before the base renderer disposes.
 */
using Android.Content;
using System;
using TorriTec.Droid;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TorriTec.XPicker), typeof(XPickerRenderer))]
namespace TorriTec.Droid
{
    public class XPickerRenderer : Xamarin.Forms.Platform.Android.PickerRenderer
    {
        public XPickerRenderer(Context context)
          : base(context)
        {
        }


        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);
            // Attached after the base call, because the base call is what creates Control.
            Control.Click += Control_Click;
        }

        /// <summary>
        /// Unsubscribes before base disposal, so the native control keeps no reference back to this
        /// renderer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Control != null)
                Control.Click -= Control_Click;
            base.Dispose(disposing);
        }

        private void Control_Click(object sender, EventArgs e)
        {
        }


    }
}
