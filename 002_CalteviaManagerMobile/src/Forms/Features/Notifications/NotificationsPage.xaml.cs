/*
 * Code-behind for a notifications page that hides the navigation back button and clears the list's
 * selection right after each pick, so no row stays highlighted.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;

namespace Caltevia.Manager.Mobile.Forms.Features.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationsPage : CalteviaContentPage
    {
		public NotificationsPage ()
        {
            InitializeComponent ();
            NavigationPage.SetHasBackButton(this, false);
            notificationsList.ItemSelected += (sender, e) =>
            {
                // Resetting to null lets the same row raise ItemSelected again when tapped next.
                notificationsList.SelectedItem = null;
            };
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
        }

    }
}
