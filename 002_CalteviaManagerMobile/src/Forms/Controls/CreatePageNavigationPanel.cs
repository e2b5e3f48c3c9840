/*
 * A StackLayout subclass that adds no members and keeps its base defaults.
 */
using Xamarin.Forms;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public class CreatePageNavigationPanel : StackLayout
    {
        public CreatePageNavigationPanel() : base()
        {
        }
    }
}
