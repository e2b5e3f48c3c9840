/*
 * Base page model for portfolio pages: it stores the portfolio passed at navigation and, on
 * appearing, removes the previous page from the navigation stack unless that page's model is
 * FavoritePortfoliosPageModel.
 */
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Forms.Features.Portfolio
{
    public class PortfolioPageModel : ApplicationPageModel
    {
        #region Members
        public PortfolioVM Portfolio { get; set; }
        #endregion

        #region Methods
        public PortfolioPageModel(LocalRepository repo) : base(repo)
        {       
        }

        protected async override Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            // Removing the previous page means Back skips it, while a FavoritePortfoliosPageModel
            // predecessor stays on the stack.
            if (PreviousPageModel?.GetType() is { } previousPageModel &&
                previousPageModel != null &&
                previousPageModel != typeof(FavoritePortfoliosPageModel))
            {
                PreviousPageModel.CurrentPage.Navigation.RemovePage(PreviousPageModel.CurrentPage);
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // The as cast leaves Portfolio null when initData is not a PortfolioVM, in which case
            // PortfolioGraphPageModel's null-conditional checks skip every fetch.
            Portfolio = initData as PortfolioVM;
        }
        #endregion
    }
}
