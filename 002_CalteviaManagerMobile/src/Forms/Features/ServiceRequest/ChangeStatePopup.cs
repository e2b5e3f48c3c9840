/*
 * Popup page that moves keyboard focus to its Editor once the appearing animation has finished,
 * then runs the base animation-end handling.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    public partial class ChangeStatePopup : PopupPage
    {

        public ChangeStatePopup()
        {
            // Builds the XAML-defined controls, including Editor, which must exist before focus
            // can be set.
            InitializeComponent();
        }

		protected override async Task OnAppearingAnimationEndAsync()
		{
            Editor.Focus();

            await base.OnAppearingAnimationEndAsync();
        }
    }
}
