/*
 * Code-behind that opens the page's class, reason and account pickers from buttons and passes each
 * chosen reason to the view model. Button handlers wait briefly before focusing a picker, and the
 * reason picker is cleared after every pick or dismissal so it opens empty next time.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Core.Extensions;
using Caltevia.Manager.Mobile.Core.RestApi;
using Caltevia.Manager.Mobile.Core.Services;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning.ViewModels;
using Caltevia.Manager.Mobile.Forms.FreshMvvm;
using Caltevia.Manager.Mobile.Forms.Localization;
using Caltevia.Manager.Model.RestModel.LongTermPlanAction.Create;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateKPPActionPage
    {
        public CreateKPPActionPage() => InitializeComponent();

        #region Event Handlers

        /// <summary>
        /// Awaiting the one-millisecond delay returns control from the click handler before Focus
        /// opens the picker list.
        /// </summary>
        public async void BtnOpenClassPicker_OnClicked(object sender, EventArgs e)
        {
            await Task.Delay(1);
            classPicker.Focus();
        }

        private void reasonPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            ViewModel.SelectReason(reasonPicker.SelectedItem as ReasonsItem);
            // Clearing the selection lets the same reason be picked again; it also raises this
            // handler once more, passing null to SelectReason.
            reasonPicker.SelectedItem = null;
        }

        public async void BtnOpenReasonPicker_OnClicked(object sender, EventArgs e)
        {
            await Task.Delay(1);
            reasonPicker.Focus();
        }

        private void reasonPicker_Unfocused(object sender, FocusEventArgs e)
        {
            reasonPicker.SelectedItem = null;
        }

        public async void BtnOpenAccountPicker_OnClicked(object sender, EventArgs e)
        {
            await Task.Delay(1);
            accountPicker.Focus();
        }

        #endregion
    }
}
