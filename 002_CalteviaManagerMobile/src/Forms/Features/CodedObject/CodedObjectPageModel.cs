/*
 * Base page model for coded-object pages. Init stores the coded object passed as navigation data.
 * When the page appears, it may drop the previous page from the navigation stack, then logs the
 * customer change and the object selection.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
  using System;
  using System.Threading.Tasks;
  using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
  using Caltevia.Manager.Mobile.Forms.Features.OwnTasks;
  using Caltevia.Manager.Mobile.Forms.ViewModels;
  using Caltevia.Manager.Mobile.Model;
  using Caltevia.Manager.Mobile.Services;
  using Xamarin.Forms;

  public class CodedObjectPageModel : ApplicationPageModel
  {
    public CodedObjectVM CodedObject { get; set; }

    public CodedObjectPageModel(LocalRepository repo) : base(repo) {
    }

    public override void Init(object initData) {
      CodedObject = initData as CodedObjectVM;
      base.Init(initData);
    }

    protected override async Task ViewIsAppearingAsync(object sender, EventArgs e) {
      await base.ViewIsAppearingAsync(sender, e);

      var previousPageModelType = PreviousPageModel?.GetType();
      // The previous page is kept when there is none, when it is the own-tasks or
      // favourite-portfolios page, or when it is the only page in its stack.
      if (previousPageModelType != null &&
          previousPageModelType != typeof(OwnTasksPageModel) &&
          previousPageModelType != typeof(FavoritePortfoliosPageModel) &&
          PreviousPageModel.CurrentPage.Navigation.NavigationStack.Count > 1) {
        // This removes the previous coded object page (but not the tab system)
        PreviousPageModel.CurrentPage.Navigation.RemovePage(PreviousPageModel.CurrentPage);
      }

      await UsageLogging.LogCustomerChange(CodedObject, CurrentPage);
      UsageLogging.LogObjectSelection(CodedObject, CurrentPage);
    }
  }
}
