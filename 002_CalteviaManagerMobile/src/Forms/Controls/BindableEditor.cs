using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// An editor whose platform border the renderer leaves out when NoBorder is set.
    /// </summary>
    public class BindableEditor : Editor
    {
        public bool NoBorder { get; set; }
    }
}
