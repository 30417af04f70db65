/*
 * Renders LongPressImage on Android by hooking the click and long-click events of the native image
 * view. Each event first raises the element's handler, then executes its command with the element
 * as the parameter; the tap path mirrors the long-press path.
 */
using Rg.Plugins.Popup.Contracts;
using Android.Content;
using TorriTec.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using System.Windows.Input;

[assembly: ExportRenderer(typeof(TorriTec.LongPressImage), typeof(LongPressImageRenderer))]
namespace TorriTec.Droid
{
    public class LongPressImageRenderer : ImageRenderer
    {
        /// <summary>
        /// The element being rendered, or null when it is not a LongPressImage; in that case both
        /// events do nothing.
        /// </summary>
        LongPressImage _view;

        public LongPressImageRenderer(Context context)
          : base (context)
        {
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                _view = e.NewElement as LongPressImage;
            }
            // The listeners read _view, so they are added once, with the first element; a later one
            // (a recycled cell) only replaces _view.
            if (e.OldElement != null)
                return;

            Control.SoundEffectsEnabled = true;
            // Set explicitly so the image view reports long presses; Clickable below does the same
            // for taps.
            Control.LongClickable = true;
            Control.LongClick += (s, ea) =>
          {
              if(_view != null)
              {
                // A null command stops after the handler; a present one runs with no CanExecute
                // check.
                _view.LongPressedHandler?.Invoke(_view, ea);
                ICommand cmd = _view.LongpressCommand;
                if (cmd == null)
                  return;
                cmd.Execute(_view);
              }
          };

            Control.Clickable = true;
            Control.Click += (s, ea) =>
            {
                if(_view != null)
                {
                    _view.TappedHandler?.Invoke(_view, ea);
                    ICommand cmd = _view.Command;
                    if (cmd == null)
                        return;
                    cmd.Execute(_view);
                }

            };

        }

    }
}
