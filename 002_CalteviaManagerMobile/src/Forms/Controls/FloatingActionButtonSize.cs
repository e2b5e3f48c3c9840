/*
 * Enumerates floating action button sizes: normal and mini.
 */
namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public enum FloatingActionButtonSize
    {
        Normal,
        Mini
    }
}
