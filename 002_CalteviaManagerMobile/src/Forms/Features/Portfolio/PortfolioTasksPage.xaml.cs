/*
 * On attaching to a parent, the page resets its navigation panel and wires the floating button to
 * the model's filter menu.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Portfolio
{
    public partial class PortfolioTasksPage
    {
        public PortfolioTasksPage()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            navigationPanel.SelectedIndex = 0;

            var model = BindingContext as PortfolioPageModel;

            navigationPanel.Portfolio = model?.Portfolio;

            // If the model is not a PortfolioTasksPageModel, taskModel is null and the button
            // click does nothing.
            var taskModel = model as PortfolioTasksPageModel;

            fabBtn.Clicked = (o, args) =>
            {
                taskModel?.OpenFilterMenu.Execute(null);
            };

        }
    }
}
