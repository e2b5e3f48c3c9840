/*
 * Backs the detail page of one audit. Init takes an AuditIdentifier and shows a placeholder
 * holding only the coded object name. Each time the view appears, the model subscribes to
 * repository updates for that audit and loads it, turning its groups into view models whose status
 * comes from their points. Notes are edited in a popup bound to this same model. The status button
 * moves Draft to InProgress or InProgress to Finished after the user confirms, and both kinds of
 * write queue a refresh of the previous page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Repository;
using Caltevia.Manager.Mobile.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
  public class AuditPageModel : ApplicationPageModel
  {
    private readonly IAuditRepository _auditRepository;

    public AuditPageModel(LocalRepository repo, IAuditRepository auditRepository)
      : base(repo)
    {
      _auditRepository = auditRepository;
    }

    /// <summary>
    /// Exists only between ViewIsAppearingAsync and ViewIsDisappearing, so updates are not applied
    /// while the page is hidden.
    /// </summary>
    private IDisposable _auditChangeSubscription;

    private AuditIdentifier auditIdentifier;

    public override void Init(object initData)
    {
      base.Init(initData);
      // initData must be an AuditIdentifier; any other object leaves the field null and the next
      // statement throws.
      auditIdentifier = initData as AuditIdentifier;
      // Only the name is known here, so the header can show before the loaded audit replaces this
      // object.
      Audit = new AuditVM
      {
        CodedObjectName = auditIdentifier.CodedObjectName,
      };
    }

    private AuditVM audit;
    public AuditVM Audit
    {
      get => audit;
      // Every computed property below reads from audit, so replacing it raises change
      // notifications for all of them at once.
      set
      {
        audit = value;
        RaisePropertyChanged("Audit");
        RaisePropertyChanged("CodedObjectName");
        RaisePropertyChanged("AuditName");
        RaisePropertyChanged("Groups");

        RaisePropertyChanged("FabColor");
        RaisePropertyChanged("IsFabVisible");
        RaisePropertyChanged("IsEnabled");
      }
    }

    public string CodedObjectName => audit?.CodedObjectName ?? string.Empty;
    public string AuditName => audit?.AuditName ?? string.Empty;
    /// <summary>
    /// Bindings get an empty list rather than null before the audit is loaded.
    /// </summary>
    public List<AuditGroupVM> Groups => audit?.Groups ?? new List<AuditGroupVM>();

    /// <summary>
    /// A pull to refresh always forces a reload from the repository.
    /// </summary>
    public ICommand Refresh => new GMAsyncCommand(
      async () => { await LoadAuditAndUpdateRefreshFlag(true); });

    private async Task<AuditData> GetAuditData(bool forceRefresh)
    {
      // The force flag picks RefreshAlways or RefreshIfNecessary, and the two resource keys name
      // the messages for a failed refresh and for missing data.
      return await GetData(async force =>
          await _auditRepository.LoadAudit(auditIdentifier.CustomerId,
            auditIdentifier.CodedObjectId,
            auditIdentifier.Id,
            force ? RefreshBehaviorEnum.RefreshAlways : RefreshBehaviorEnum.RefreshIfNecessary)
        ,
        "CodedObjectAuditPageModel_CouldNotRefresh",
        "CodedObjectAuditPageModel_NoDataAvailable", forceRefresh);
    }

    private async Task LoadAuditAndUpdateRefreshFlag(bool forceRefresh)
    {
      try
      {
        IsRefreshing = true;
        await LoadAudit(forceRefresh);
      }
      finally
      {
        // Reset in finally so the refresh indicator stops even when loading throws.
        IsRefreshing = false;
      }
    }

    /// <summary>
    /// Groups can be edited, and the page counts as enabled, only while the audit is in progress;
    /// Draft and Finished are read-only.
    /// </summary>
    static readonly TaskStatus[] EnabledStatuses = {TaskStatus.InProgress};

    private async Task LoadAudit(bool forceRefresh)
    {
      var audit = await GetAuditData(forceRefresh);
      // The identifier carries the status seen on the previous page, so a mismatch with the cached
      // load triggers a forced reload. For example, if the identifier says InProgress and the
      // cache says Draft, the audit is fetched again with RefreshAlways.
      if (!forceRefresh && audit != null && audit.Status != auditIdentifier.Status)
      {
        audit = await GetAuditData(true);
      }

      // When no data comes back, the current Audit and note stay as they were.
      if (audit != null)
      {
        // Names and ids come from the identifier and status and groups from the loaded data. Each
        // group's name is Code, a space, then Name.
        Audit = new AuditVM
        {
          CodedObjectName = auditIdentifier.CodedObjectName,
          CodedObjectId = auditIdentifier.CodedObjectId,
          AuditName = auditIdentifier.AuditName,
          Status = audit.Status,
          Groups = audit.Groups.Select(
            g => new AuditGroupVM()
              {
                Audit = auditIdentifier,
                Id = g.Id,
                Name = g.Code + " " + g.Name,
                AuditStatus = audit.Status,
                Status = GetStatus(g),
                IsEnabled = EnabledStatuses.Contains(audit.Status),
              }
            )
            .ToList()
        };
        // Note and NewNote start equal, so the note popup opens with the current text.
        CanAddNote = true;
        Note = audit.Note;
        NewNote = audit.Note;
      }
    }

    protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
    {
      await base.ViewIsAppearingAsync(sender, e);
      // Drops any earlier subscription so appearing twice in a row does not leave two handlers
      // running.
      _auditChangeSubscription?.Dispose();
      _auditChangeSubscription = _auditRepository.GetAuditUpdates()
        .Where(x => x.AuditId == auditIdentifier.Id)
        .Subscribe(audit =>
          {
            Note = audit.Note;
            // Only the status changes on the existing Audit, so just the status-dependent
            // properties are raised here.
            Audit.Status = audit.Status;
            RaisePropertyChanged("FabColor");
            RaisePropertyChanged("IsFabVisible");
            RaisePropertyChanged("IsEnabled");
          }
          
       );
      
      // The busy indicator stays on until the non-forced load finishes.
      using (BusyBlock())
      {
        await LoadAudit(false);
      }
      // Logged after loading, once per appearance.
      UsageLogging.LogDetailPage(auditIdentifier, Process.Audits, CurrentPage);
    }

    protected override void ViewIsDisappearing(object sender, EventArgs e)
    {
      base.ViewIsDisappearing(sender, e);
      _auditChangeSubscription?.Dispose();
      _auditChangeSubscription = null;
    }

    private TaskStatus GetStatus(AuditGroup g)
    {
      // A group counts as done when every point is answered or out of use; a group with no points
      // is therefore Finished, since All is true on an empty sequence.
      if (g.Points.All(p => p.SelectedOptionId.HasValue || !p.IsInUse))
      {
        return TaskStatus.Finished;
      }

      // Points that are out of use but unanswered do not count as started, so a group with only
      // those and at least one unanswered in-use point is New.
      if (!g.Points.Any(p => p.SelectedOptionId.HasValue))
      {
        return TaskStatus.New;
      }

      // Some points are answered but at least one in-use point is not, for example one answered
      // and one open in-use point.
      return TaskStatus.InProgress;
    }

    #region Comment

    private bool canAddNote;
    public bool CanAddNote
    {
      get => canAddNote;
      set
      {
        canAddNote = value;
        RaisePropertyChanged("CanAddNote");
      }
    }

    #region Note

    private string note;
    public string Note
    {
      get => note;
      set
      {
        note = value;
        RaisePropertyChanged("Note");
      }
    }

    #endregion

    #region NewNote

    private string newNote;
    public string NewNote
    {
      get => newNote;
      set
      {
        newNote = value;
        RaisePropertyChanged("NewNote");
      }
    }

    #endregion

    #endregion

    /// <summary>
    /// Draft uses the theme's draft colour. Any other status looks up its own colour and falls back
    /// to the colour of default(TaskStatus) when there is no audit or no entry for that status.
    /// </summary>
    public Color FabColor =>
      Audit == null
        ? TaskStatusColors[default(TaskStatus)]
        : Audit.Status == TaskStatus.Draft
          ? CalteviaMobileTheme.DraftStatusFabColor
          : !TaskStatusColors.ContainsKey(Audit.Status)
            ? TaskStatusColors[default(TaskStatus)]
            : TaskStatusColors[Audit.Status];

    /// <summary>
    /// The FAB is offered only where a next status exists: Draft to InProgress, InProgress to Finished.
    /// </summary>
    public bool IsFabVisible => Audit != null && (Audit.Status == TaskStatus.Draft ||
                                Audit.Status == TaskStatus.InProgress);

    public bool IsEnabled => Audit != null && EnabledStatuses.Contains(Audit.Status);

    #region Note

    /// <summary>
    /// The popup's BindingContext is this model, so its bindings edit NewNote and call the note
    /// commands below.
    /// </summary>
    public ICommand StartSettingNote => new GMAsyncCommand(
      async () => { await PopupNavigation.Instance.PushAsync(new SetAuditNotePage {BindingContext = this}, true); }
    );

    public ICommand CancelSettingNote => new GMAsyncCommand(
      async () => { await PopupNavigation.Instance.PopAsync(); }
    );

    public ICommand SetNote => new GMAsyncCommand(
      async () =>
      {
        using (BusyBlock())
        {
          // The outcome arrives through the callbacks. A value copies NewNote into Note. An error
          // is logged, shows a toast and closes the popup. Completion closes the popup and queues
          // a refresh of the previous page.
          _auditRepository
            .SetAuditNote(auditIdentifier.CustomerId, auditIdentifier.Id, NewNote, auditIdentifier.CodedObjectId)
            .Subscribe(_ =>
            {
              Note = NewNote;
            }, e =>
            {
              ErrorLogger?.Log(e);
              // The toast and popup are UI work, so they are posted to the main thread.
              Device.BeginInvokeOnMainThread(async () =>
              {
                toaster.ShowToast(R("AuditPage_AddNote_Failed"));
                await PopupNavigation.Instance.SafePopAsync(true);
              });
            }, () => Device.BeginInvokeOnMainThread(async () =>
            {
              await PopupNavigation.Instance.SafePopAsync(true);
              QueueRefreshFromPreviousPage();
            }));
        }
      });

    #endregion

    #region Change status

    public Command OpenChangeStatusMenu => new GMAsyncCommand(async () =>
    {
      // Draft is only an initial value. Each case that offers a change overwrites it, and all
      // other statuses return before any dialog opens.
      var nextStatus = TaskStatus.Draft;
      string dialogTitle = null;
      string statusChangedNote = null;

      switch (Audit.Status)
      {
        case TaskStatus.InProgress:
          dialogTitle = R("AuditStatusDialog_Finish_Title");
          statusChangedNote = R("AuditStatus_ChangedNote_Done");
          nextStatus = TaskStatus.Finished;
          break;
        case TaskStatus.Draft:
          dialogTitle = R("AuditStatusDialog_Start_Title");
          statusChangedNote = R("AuditStatus_ChangedNote_InProgress");
          nextStatus = TaskStatus.InProgress;
          break;

        default:
          return;
      }
      var yesText = R("AuditStatusDialog_Yes");
      var noText = R("AuditStatusDialog_No");

      // Passes a null message, so the dialog shows only the title. It returns true when the user
      // picks the yes button.
      var answer = await CoreMethods.DisplayAlert(dialogTitle, null, yesText, noText);

      if (answer)
      {
        using (BusyBlock())
        {
          await
            _auditRepository.SetAuditStatus(auditIdentifier.CustomerId, auditIdentifier.CodedObjectId,
              auditIdentifier.Id, nextStatus);

          toaster.ShowToast(statusChangedNote);
          // The local status changes only after the awaited repository call returns, so a failed
          // write leaves the page unchanged.
          Audit.Status = nextStatus;

          // Assigning the same instance runs the setter, which raises FabColor, IsFabVisible,
          // IsEnabled and the other notifications.
          Audit = Audit;
          Audit.Groups?.ForEach(group =>
          {
            group.AuditStatus = nextStatus;
            // Groups follow the new audit status, so they become editable only when it is
            // InProgress.
            group.IsEnabled = EnabledStatuses.Contains(nextStatus);
          });
          // Swapping in a new list instance lets the Groups binding see a changed reference and
          // rebuild its items.
          Audit.Groups = Audit.Groups.ToList();
          RaisePropertyChanged("Groups");
          QueueRefreshFromPreviousPage();
        }
      }
    });

    #endregion
  }
}
