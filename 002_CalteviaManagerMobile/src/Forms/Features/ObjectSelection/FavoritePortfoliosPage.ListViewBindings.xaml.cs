/*
 * Binds a toolbar item, the nearby button, an activity indicator, the portfolio list and the page
 * itself to properties and commands of FavoritePortfoliosPageModel by member name. The paths are
 * plain strings from nameof, so they resolve against each element's BindingContext and only take
 * effect when that context exposes those members.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Caltevia.Manager.Mobile.Core;
using Caltevia.Manager.Mobile.Core.ViewModels;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Model.RestModels.Base;
using Caltevia.Manager.Model.RestModels.Caching;
using System.Timers;
using Caltevia.Manager.Mobile.Forms.Managers;
using Syncfusion.SfChart.XForms;
using FreshMvvm;
using Plugin.CurrentActivity;
using Caltevia.Manager.Mobile.Forms.Controls.SyncCharts;
using Caltevia.Manager.Mobile.Forms.Pages.Favorites;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public partial class FavoritePortfoliosPage : CalteviaContentPage, IProvideCustomStyle
    {
        /// <summary>
        /// Receives the toolbar item, indicator and list as arguments, while btnNearby and
        /// PortfoliosPage are reached as members of this class.
        /// </summary>
        private void ApplyBindings(ToolbarItem menuItem, ActivityIndicator activityIndicator, ListView portfolioList)
        {
            menuItem.SetBinding(MenuItem.CommandProperty, nameof(FavoritePortfoliosPageModel.ShowMenuActionsheet));

            btnNearby.SetBinding(VisualElement.IsVisibleProperty, nameof(FavoritePortfoliosPageModel.IsMapAvailable));

            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FavoritePortfoliosPageModel.ShouldShowActivityIndicator));

            // TwoWay lets the list's pull-to-refresh gesture set IsRefreshing on the model, and
            // lets the model clear it to stop the spinner.
            portfolioList.SetBinding(ListView.IsRefreshingProperty, nameof(FavoritePortfoliosPageModel.IsRefreshing), BindingMode.TwoWay);
            portfolioList.SetBinding(ListView.RefreshCommandProperty, nameof(FavoritePortfoliosPageModel.Refresh));
            // ItemsSourceProperty is declared on the generic ItemsView<Cell> base, which ListView
            // inherits.
            portfolioList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(FavoritePortfoliosPageModel.Portfolios));

            // TwoWay keeps the page's IsBusy and the model's IsBusy in step whichever side changes
            // first.
            PortfoliosPage.SetBinding(Page.IsBusyProperty, nameof(FavoritePortfoliosPageModel.IsBusy), BindingMode.TwoWay);
        }
    }
}
