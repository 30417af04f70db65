using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// An Image that reports taps and long presses. LongPressImageRenderer (Android) invokes
    /// TappedHandler / LongPressedHandler with the image as sender, then runs Command /
    /// LongpressCommand with the image as parameter.
    /// </summary>
    public class LongPressImage : Image
    {
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(LongPressImage), null);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command { get; set; }

        public ICommand LongpressCommand { get; set; }

        public EventHandler TappedHandler;

        public EventHandler LongPressedHandler;

        public event EventHandler Tapped
        {
            add { TappedHandler += value; }
            remove { TappedHandler -= value; }
        }

        public event EventHandler LongPressed
        {
            add { LongPressedHandler += value; }
            remove { LongPressedHandler -= value; }
        }
    }
}
