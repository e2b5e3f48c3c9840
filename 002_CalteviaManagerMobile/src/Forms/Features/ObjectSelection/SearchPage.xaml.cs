/*
 * Page whose content comes entirely from its build-time-compiled XAML, on a shared base page.
 */
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SearchPage : CalteviaContentPage
	{
		public SearchPage()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
