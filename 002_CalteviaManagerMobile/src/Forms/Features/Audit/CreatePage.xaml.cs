/*
 * Code-behind for the audit creation page: buttons open the template and service area pickers by
 * focusing them on the main thread, the save button's enabled state comes from the page model's
 * ValidateInputs result, and a chosen service area goes to the page model when its picker loses
 * focus.
 */
using System;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePage : CalteviaContentPage
    {
        public CreatePage()
        {
            InitializeComponent();
        }
                
        public void BtnAuditTemplatePicker_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => auditTemplatePicker.Focus());
        }

        public void BtnServiceAreaPicker_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => serviceAreaPicker.Focus());
        }

        public void BtnSave_OnClicked(object sender, EventArgs e)
        {
            // BindingContext must be a CreatePageModel, or this cast throws.
            btnSave.IsEnabled = !((CreatePageModel)BindingContext).ValidateInputs();
        }

        public void ServiceAreaPicker_Unfocused(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen, so closing the picker without a choice
            // leaves the page model untouched.
            if (serviceAreaPicker.SelectedIndex == -1) return;
            ((CreatePageModel)BindingContext).OnServiceAreaSelected(serviceAreaPicker.SelectedItem);
        }
    }
}
