using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    /// <summary>
    /// The creator, advocators and approvers of an action, one row each; its binding context is
    /// the list of LongTermExecutorVM.
    /// </summary>
    public class LongTermExecutorsListView : StackLayout
    {
        public LongTermExecutorsListView()
        {
            BindableLayout.SetItemTemplate(this, new DataTemplate(LongTermPlanningActionPage.LoadAdvocatorTemplate));
            this.SetBinding(BindableLayout.ItemsSourceProperty, ".");
        }
    }
}
