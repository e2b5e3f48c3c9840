/*
 * Code-behind whose constructor only loads the page's XAML layout; any other behaviour comes from
 * CalteviaContentPage or the markup.
 */
using Rg.Plugins.Popup.Pages;
using Caltevia.Manager.Mobile.Core.Features.Scan.PopupModel;
using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning.CustomControl;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    public partial class LongTermPlanningActionPage : CalteviaContentPage
    {
        public LongTermPlanningActionPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
