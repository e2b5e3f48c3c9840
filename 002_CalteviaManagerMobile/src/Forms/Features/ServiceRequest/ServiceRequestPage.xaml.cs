/*
 * Code-behind for the service request page: it fills in item templates for the trail and comments
 * lists, keeps a typed reference to the page model taken from the binding context, sends
 * floating-button clicks to the model's status change command, and opens each picker by focusing
 * it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;


namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServiceRequestPage : CalteviaContentPage
	{
		readonly Localization.Resources resources;

		/// <summary>
		/// Set again on every binding context change and on parent set; it is null while the
		/// context isn't a ServiceRequestPageModel, and fabBtn clicks need it set.
		/// </summary>
		ServiceRequestPageModel model;

		public ServiceRequestPage()
		{
			resources = App.CurrentApp.Translations;

			InitializeComponent();
			trail.ItemTemplate = CreateSubTitleItemTemplate();
			comments.ItemTemplate = CreateCommentTemplate();

			BindingContextChanged += (sender, args) => model = BindingContext as ServiceRequestPageModel;

			NavigationPage.SetBackButtonTitle(this, "");

			fabBtn.Clicked = (o, args) => model.OpenStatusChangeMenu.Execute(null);
		}

		protected string R(string key) => resources.GetText(key);

		protected override void OnParentSet()
		{
			base.OnParentSet();

			model = BindingContext as ServiceRequestPageModel;
		}

		private void BtnOpenServiceAreaPicker_OnClicked(object sender, EventArgs e)
		{
			// Focus is queued on the main thread rather than called inside the click handler.
			Device.BeginInvokeOnMainThread(() => {
				serviceAreaPicker.Focus();
			});
		}

		private void BtnOpenAdviceTypePicker_OnClicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				advicePicker.Focus();
			});
		}

		private void BtnOpenUrgencyPicker_OnClicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				urgencyPicker.Focus();
			});
		}

		private void BtnOpenCostCenterPicker_OnClicked(object sender, EventArgs e)
		{
			// Unlike the other pickers, this one is focused directly, without queuing.
			costCenterPicker.Focus();
		}
	}
}
