using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec
{
    /// <summary>
    /// ButtonContentLayout = "position,spacing|position,spacing|position,spacing": one pair for
    /// Android, iOS and any other platform, in that order (a missing pair falls back to the last
    /// one given, a missing spacing to 10). E.g. 'Left,-150|Left,-150|Right,10' gives Left, -150 on
    /// Android.
    /// </summary>
    public class ButtonContentLayoutExtension : IMarkupExtension
    {
        public string ButtonContentLayout { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var layouts = (ButtonContentLayout ?? "").Split('|');
            int index = Device.RuntimePlatform == Device.Android ? 0 : Device.RuntimePlatform == Device.iOS ? 1 : 2;
            var pair = layouts[Math.Min(index, layouts.Length - 1)].Split(',');

            var position = Button.ButtonContentLayout.ImagePosition.Left;
            if (!string.IsNullOrWhiteSpace(pair[0]))
                position = (Button.ButtonContentLayout.ImagePosition)Enum.Parse(typeof(Button.ButtonContentLayout.ImagePosition), pair[0].Trim(), true);

            double spacing = 10;
            if (pair.Length > 1)
                spacing = double.Parse(pair[1].Trim(), CultureInfo.InvariantCulture);

            return new Button.ButtonContentLayout(position, spacing);
        }
    }
}
