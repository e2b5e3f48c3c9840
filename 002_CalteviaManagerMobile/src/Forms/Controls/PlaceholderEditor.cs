using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// An editor showing its Placeholder while empty; the platform renderer styles it.
    /// </summary>
    public class PlaceholderEditor : Editor
    {
    }
}
