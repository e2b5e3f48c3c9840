/*
 * Code-behind for an audit group page; its constructor only builds the layout declared in XAML.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Caltevia.Manager.Model;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public partial class AuditGroupPage : Caltevia.Manager.Mobile.Forms.Pages.Shared.CalteviaContentPage
	{
        public AuditGroupPage()
		{
			// Named controls from the paired XAML are null until this generated call runs.
			InitializeComponent();
		}
    }
}
