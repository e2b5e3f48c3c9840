/*
 * Enumerates the two badge sizes: normal and large.
 */
namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public enum BadgeSizes
    {
        Normal,
        Large
    }
}
