using System;
using System.IO;
using System.Linq;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Features.ImageViewer;
using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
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
        static readonly Guid Harbour = Guid.Parse("c1000000-0000-4000-8000-000000000001");

        public AuditAndPlanningJobsTests(ServerFixture server) : base(server)
        {
        }

        GMApiClient Api => FreshIOC.Container.Resolve<GMApiClient>();

        /// <summary>Signed in, a building of Harbour Centre opened from the favourites, then one of its tabs.</summary>
        TModel OnTab<TPage, TModel>(string tab, long objectId = 102) where TPage : Page
        {
            var centre = SignedIn().Portfolios.Cast<PortfolioVM>().SelectMany(p => p.FacilitiesAndBuildings).First(o => o.Id == 101);
            Run(() => centre.Children.First(o => o.Id == objectId).Tapped());
            Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
            new UserInput(head.Forms).Handle("tap " + tab);
            return Top<TPage, TModel>();
        }

        T Pushed<T>(object below) where T : class
        {
            Until(() => head.Forms.TopPage.BindingContext is T && head.Forms.TopPage.BindingContext != below);
            return (T)head.Forms.TopPage.BindingContext;
        }

        AuditPageModel OpenAudit(long id, string filter = null)
        {
            var list = OnTab<CodedObjectAuditPage, CodedObjectAuditPageModel>("PageNames_Audit");
            if (filter != null)
            {
                head.Forms.Answers.Enqueue(filter);
                Run(() => list.OpenFilterMenu.Execute(null));
            }
            AuditListItemVM item = null;
            Until(() => (item = list.AuditData.ToList().FirstOrDefault(a => a.Id == id)) != null);
            Run(() => item.OpenAudit.Execute(null));
            var audit = Pushed<AuditPageModel>(list);
            Until(() => audit.Groups.Count > 0);
            return audit;
        }

        AuditPointPageModel OpenPoint(long point, string group = "Exits")
        {
            var audit = OpenAudit(581);
            var g = audit.Groups.First(x => x.Name.EndsWith(group));
            Run(() => g.OpenGroup.Execute(g));
            var page = Pushed<AuditGroupPageModel>(audit);
            Until(() => page.Group != null);
            var p = page.Group.Points.First(x => x.Id == point);
            Run(() => p.OpenPoint.Execute(p));
            return Pushed<AuditPointPageModel>(page);
        }

        [Fact]
        public void TheAuditTabListsTheObjectsAuditsOfTheChosenStatus()
        {
            var list = OnTab<CodedObjectAuditPage, CodedObjectAuditPageModel>("PageNames_Audit");
            Until(() => list.AuditData.Count > 0);
            var audit = list.AuditData.Single();
            Assert.Equal((581L, "Fire safety audit", "Safety", "Office A"), (audit.Id, audit.Name, audit.ServiceAreas, audit.CodedObjectName));

            head.Forms.Answers.Enqueue("Finished");
            Run(() => list.OpenFilterMenu.Execute(null));
            Until(() => list.ActiveFilter == TaskStatus.Finished && list.LoadedAndNoAuditsFound);
            Assert.Empty(list.AuditData);
        }

        [Fact]
        public void CreatingAnAuditStoresADraftThatTheListShows()
        {
            var list = OnTab<CodedObjectAuditPage, CodedObjectAuditPageModel>("PageNames_Audit");
            head.Forms.Answers.Enqueue("Yes");
            Run(() => list.ShowCreateActions.Execute(list.CodedObject));
            var create = Pushed<CreatePageModel>(list);
            Until(() => create.AuditTemplates.Count > 0 && create.ServiceAreas.Count > 0);
            Run(() =>
            {
                create.SelectedAuditTemplate = create.AuditTemplates[0];
                create.OnServiceAreaSelected(create.ServiceAreas[0]);
                create.Save.Execute(null);
            });

            Assert.Same(list, Top<CodedObjectAuditPage, CodedObjectAuditPageModel>());
            var draft = Api.GetAudits(102, Harbour, TaskStatus.Draft).Result.Last();
            Assert.Equal(("Fire safety audit", "Anna Virtanen", "Safety"), (draft.Name, draft.Auditor, draft.ServiceAreas.Single()));
            head.Forms.Answers.Enqueue("Drafts");
            Run(() => list.OpenFilterMenu.Execute(null));
            Until(() => list.AuditData.ToList().Any(a => a.Id == draft.Id));
        }

        [Fact]
        public void AnAuditIsStartedNotedOpenedByGroupAndFinished()
        {
            var audit = OpenAudit(595, "Drafts");
            Assert.False(audit.Groups.Single().IsEnabled);

            head.Forms.Answers.Enqueue("Yes");
            Run(() => audit.OpenChangeStatusMenu.Execute(null));
            Until(() => audit.Audit.Status == TaskStatus.InProgress && audit.IsEnabled);
            Assert.Equal(TaskStatus.InProgress, Api.GetAuditData(595, Harbour).Result.Status);

            Run(() => audit.StartSettingNote.Execute(null));
            Run(() => { audit.NewNote = "Keys at the lobby"; audit.SetNote.Execute(null); });
            Until(() => audit.Note == "Keys at the lobby" && head.Forms.TopPage.BindingContext == audit);
            Assert.Equal("Keys at the lobby", Api.GetAuditData(595, Harbour).Result.Note);

            var group = audit.Groups.Single();
            Run(() => group.OpenGroup.Execute(group));
            var page = Pushed<AuditGroupPageModel>(audit);
            Until(() => page.Group != null);
            Assert.Equal("1.1 Emergency exits are clear", page.Group.Points.Single().Name);
            Run(() => page.CoreMethods.PopPageModel());

            head.Forms.Answers.Enqueue("Yes");
            Run(() => audit.OpenChangeStatusMenu.Execute(null));
            Until(() => audit.Audit.Status == TaskStatus.Finished && !audit.IsFabVisible);
            Assert.Equal(TaskStatus.Finished, Api.GetAuditData(595, Harbour).Result.Status);
        }

        [Fact]
        public void AnsweringAPointStoresTheAnswerDeficiencyNoteAndUse()
        {
            var point = OpenPoint(590, "Extinguishers");
            var partly = point.AuditPoint.Options.Single(o => o.Name == "Partly");
            Run(() => point.ChooseAnswerCommand.Execute(partly));
            Run(() => point.HasSeriousDeficiencyToggled.Execute(null));
            Run(() => point.StartSettingNote.Execute(null));
            Run(() => { point.NewNote = "Two are overdue"; point.SetNote.Execute(null); });
            Until(() => head.Forms.TopPage.BindingContext == point);

            var stored = Api.GetAuditData(581, Harbour).Result.Groups.SelectMany(g => g.Points).Single(p => p.Id == 590);
            Assert.Equal((592L, true, "Two are overdue"), (stored.SelectedOptionId, stored.HasSeriousDeficiency, stored.Note));

            Run(() => point.IsNotInUseToggled.Execute(null));
            Until(() => !Api.GetAuditData(581, Harbour).Result.Groups.SelectMany(g => g.Points).Single(p => p.Id == 590).IsInUse);
        }
        System.Collections.Generic.List<DocumentFileVM> Files(AuditPointPageModel point) =>
            head.Forms.Loop.Invoke(() => point.Images.DocumentFiles.Where(f => f.FileName != "placeholder_image").ToList());

        [Fact]
        public void APictureIsAddedFromTheGalleryViewedFullAndDeleted()
        {
            var png = Path.Combine(Path.GetTempPath(), "caltevia-point-" + Guid.NewGuid() + ".png");
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            Environment.SetEnvironmentVariable("CALTEVIA_MEDIA_FILE", png);
            try
            {
                var point = OpenPoint(583);
                head.Forms.Answers.Enqueue("Gallery");
                Run(() => point.Images.AddDocumentFileCommand.Execute(null));
                Until(() => Files(point).Count == 1);
                var file = Files(point)[0];
                Assert.Equal(file.FileId, Api.GetAuditPointPictures(583, Harbour).Result.Single().FileId);
                Assert.True(point.AuditPoint.HasPicture);

                Run(() => file.ThumbnailTappedCommand.Execute(null));
                var viewer = Pushed<ImageViewerPageModel>(point);
                Assert.Equal(Api.GetAuditPointPictureData(Harbour, 583, file.FileId).Result.Data, viewer.ImageSource);
                Run(() => viewer.CoreMethods.PopPageModel());

                head.Forms.Answers.Enqueue("Remove");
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
            head.Forms.Answers.Enqueue("Copy audit point");
            Run(() => point.CreateActionsheet.Execute(null));
            var copy = Pushed<AuditPointPageModel>(point);
            Assert.NotEqual(586, copy.AuditPoint.Id);
            var exits = Api.GetAuditData(581, Harbour).Result.Groups.First().Points.Select(p => p.Id).ToList();
            Assert.Equal(exits.IndexOf(586) + 1, exits.IndexOf(copy.AuditPoint.Id));

            head.Forms.Answers.Enqueue("Long-term planning action");
            Run(() => copy.CreateActionsheet.Execute(null));
            var create = Pushed<CreateKPPActionPageModel>(copy);
            Fill(create, "Replace stair B sign");
            Until(() => head.Forms.TopPage.BindingContext == copy && copy.Tasks.Any(t => t.Description == "Replace stair B sign"));
        }

        void Fill(CreateKPPActionPageModel create, string name)
        {
            Until(() => create.Settings != null);
            head.Forms.Answers.Enqueue((DateTime.Now.Year + 1).ToString());
            Run(() => create.SelectScheduledYear.Execute(null));
            Until(() => create.ScheduledYear != null);
            Run(() =>
            {
                create.Name = name;
                create.CostEstimate = "1200";
                create.SelectedClass = create.Settings.Classes[0];
                create.Save.Execute(null);
            });
        }

        [Fact]
        public void TheLtpTabListsTheObjectsActions()
        {
            var ltp = OnTab<CodedObjectLTPPage, CodedObjectLTPPageModel>("PageNames_LTP");
            Until(() => ltp.LoadedAndProceduresFound);
            var roof = ltp.ProjectsAndActions.Single(a => a.Id == 561);
            Assert.Equal(("Office A", Harbour), (roof.CodedObjectName, roof.CustomerId));
            Assert.Contains("Roof renewal", roof.FullTitle);
            Assert.DoesNotContain(ltp.ProjectsAndActions, a => a.Id == 571);
        }

        [Fact]
        public void AnActionCreatedFromTheLtpTabIsStoredAndListed()
        {
            var ltp = OnTab<CodedObjectLTPPage, CodedObjectLTPPageModel>("PageNames_LTP");
            head.Forms.Answers.Enqueue("Yes");
            Run(() => ltp.ShowCreateActions.Execute(ltp.CodedObject));
            Fill(Pushed<CreateKPPActionPageModel>(ltp), "Repaint the lobby");

            var stored = Api.GetActions(102, Harbour).Result.Actions.Single(a => a.Name == "Repaint the lobby");
            Assert.Equal(1200m, stored.CostEstimate);
            Until(() => head.Forms.TopPage.BindingContext == ltp && ltp.ProjectsAndActions.Any(a => a.Id == stored.Id));
        }

        [Fact]
        public void TheApproverApprovesWithAComment()
        {
            var ltp = OnTab<CodedObjectLTPPage, CodedObjectLTPPageModel>("PageNames_LTP");
            Until(() => ltp.ProjectsAndActions.Any(a => a.Id == 561));
            Run(() => ltp.ProjectsAndActions.Single(a => a.Id == 561).Tapped());
            var action = Pushed<LongTermPlanningActionPageModel>(ltp);
            Until(() => action.CanApprove && action.Documents.Count == 1);
            Assert.Contains("Roof renewal", action.Title);

            Run(() => action.Approve.Execute(null));
            Until(() => head.Forms.TopPage.BindingContext == action && head.Forms.TopPage is AddCommentPopup);
            Assert.Equal("Approve", action.SelectedActionText);
            Run(() => { action.ActionComment = "Within budget"; action.SaveAction.Execute(null); });
            Until(() => action.NeededAction == NeededActionState.NoActionsNeeded && !action.IsBusy);
            var anna = Api.GetActionParticipants(561, Harbour).Result.Participants.Single(p => p.Role == ActionParticipantRole.Approver);
            Assert.Equal((ActionAnswerType.Approved, "Within budget"), (anna.Answer, anna.Reason));
        }
    }
}
