/*
 * Drives a page listing the long-term planning actions of one coded object, with a status filter
 * that sets the colour of the floating action button. Init takes the coded object from the
 * navigation data and sets the default filter. Each time the view appears, Refresh reloads the
 * list, but only when forced or when the data is marked dirty. Pull-to-refresh instead calls
 * LoadActions directly with a forced reload. LoadActions fetches the actions, sorts them by name,
 * wraps each in a LongTermPlanningVM and fills the bound collection, while NoProceduresFound and
 * LoadingComplete drive the empty and populated states.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
  public class CodedObjectLTPPageModel : CodedObjectPageModel
  {
    public ObservableCollection<LongTermPlanningVM> ProjectsAndActions { get; set; } = new ObservableCollection<LongTermPlanningVM>();

    public CodedObjectLTPPageModel(LocalRepository repo) : base(repo) {
      FabColor = CalteviaMobileTheme.OpenStatusColor;
    }

    bool noProceduresFound;
    public bool NoProceduresFound {
      get => noProceduresFound;
      set {
        // The two combined properties below are computed from this flag, so each change must also
        // announce them or bindings to them go stale.
        if (noProceduresFound != value) {
          noProceduresFound = value;
          RaisePropertyChanged(nameof(NoProceduresFound));
          RaisePropertyChanged(nameof(LoadedAndNoProceduresFound));
          RaisePropertyChanged(nameof(LoadedAndProceduresFound));
        }
      }
    }

    bool loadingComplete;
    public bool LoadingComplete {
      get => loadingComplete;
      set {
        if (loadingComplete != value) {
          loadingComplete = value;
          RaisePropertyChanged(nameof(LoadingComplete));
          RaisePropertyChanged(nameof(LoadedAndNoProceduresFound));
          RaisePropertyChanged(nameof(LoadedAndProceduresFound));
        }
      }
    }
    public bool LoadedAndNoProceduresFound => LoadingComplete && NoProceduresFound;
    public bool LoadedAndProceduresFound => LoadingComplete && !NoProceduresFound;

    /// <summary>
    /// Skips Refresh, so it ignores the dirty bit and leaves LoadingComplete alone. IsRefreshing is
    /// cleared in finally so the spinner stops even if loading throws.
    /// </summary>
    public ICommand RefreshCommand => new GMAsyncCommand(async () => {
      try {
        await LoadActions(true);
      }
      finally {
        IsRefreshing = false;
      }
    });

    /// <summary>
    /// Calls the two-argument ShowCreateActions overload with the long-term-planning process, and
    /// each read builds a new command.
    /// </summary>
    public Command<CodedObjectVM> ShowCreateActions => new Command<CodedObjectVM>(async (codedObject) =>
    {
      await ShowCreateActions(codedObject, Process.LongtermPlanning);
    });
    
    protected async Task LoadActions(bool forceRefresh=false) {
      using (BusyBlock()) {
        // On a forced reload the cached action collection for this object and customer is
        // invalidated before the fetch below.
        if (forceRefresh)
          await repo.InvalidateActionCollection(CodedObject.Id,CodedObject.CustomerId);
        var actions = await GetData(force => repo.GetActions(CodedObject.Id, CodedObject.CustomerId, force), "CodedObjectLTPPageModel_CouldNotRefresh", "CodedObjectLTPPageModel_NoDataAvailable", forceRefresh);       

        // The test is true for a null result, a null list and an empty list alike, because a null
        // Any() is not true. The method then returns without changing ProjectsAndActions.
        if (actions?.Actions?.Any()!=true) {
          NoProceduresFound = true;
          return;
        }
        // Items are built in a separate list, so the bound collection is only cleared and refilled
        // after the await has finished.
        var itemsToPopulate = new List<LongTermPlanningVM>();
        foreach (var ltp in actions.Actions.OrderBy(ltp => ltp.Name)) {
          itemsToPopulate.Add(new LongTermPlanningVM(CodedObject,ltp,R));          
        }
        ProjectsAndActions.Clear();
        ProjectsAndActions.AddRange(itemsToPopulate);
        RaisePropertyChanged(nameof(ProjectsAndActions));
        NoProceduresFound = false;
      }
    }

    public override void Init(object initData) {
      base.Init(initData);
      // The setter also runs UpdateFabColor, so the button starts in the open-status colour.
      ActiveFilter = LongTermPlanningStatus.ExecutionConsidered;
      CodedObject = initData as CodedObjectVM;
    }

    protected override async Task ViewIsAppearingAsync(object sender, EventArgs e) {
      // Order: colour, then data, then the base handler, which may remove the previous page and
      // logs the selection, then the page log.
      UpdateFabColor();
      await Refresh();
      await base.ViewIsAppearingAsync(sender, e);

      UsageLogging.LogCodedObjectPage(Process.LongtermPlanning, CodedObject, CurrentPage);
    }

    async Task Refresh(bool forceRefresh=false) {
      // An appearance with no changes does nothing. The dirty bit is reset before loading, so the
      // next appearance skips reloading unless something marks the data dirty again.
      if (!forceRefresh && !IsDataDirty)
        return;

      ResetDataDirtyBit();

      using (BusyBlock()) {
        ProjectsAndActions.Clear();
        await LoadActions(forceRefresh);
        LoadingComplete = true;
      }
      // Recomputed from the collection after loading, so an empty list shows the empty state.
      NoProceduresFound = ProjectsAndActions.Count == 0;
    }

    LongTermPlanningStatus activeFilter;
    public LongTermPlanningStatus ActiveFilter {
      get => activeFilter;
      set {
        if (activeFilter != value) {
          activeFilter = value;
          RaisePropertyChanged(nameof(ActiveFilter));
          UpdateFabColor();
        }
      }
    }

    /// <summary>
    /// Any answer other than the three options, including cancel, falls back to ExecutionConsidered.
    /// </summary>
    public async Task<LongTermPlanningStatus> GetLTPFilter() {
      string open = R("LTPStatusMenu_New");
      string inprogress = R("LTPStatusMenu_InProgress");
      string finished = R("LTPStatusMenu_Finished");
      var res = await CoreMethods.DisplayActionSheet(R("LTPStatusMenu_Title"), R("LTPStatusMenu_Cancel"), null, open, inprogress, finished);
      if (res == open)
        return LongTermPlanningStatus.ExecutionConsidered;
      if (res == inprogress)
        return LongTermPlanningStatus.InProgress;
      if (res == finished)
        return LongTermPlanningStatus.Finished;

      return LongTermPlanningStatus.ExecutionConsidered;
    }

    public Command OpenFilterMenu => new Command(async () => {
      // Cancelling the sheet still assigns ExecutionConsidered, replacing any other active filter.
      ActiveFilter = await GetLTPFilter();
    });

    /// <summary>
    /// ExecutionDecided shares the in-progress colour; any other status keeps the current colour.
    /// </summary>
    void UpdateFabColor() {
      switch (ActiveFilter) {
        case LongTermPlanningStatus.ExecutionConsidered:
          FabColor = CalteviaMobileTheme.OpenStatusColor;
          break;
        case LongTermPlanningStatus.ExecutionDecided:
        case LongTermPlanningStatus.InProgress:
          FabColor = CalteviaMobileTheme.InProgressStatusColor;
          break;
        case LongTermPlanningStatus.Finished:
          FabColor = CalteviaMobileTheme.FinishedStatusColor;
          break;
        default:
          break;
      }
    }

    Color fabColor;
    public Color FabColor {
      get => fabColor;
      set {
        fabColor = value;
        RaisePropertyChanged(nameof(FabColor));
      }
    }
  }
}
