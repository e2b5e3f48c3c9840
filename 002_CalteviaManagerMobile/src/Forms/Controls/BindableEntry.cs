using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A plain entry, named by the service request create page.
    /// </summary>
    public class BindableEntry : Entry
    {
    }
}
