using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// An entry whose underline the platform renderer hides or tints.
    /// </summary>
    public class GMEntry : Entry
    {
        public bool HideUnderline { get; set; }

        public Color? LineColor { get; set; }
    }
}
