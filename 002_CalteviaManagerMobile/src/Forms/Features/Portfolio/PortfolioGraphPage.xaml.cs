/*
 * Compiled XAML page with the theme background that, once attached to a parent, selects the
 * navigation panel's second entry and gives it the page model's portfolio.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.Portfolio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PortfolioGraphPage
    {
        public PortfolioGraphPage()
        {
            InitializeComponent();

            BackgroundColor = CalteviaMobileTheme.ContentBackground;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            navigationPanel.SelectedIndex = 1;
            // Becomes null when the BindingContext is missing or is not a PortfolioPageModel.
            navigationPanel.Portfolio = (BindingContext as PortfolioPageModel)?.Portfolio;
        }
    }
}
