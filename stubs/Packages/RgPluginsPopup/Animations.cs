// Stand-in for Rg.Plugins.Popup's animations (package not served): the settings the popups' XAML
// gives; the stand-in shows popups without animating them.
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
    }

    public class MoveAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        public uint DurationIn { get; set; }

        public Easing EasingIn { get; set; }
    }
}
