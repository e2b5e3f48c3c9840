/*
 * Code-behind for a form whose buttons open hidden pickers by focusing them. A chosen reason is
 * passed to the page model in BindingContext, which must be a CreateKPPActionPageModel or the cast
 * throws.
 */
using System;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    public partial class CreateKPPActionPage : CalteviaContentPage
    {
        public CreateKPPActionPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, since selectedReasons exists only once the XAML is
            // loaded.
            selectedReasons.ItemTemplate = CreateSelectedReasonTemplate();
        }

        void BtnOpenClassPicker_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                classPicker.Focus();
            });
        }

        void BtnOpenReasonPicker_OnClicked(object sender, EventArgs e)
        {
            // On iOS the picker then commits its selection only when the user finishes, not while
            // scrolling.
            reasonPicker.On<iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);

            Device.BeginInvokeOnMainThread(() =>
            {
                reasonPicker.Focus();
            });
        }

        void BtnOpenAccountPicker_OnClicked(object sender, EventArgs e)
        {
            accountPicker.Focus();
        }

        void reasonPicker_Unfocused(object sender, EventArgs e)
        {
            // An index of -1 means nothing was chosen, so dismissing the picker empty changes
            // nothing.
            if (reasonPicker.SelectedIndex == -1)
                return;

            ((CreateKPPActionPageModel)BindingContext).OnReasonSelected(reasonPicker.SelectedItem);
        }
    }
}
