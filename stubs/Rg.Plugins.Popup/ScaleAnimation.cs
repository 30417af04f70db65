// Stand-in for Rg.Plugins.Popup: Rg.Plugins.Popup.Animations.ScaleAnimation, the settings of a popup's scale animation.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// Properties start at type defaults, unlike the library's, whose constructor presets them.
    /// </summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        public double ScaleIn { get; set; }

        public double ScaleOut { get; set; }

        public uint DurationIn { get; set; }

        public uint DurationOut { get; set; }

        public Easing EasingIn { get; set; }

        public Easing EasingOut { get; set; }

        public bool HasBackgroundAnimation { get; set; }
    }
}
