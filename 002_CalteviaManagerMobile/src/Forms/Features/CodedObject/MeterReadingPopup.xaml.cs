/*
 * Popup page that, when it appears, puts keyboard focus in the add or edit editor, depending on
 * the mode of its bound EnergyMeterVM.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;

//https://github.com/rotorgames/Rg.Plugins.Popup
namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    public partial class MeterReadingPopup : PopupPage
    {
        public MeterReadingPopup()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If the binding context is missing or another type, vm is null and neither editor
            // gets focus.
            var vm = BindingContext as EnergyMeterVM;

            // Adding is checked first, so if both flags are true only AddEditor gets focus.
            if (vm?.IsAddingNew == true)
            {
                AddEditor.Focus();
            }
            else if (vm?.IsEditing == true)
            {
                EditEditor.Focus();
            }
        }
    }
}
