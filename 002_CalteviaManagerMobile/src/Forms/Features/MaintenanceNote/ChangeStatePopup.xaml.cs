/*
 * Popup page that gives keyboard focus to its Editor once its appearing animation ends, so the
 * user can type at once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeStatePopup : PopupPage
    {
        public ChangeStatePopup()
        {
            InitializeComponent();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            // Focus is given here, after the appearing animation, so the editor is already on
            // screen when it takes focus.
            Editor.Focus();
            return base.OnAppearingAnimationEndAsync();
        }
    }
}
