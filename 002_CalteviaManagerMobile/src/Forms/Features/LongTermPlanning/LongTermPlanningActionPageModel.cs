/*
 * Shows a long-term planning action and sends the current user's approval or recommendation. Init
 * builds a first action model from a planning row or a task. ViewIsAppearingAsync then loads the
 * details, participants, attachments and the user's expected action, in that order, and replaces
 * the model. An answer button stores a send delegate and opens a comment popup bound to this page
 * model. SaveAction sends the answer with the comment, queues a refresh of the page below, and
 * reloads everything with force.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    /// <summary>
    /// One long-term planning action: its details, approvers and attachments, and the approval or
    /// recommendation the current user is asked for. Opened with a LongTermPlanningVM or with a
    /// CodedObjectTaskVM of a long-term planning task.
    /// </summary>
    public class LongTermPlanningActionPageModel : ApplicationPageModel
    {
        /// <summary>
        /// action is the model shown; details holds the last loaded details, whose approving
        /// process id the answer needs. pendingAction and pendingActionFailed are set by
        /// StartAction and used by SaveAction.
        /// </summary>
        LongTermPlanningVM action;
        KPPActionDetails details;
        Func<string, Task> pendingAction;
        string pendingActionFailed;

        public LongTermPlanningActionPageModel(LocalRepository repo) : base(repo)
        {
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Init data that is not a planning row is read as a task.
            var task = initData as CodedObjectTaskVM;
            // A task carries no action data yet; the details loaded on appearing fill it in.
            Action = initData as LongTermPlanningVM ?? new LongTermPlanningVM
            {
                Id = task.Id,
                CustomerId = task.CustomerId,
                CodedObjectId = task.CodedObjectId,
                CodedObjectName = task.CodedObjectName,
                Title = task.Description
            };
        }

        /// <summary>
        /// Setter only; it raises every property derived from the action.
        /// </summary>
        LongTermPlanningVM Action
        {
            set
            {
                action = value;
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(ProjectName));
                RaisePropertyChanged(nameof(SiteName));
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(EstimatedCostsString));
            }
        }

        public string Title => action?.FullTitle;
        /// <summary>
        /// The header text depends on whether the action is a project.
        /// </summary>
        public string ProjectName => action == null ? null : R(action.Type == KPPActionType.Project ? "LtpPage_TitleProject" : "LtpPage_TitleAction");
        public string SiteName => action?.CodedObjectName;
        /// <summary>
        /// Without an action, Status is the default value.
        /// </summary>
        public LongTermPlanningStatus Status => action?.Status ?? default;
        public string EstimatedCostsString => action?.EstimatedCostsString;

        List<LongTermExecutorVM> executors = new List<LongTermExecutorVM>();
        public List<LongTermExecutorVM> Executors
        {
            get => executors;
            private set { executors = value; RaisePropertyChanged(nameof(Executors)); }
        }

        List<ActionDocumentVM> documents = new List<ActionDocumentVM>();
        public List<ActionDocumentVM> Documents
        {
            get => documents;
            private set { documents = value; RaisePropertyChanged(nameof(Documents)); }
        }

        NeededActionState neededAction;
        public NeededActionState NeededAction
        {
            get => neededAction;
            private set
            {
                neededAction = value;
                RaisePropertyChanged(nameof(NeededAction));
                RaisePropertyChanged(nameof(CanApprove));
                RaisePropertyChanged(nameof(CanRecommend));
            }
        }

        public bool CanApprove => NeededAction == NeededActionState.ApproveActionNeeded;
        public bool CanRecommend => NeededAction == NeededActionState.RecommendActionNeeded;

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            using (BusyBlock())
            {
                // The load runs inside a busy block, without forcing a refresh.
                await LoadAction(false);
            }
            UsageLogging.LogDetailPage(action, Process.LongtermPlanning, CurrentPage);
        }

        async Task LoadAction(bool forceRefresh)
        {
            // When no details come back, the rest of the loading is skipped and the page keeps its
            // earlier state.
            details = await GetData(force => repo.GetActionDetails(action.Id, action.CustomerId, force),
                "CodedObjectLTPPageModel_CouldNotRefresh", "CodedObjectLTPPageModel_NoDataAvailable", forceRefresh);
            if (details == null)
                return;
            // Rebuilt from the details, keeping the object and customer of the current model.
            Action = new LongTermPlanningVM(action.CodedObjectId, action.CustomerId, action.CodedObjectName, details, R);

            // When no participants come back, the list is empty.
            var participants = (await GetData(force => repo.GetActionAdvocators(action.Id, action.CustomerId, force), null, null, forceRefresh))?.Participants
                ?? new List<ActionParticipant>();
            // Approvers answer only after every advocator has, so until then they wait for the
            // next phase.
            var recommending = participants.Any(p => p.Role == ActionParticipantRole.Advocator && p.Answer == ActionAnswerType.NotAnswered);
            // With an advocator still unanswered, an unanswered approver counts as the next phase.
            // The creator shows a role text; everyone else shows a text keyed by the answer name,
            // for example "LtpPage_Answer_Approved".
            Executors = participants.Select(p => new LongTermExecutorVM(p,
                recommending && p.Role == ActionParticipantRole.Approver && p.Answer == ActionAnswerType.NotAnswered,
                R(p.Role == ActionParticipantRole.Creator ? "LtpPage_Role_Creator" : "LtpPage_Answer_" + p.Answer))).ToList();

            var attachments = await GetData(force => repo.GetActionAttachments(action.Id, action.CustomerId, force), null, null, forceRefresh);
            // One row per file across all documents, so a document with two files gives two rows.
            Documents = (attachments?.Documents ?? new List<KPPDocument>())
                .SelectMany(d => d.Files.Select(f => new ActionDocumentVM
                {
                    FileName = f.Name,
                    DownloadAndOpen = new GMAsyncCommand(() => OpenDocument(d.DocumentId, f))
                })).ToList();

            var status = await GetData(force => repo.GetActionStatusForCurrentUser(action.Id, action.CustomerId, force), null, null, forceRefresh);
            // A user action is needed only when the server expects one. The user's role then picks
            // approving or recommending; any other role, or a missing status, means no action.
            NeededAction = status?.ExpectedAction != ApproveStatusExpectedAction.UserActionNeeded ? NeededActionState.NoActionsNeeded
                : status.Role == ActionParticipantRole.Approver ? NeededActionState.ApproveActionNeeded
                : status.Role == ActionParticipantRole.Advocator ? NeededActionState.RecommendActionNeeded
                : NeededActionState.NoActionsNeeded;
        }

        async Task OpenDocument(long documentId, KPPDocumentFile file)
        {
            using (BusyBlock())
            {
                // Downloads the file content and its content type.
                var contents = await repo.GetActionAttachment(action.Id, action.CustomerId, documentId, file.FileId);
                var attachments = DependencyService.Get<IAttachmentManager>();
                // The stored name is built from the action, document and file ids, so every file
                // gets its own name.
                var path = attachments.SaveAttachment($"{action.Id}-{documentId}-{file.FileId}", file.Name, contents.Content);
                attachments.ShowDocumentFile(path, contents.ContentType);
            }
        }

        /// <summary>
        /// Approve and Decline share one failure text; the two recommendation answers share the
        /// other.
        /// </summary>
        public ICommand Approve => new GMAsyncCommand(() => StartAction("LtpPage_Button_Accept", "Ltp_Status_ApproveActionFailed", repo.ApproveAction));
        public ICommand Decline => new GMAsyncCommand(() => StartAction("LtpPage_Button_Decline", "Ltp_Status_ApproveActionFailed", repo.DeclineAction));
        public ICommand Recommend => new GMAsyncCommand(() => StartAction("LtpPage_Button_Recommend", "Ltp_Status_RecommendActionFailed", repo.RecommendAction));
        public ICommand DoNotRecommend => new GMAsyncCommand(() => StartAction("LtpPage_Button_DoNotRecommend", "Ltp_Status_RecommendActionFailed", repo.DoNotRecommendAction));

        /// <summary>
        /// Opens the comment popup for the chosen answer; SaveAction sends it with the comment as
        /// the reason.
        /// </summary>
        Task StartAction(string textKey, string failedKey, Func<long, long, long, Guid, string, Task> send)
        {
            // The popup binds to this page model and shows SelectedActionText and ActionComment.
            SelectedActionText = R(textKey);
            // Each popup starts with an empty comment.
            ActionComment = null;
            pendingActionFailed = R(failedKey);
            // The delegate reads action and details only when SaveAction runs it, not when it is
            // built.
            pendingAction = reason => send(action.CodedObjectId, action.Id, details.ApprovingProcessId, action.CustomerId, reason);
            return PopupNavigation.Instance.PushAsync(new AddCommentPopup { BindingContext = this });
        }

        string selectedActionText;
        public string SelectedActionText
        {
            get => selectedActionText;
            set { selectedActionText = value; RaisePropertyChanged(nameof(SelectedActionText)); }
        }

        string actionComment;
        public string ActionComment
        {
            get => actionComment;
            set { actionComment = value; RaisePropertyChanged(nameof(ActionComment)); }
        }

        public ICommand CancelAction => new GMAsyncCommand(() => PopupNavigation.Instance.SafePopAsync());

        public ICommand SaveAction => new GMAsyncCommand(async () =>
        {
            // Keeps the earlier state so it can be restored if sending fails.
            var needed = NeededAction;
            // The in-progress states make both CanApprove and CanRecommend false, which hides the
            // answer buttons while the answer is being sent.
            NeededAction = needed == NeededActionState.ApproveActionNeeded ? NeededActionState.ApproveActionInProgress : NeededActionState.RecommendActionInProgress;
            try
            {
                using (BusyBlock())
                {
                    // The popup closes before the answer is sent.
                    await PopupNavigation.Instance.SafePopAsync();
                    await pendingAction(ActionComment);
                }
            }
            catch
            {
                // The answer was not sent, so it can be given again.
                NeededAction = needed;
                // The exception is thrown again, so the command can report the failure.
                throw;
            }
            // The list under this page shows the action's approval state too.
            QueueRefreshFromPreviousPage();
            // Forced, so the new answer and status come from the server.
            using (BusyBlock())
            {
                await LoadAction(true);
            }
        }, pendingActionFailed);
    }

    /// <summary>
    /// A creator, advocator or approver of an action, with the answer given so far.
    /// </summary>
    public class LongTermExecutorVM
    {
        readonly ActionParticipant participant;

        /// <summary>
        /// The page model works out isNextPhase and the answer text before building this object.
        /// </summary>
        public LongTermExecutorVM(ActionParticipant participant, bool isNextPhase, string answerStateText)
        {
            this.participant = participant;
            IsNextPhase = isNextPhase;
            AnswerStateText = answerStateText;
        }

        public bool IsCreator => participant.Role == ActionParticipantRole.Creator;
        public bool IsNextPhase { get; }
        /// <summary>
        /// Creators and approvers waiting for the next phase never show as unanswered.
        /// </summary>
        public bool IsNotAnswered => !IsCreator && !IsNextPhase && participant.Answer == ActionAnswerType.NotAnswered;
        public bool IsRecommended => participant.Answer == ActionAnswerType.Recommended;
        public bool IsNotRecommended => participant.Answer == ActionAnswerType.NotRecommended;
        public bool IsApproved => participant.Answer == ActionAnswerType.Approved;
        public bool IsRejected => participant.Answer == ActionAnswerType.Rejected;
        public string AnswerStateText { get; }

        /// <summary>
        /// The name comes first, then the reason in italics on its own line if there is one.
        /// </summary>
        public FormattedString NameAndComment
        {
            get
            {
                var text = new FormattedString();
                text.Spans.Add(new Span { Text = participant.Name });
                if (!string.IsNullOrEmpty(participant.Reason))
                    text.Spans.Add(new Span { Text = Environment.NewLine + participant.Reason, FontAttributes = FontAttributes.Italic });
                return text;
            }
        }
    }

    /// <summary>
    /// One attached file of an action; DownloadAndOpen fetches it and hands it to the device.
    /// </summary>
    public class ActionDocumentVM
    {
        /// <summary>
        /// Each file row shows the file name; its DownloadAndOpen command is set by the page model.
        /// </summary>
        public string FileName { get; set; }
        public ICommand DownloadAndOpen { get; set; }
    }
}
