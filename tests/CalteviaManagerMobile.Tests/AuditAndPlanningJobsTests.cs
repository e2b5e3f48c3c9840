using System;
using System.IO;
using System.Linq;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Host;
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
    }
}
