// Stand-in for Rg.Plugins.Popup's enums (package not served): where a MoveAnimation starts and ends.
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center
    }
}
