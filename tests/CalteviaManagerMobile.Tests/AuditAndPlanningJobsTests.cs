using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Akavache;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Features.ImageViewer;
using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.OwnTasks;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Host;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Tests
{
    /// <summary>Jobs 22-30: an object's audits and long-term planning, as anna works them.</summary>
    public class AuditAndPlanningJobsTests : AppTestBase
    {
        /// <summary>
        /// The second key passed with every server read-back, beside the object, audit or point id.
        /// </summary>
        static readonly Guid Harbour = Guid.Parse("c1000000-0000-4000-8000-000000000001");

        public AuditAndPlanningJobsTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Resolved on each use rather than kept, so a read after a later sign-in goes through
        /// whatever the container holds at that moment.
        /// </summary>
        GMApiClient Api => FreshIOC.Container.Resolve<GMApiClient>();

        /// <summary>
        /// Each test calls this before running the command that shows the alert or action sheet, so
        /// the answer is already queued when the question appears.
        /// </summary>
        void Say(string answer) => head.Forms.Answers.Enqueue(answer);

        // Signed in, a building of Harbour Centre opened from the favourites, then one of its tabs.
        TModel OnTab<TPage, TModel>(string tab, long objectId = 102) where TPage : Page
        {
            // Object 101 is found among the facilities and buildings of the signed-in user's
            // favourite portfolios; the building opened is its child objectId, 102 by default.
            var centre = SignedIn().Portfolios.Cast<PortfolioVM>().SelectMany(p => p.FacilitiesAndBuildings).First(o => o.Id == 101);
            Run(() => centre.Children.First(o => o.Id == objectId).Tapped());
            // Waiting for the tasks page first makes the "tap" land on that page's tabs rather
            // than on the favourites page still below.
            Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
            new UserInput(head.Forms).Handle("tap " + tab);
            return Top<TPage, TModel>();
        }

        T Pushed<T>(object below) where T : class
        {
            // Both checks are needed: when a page with the same model type is pushed, as with a
            // copied audit point over its original, the type check alone would already pass on the
            // page below.
            Until(() => head.Forms.TopPage.BindingContext is T && head.Forms.TopPage.BindingContext != below);
            return (T)head.Forms.TopPage.BindingContext;
        }

        // The audit tab once it shows the default filter's (in progress) audits.
        CodedObjectAuditPageModel Audits()
        {
            var list = OnTab<CodedObjectAuditPage, CodedObjectAuditPageModel>("PageNames_Audit");
            // AuditData is read on the loop, where the app changes it; audit 581 showing marks
            // that the default filter's load is in.
            Until(() => head.Forms.Loop.Invoke(() => !list.IsBusy && list.AuditData.Any(a => a.Id == 581)));
            return list;
        }

        CodedObjectAuditPageModel Filter(CodedObjectAuditPageModel list, string filter, TaskStatus status)
        {
            Say(filter);
            Run(() => list.OpenFilterMenu.Execute(null));
            // Waiting for the filter and both busy flags means AuditData now holds only the new
            // status's audits, not a mix with the earlier filter's.
            Until(() => head.Forms.Loop.Invoke(() => list.ActiveFilter == status && !list.IsRefreshing && !list.IsBusy));
            return list;
        }

        AuditPageModel OpenAudit(long id, bool drafts = false)
        {
            // Drafts are reached through the Drafts filter; audit 595, which the tests open as a
            // draft, is shown only there.
            var list = drafts ? Filter(Audits(), "Drafts", TaskStatus.Draft) : Audits();
            AuditListItemVM item = null;
            // The assignment inside the condition keeps the match; ToList snapshots the collection
            // so it can change on the loop while being searched.
            Until(() => (item = list.AuditData.ToList().FirstOrDefault(a => a.Id == id)) != null);
            Run(() => item.OpenAudit.Execute(null));
            var audit = Pushed<AuditPageModel>(list);
            // An empty Groups means the audit's content hasn't loaded yet.
            Until(() => audit.Groups.Count > 0);
            return audit;
        }

        AuditPointPageModel OpenPoint(long point, string group = "Exits")
        {
            // Points are always taken from audit 581; the group is matched by the end of its name,
            // and the point by its id within that group.
            var audit = OpenAudit(581);
            var g = audit.Groups.First(x => x.Name.EndsWith(group));
            Run(() => g.OpenGroup.Execute(g));
            var page = Pushed<AuditGroupPageModel>(audit);
            // Group stays null until the group page has loaded it.
            Until(() => page.Group != null);
            var p = page.Group.Points.First(x => x.Id == point);
            Run(() => p.OpenPoint.Execute(p));
            return Pushed<AuditPointPageModel>(page);
        }

        [Fact]
        public void TheAuditTabListsTheObjectsAuditsOfTheChosenStatus()
        {
            var list = Audits();
            var audit = head.Forms.Loop.Invoke(() => list.AuditData.Single(a => a.Id == 581));
            Assert.Equal(("Fire safety audit", "Safety", "Office A"), (audit.Name, audit.ServiceAreas, audit.CodedObjectName));

            Filter(list, "Finished", TaskStatus.Finished);
            Assert.All(list.AuditData, a => Assert.Equal(TaskStatus.Finished, a.Status));
            // Audit 581 is in progress, so it must drop out under the Finished filter.
            Assert.DoesNotContain(list.AuditData, a => a.Id == 581);
        }

        [Fact]
        public void CreatingAnAuditStoresADraftThatTheListShows()
        {
            var list = Filter(Audits(), "Drafts", TaskStatus.Draft);
            // Answers the question ShowCreateActions asks before it pushes the create page.
            Say("Yes");
            Run(() => list.ShowCreateActions.Execute(list.CodedObject));
            var create = Pushed<CreatePageModel>(list);
            Until(() => create.AuditTemplates.Count > 0 && create.ServiceAreas.Count > 0);
            Run(() => { create.SelectedAuditTemplate = create.AuditTemplates[0]; create.OnServiceAreaSelected(create.ServiceAreas[0]); create.Save.Execute(null); });

            // Same instance: saving pops back to the list that was there, not to a new page model.
            Assert.Same(list, Top<CodedObjectAuditPage, CodedObjectAuditPageModel>());
            // The draft just saved is taken to be the last one the server returns for the object.
            var draft = Api.GetAudits(102, Harbour, TaskStatus.Draft).Result.Last();
            Assert.Equal(("Fire safety audit", "Anna Virtanen", "Safety"), (draft.Name, draft.Auditor, draft.ServiceAreas.Single()));
            Until(() => list.AuditData.ToList().Any(a => a.Id == draft.Id));
        }

        [Fact]
        public void AnAuditIsStartedNotedOpenedByGroupAndFinished()
        {
            var audit = OpenAudit(595, true);
            // A draft's groups stay disabled until the audit is started.
            Assert.False(audit.Groups.Single().IsEnabled);

            Say("Yes");
            Run(() => audit.OpenChangeStatusMenu.Execute(null));
            // A "Yes" to the status menu moves the draft to InProgress, which enables its group.
            Until(() => audit.Audit.Status == TaskStatus.InProgress && audit.Groups.Single().IsEnabled);

            Run(() => audit.StartSettingNote.Execute(null));
            Until(() => head.Forms.TopPage is SetAuditNotePage);
            Run(() => { audit.NewNote = "Keys at the lobby"; audit.SetNote.Execute(null); });
            // Waits for both the note being set and the note page being closed, so the server read
            // that follows sees the note.
            Until(() => audit.Note == "Keys at the lobby" && head.Forms.TopPage is AuditPage);
            var stored = Api.GetAuditData(595, Harbour).Result;
            Assert.Equal((TaskStatus.InProgress, "Keys at the lobby"), (stored.Status, stored.Note));

            var group = audit.Groups.Single();
            Run(() => group.OpenGroup.Execute(group));
            var page = Pushed<AuditGroupPageModel>(audit);
            Until(() => page.Group != null);
            Assert.Equal("1.1 Emergency exits are clear", page.Group.Points.Single().Name);
            Run(() => page.CoreMethods.PopPageModel());
            // Back on the audit, once it has reloaded as it appears.
            Until(() => head.Forms.TopPage is AuditPage);
            // Gives the reload that starts when the audit reappears time to run; IsBusy turning
            // false then confirms it has ended before the status is changed again.
            head.Forms.WaitUntilIdle(TimeSpan.FromMilliseconds(300));
            Until(() => !audit.IsBusy);

            Say("Yes");
            Run(() => audit.OpenChangeStatusMenu.Execute(null));
            // Finishing hides the action button; the server is polled too, since the app's save
            // may still be under way.
            Until(() => audit.Audit.Status == TaskStatus.Finished && !audit.IsFabVisible);
            Until(() => Api.GetAuditData(595, Harbour).Result.Status == TaskStatus.Finished);
        }

        [Fact]
        public void AnsweringAPointStoresTheAnswerDeficiencyNoteAndUse()
        {
            var point = OpenPoint(590, "Extinguishers");
            var partly = point.AuditPoint.Options.Single(o => o.Name == "Partly");
            Run(() => point.ChooseAnswerCommand.Execute(partly));
            Run(() => point.HasSeriousDeficiencyToggled.Execute(null));
            Run(() => point.StartSettingNote.Execute(null));
            Until(() => head.Forms.TopPage is SetAuditNotePage);
            Run(() => { point.NewNote = "Two are overdue"; point.SetNote.Execute(null); });
            // Polled because the answer, flag and note are saved asynchronously; 592 is the stored
            // id expected for the Partly option.
            Until(() => Stored(590) is var p && (p.SelectedOptionId, p.HasSeriousDeficiency, p.Note) == (592, true, "Two are overdue"));

            Run(() => point.IsNotInUseToggled.Execute(null));
            // Toggling "not in use" is stored as IsInUse false.
            Until(() => !Stored(590).IsInUse);
        }

        /// <summary>
        /// Re-reads audit 581 from the server on each call, so polling it sees fresh data.
        /// </summary>
        AuditPoint Stored(long point) => Api.GetAuditData(581, Harbour).Result.Groups.SelectMany(g => g.Points).Single(p => p.Id == point);
        /// <summary>
        /// Entries named placeholder_image are left out, so the count covers real pictures only.
        /// </summary>
        System.Collections.Generic.List<DocumentFileVM> Files(AuditPointPageModel point) =>
            head.Forms.Loop.Invoke(() => point.Images.DocumentFiles.Where(f => f.FileName != "placeholder_image").ToList());

        [Fact]
        public void APictureIsAddedFromTheGalleryViewedFullAndDeleted()
        {
            // GetTempFileName creates an empty file; the picture goes to a second name beside it
            // with a .png extension.
            var png = Path.GetTempFileName() + ".png";  // a 1x1 PNG
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            Environment.SetEnvironmentVariable("CALTEVIA_MEDIA_FILE", png);
            try
            {
                var point = OpenPoint(583);
                // Answers the question of where the picture comes from.
                Say("Gallery");
                Run(() => point.Images.AddDocumentFileCommand.Execute(null));
                Until(() => Files(point).Count == 1);
                var file = Files(point)[0];
                Assert.Equal(file.FileId, Api.GetAuditPointPictures(583, Harbour).Result.Single().FileId);
                Assert.True(point.AuditPoint.HasPicture);

                Run(() => file.ThumbnailTappedCommand.Execute(null));
                var viewer = Pushed<ImageViewerPageModel>(point);
                // The viewer must show exactly the bytes the server stored for the picture.
                Assert.Equal(Api.GetAuditPointPictureData(Harbour, 583, file.FileId).Result.Data, viewer.ImageSource);
                Run(() => viewer.CoreMethods.PopPageModel());

                // Confirms the removal the command asks about.
                Say("Remove");
                Run(() => file.RemoveDocumentFileCommand.Execute(null));
                Until(() => Files(point).Count == 0);
                Assert.Empty(Api.GetAuditPointPictures(583, Harbour).Result);
                Assert.False(point.AuditPoint.HasPicture);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CALTEVIA_MEDIA_FILE", null);
            }
        }

        [Fact]
        public void APointIsCopiedAndAnActionMadeFromItIsAmongItsTasks()
        {
            var point = OpenPoint(586);
            Assert.True(point.AuditPoint.ShouldShowNoResult);
            Say("Copy audit point");
            Run(() => point.CreateActionsheet.Execute(null));
            var copy = Pushed<AuditPointPageModel>(point);
            // The copy must be a new point, not the original reopened.
            Assert.NotEqual(586, copy.AuditPoint.Id);
            var exits = Api.GetAuditData(581, Harbour).Result.Groups[0].Points.Select(p => p.Id).ToList();
            // The copy is placed right after its original: if 586 sits at index 2 of the first
            // group, the copy's id must sit at index 3.
            Assert.Equal(exits.IndexOf(586) + 1, exits.IndexOf(copy.AuditPoint.Id));

            Say("Long-term planning action");
            Run(() => copy.CreateActionsheet.Execute(null));
            var create = Pushed<CreateKPPActionPageModel>(copy);
            Fill(create, "Replace stair B sign");
            // After saving, the app returns to the copy, which shows its tasks, including the new
            // action.
            Until(() => head.Forms.TopPage.BindingContext == copy && copy.ShowTasks && copy.Tasks.Any(t => t.Description == "Replace stair B sign"));
        }

        void Fill(CreateKPPActionPageModel create, string name)
        {
            Until(() => create.Settings != null);
            // Next year, as text, answers the year question that SelectScheduledYear asks.
            Say((DateTime.Now.Year + 1).ToString());
            Run(() => create.SelectScheduledYear.Execute(null));
            Until(() => create.ScheduledYear != null);
            // The class as the page's picker offers it.
            var classes = head.Forms.TopPage.FindByName<ExtendedPicker>("classPicker");
            // Set on the loop, as the user's pick would be, so the page model receives the
            // picker's change.
            Run(() => classes.SelectedIndex = 0);
            // The cost goes in as text; the LTP test checks that the server stores it as 1200.
            Run(() => { create.Name = name; create.CostEstimate = "1200"; create.Save.Execute(null); });
        }

        [Fact]
        public void TheLtpTabListsTheObjectsActions_AndOneCreatedThereIsStoredAndListed()
        {
            var ltp = OnTab<CodedObjectLTPPage, CodedObjectLTPPageModel>("PageNames_LTP");
            // LoadedAndProceduresFound turns true once the tab has loaded and found actions.
            Until(() => ltp.LoadedAndProceduresFound);
            var roof = ltp.ProjectsAndActions.Single(a => a.Id == 561);
            Assert.Equal(("Office A", "A-561 - Roof renewal"), (roof.CodedObjectName, roof.FullTitle));
            // Action 571 must not be listed on this object's tab.
            Assert.DoesNotContain(ltp.ProjectsAndActions, a => a.Id == 571);

            Say("Yes");
            Run(() => ltp.ShowCreateActions.Execute(ltp.CodedObject));
            var create = Pushed<CreateKPPActionPageModel>(ltp);
            // A reason picked leaves the page's reason list, and one removed comes back to it.
            Until(() => create.Settings != null);
            var reasons = head.Forms.TopPage.FindByName<Picker>("reasonPicker");
            Say("Safety");
            new UserInput(head.Forms).Handle("tap Add reason");
            // The queued "Safety" answers the reason question that "Add reason" raises.
            Until(() => create.SelectedReasons.Count == 1);
            Assert.Equal(new[] { "End of service life" }, head.Forms.Loop.Invoke(() => reasons.Items.ToArray()));
            // Tapping the chosen reason removes it, and it returns to the picker's items.
            new UserInput(head.Forms).Handle("tap Safety");
            Assert.Equal(new[] { "End of service life", "Safety" }, head.Forms.Loop.Invoke(() => reasons.Items.ToArray()));
            Fill(create, "Repaint the lobby");
            Until(() => head.Forms.TopPage.BindingContext == ltp);

            var stored = Api.GetActions(102, Harbour).Result.Actions.Single(a => a.Name == "Repaint the lobby");
            Assert.Equal(1200m, stored.CostEstimate);
            Until(() => ltp.ProjectsAndActions.ToList().Any(a => a.Id == stored.Id));
        }

        [Fact]
        public void TheAdvocatorRecommendsFromOwnTasksThenTheApproverApprovesFromTheLtpTab()
        {
            // anna, the approver, waits while the advocator hasn't answered.
            var action = FromLtpTab();
            // anna sees the action with its executors and one document; the advocator is the next
            // phase, so she can't approve yet.
            Until(() => action.Executors.Count > 0 && action.Documents.Count == 1 && !action.IsBusy);
            Assert.False(action.CanApprove);
            Assert.Contains(action.Executors, e => e.IsNextPhase);

            // Clearing both caches leaves the process signed out, so SignedIn starts a new app and
            // ben logs in there.
            BlobCache.Secure.InvalidateAll().Wait();
            BlobCache.LocalMachine.InvalidateAll().Wait();
            var home = SignedIn("ben", "ben-pass");
            Run(() => home.NavigateToOwnTasks.Execute(null));
            var own = Top<OwnTasksPage, OwnTasksPageModel>();
            CodedObjectTaskVM task = null;
            // Polled on the loop until action 561 appears among ben's filtered own tasks.
            Until(() => (task = head.Forms.Loop.Invoke(() => own.FilteredTasks.FirstOrDefault(t => t.Id == 561))) != null);
            Run(() => task.TaskTappedCommand.Execute(null));
            action = Pushed<LongTermPlanningActionPageModel>(own);
            Until(() => action.CanRecommend);

            Answer(action, action.Recommend, "Recommend", "Roof leaks already");
            var ben = Participant(ActionParticipantRole.Advocator);
            Assert.Equal((ActionAnswerType.Recommended, "Roof leaks already"), (ben.Answer, ben.Reason));

            // anna, signed in anew, approves from the object's LTP tab.
            BlobCache.Secure.InvalidateAll().Wait();
            BlobCache.LocalMachine.InvalidateAll().Wait();
            action = FromLtpTab();
            // Waits until anna, signed in again, can approve, with the document loaded.
            Until(() => action.CanApprove && action.Documents.Count == 1);
            Assert.Contains("Roof renewal", action.Title);

            Answer(action, action.Approve, "Approve", "Within budget");
            var anna = Participant(ActionParticipantRole.Approver);
            Assert.Equal((ActionAnswerType.Approved, "Within budget"), (anna.Answer, anna.Reason));
        }

        LongTermPlanningActionPageModel FromLtpTab()
        {
            var ltp = OnTab<CodedObjectLTPPage, CodedObjectLTPPageModel>("PageNames_LTP");
            Until(() => ltp.ProjectsAndActions.Any(a => a.Id == 561));
            Run(() => ltp.ProjectsAndActions.Single(a => a.Id == 561).Tapped());
            return Pushed<LongTermPlanningActionPageModel>(ltp);
        }

        // The answer through the comment popup, then the page reloaded with nothing more asked.
        void Answer(LongTermPlanningActionPageModel action, System.Windows.Input.ICommand command, string text, string comment)
        {
            Run(() => command.Execute(null));
            // The command opens the comment popup; SelectedActionText names the answer being
            // given.
            Until(() => head.Forms.TopPage is AddCommentPopup);
            Assert.Equal(text, action.SelectedActionText);
            Run(() => { action.ActionComment = comment; action.SaveAction.Execute(null); });
            // NoActionsNeeded after saving means the reloaded page asks nothing more of this user.
            Until(() => action.NeededAction == NeededActionState.NoActionsNeeded && !action.IsBusy);
        }

        /// <summary>
        /// Reads the action's participants from the server and picks the one with the given role.
        /// </summary>
        ActionParticipant Participant(ActionParticipantRole role) =>
            Api.GetActionParticipants(561, Harbour).Result.Participants.Single(p => p.Role == role);
    }
}
