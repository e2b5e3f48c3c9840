/*
 * Works service requests, maintenance notes and maintenance tasks through the app as a user would.
 * Tasks signs in, finds an object by name among the favourite portfolios and taps it to reach its
 * task list. Open and OpenRequest then tap a task by id. Each test acts through page-model
 * commands on the main loop, then checks what the pages show and what the app's own GMApiClient
 * reads back from the server. Pickers and action sheets take their answer from head.Forms.Answers,
 * which must be queued before the command that asks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Akavache;
using Caltevia.Manager.Mobile.Features.ImageViewer;
using Caltevia.Manager.Mobile.Forms.Controls.GenericClassification;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Forms.Features.MaintenanceTask;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.ServiceRequest;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;
using Note = Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Tests
{
    /// <summary>
    /// Jobs 14-20 and 36: service requests, maintenance notes and maintenance tasks, opened from an
    /// object's task list as a user does, against the stand-in server.
    /// </summary>
    public class TaskJobsTests : AppTestBase
    {
        /// <summary>
        /// Customer id that the direct API reads in these tests are scoped to.
        /// </summary>
        static readonly Guid Harbour = Guid.Parse("c1000000-0000-4000-8000-000000000001");

        public TaskJobsTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Resolved from the container on every use, so it is the client of the app started in the
        /// current test.
        /// </summary>
        GMApiClient Api => FreshIOC.Container.Resolve<GMApiClient>();

        /// <summary>
        /// Waits until a page of type T is on top, or fails on the timeout.
        /// </summary>
        void Shows<T>() where T : Page => head.Forms.WaitForPage<T>(Wait);

        /// <summary>
        /// Signs in as anna and opens the named object's task list; Harbour Centre by default.
        /// </summary>
        CodedObjectTasksPageModel Tasks(string objectName = "Harbour Centre") => Tasks(SignedIn(), objectName);

        CodedObjectTasksPageModel Tasks(FavoritePortfoliosPageModel home, string objectName)
        {
            CodedObjectVM item = null;
            // Searches every portfolio's facilities and buildings, and their children, for the
            // first object with this name; each object comes after its own children. It reads
            // again on the main loop until the list has loaded it.
            Until(() => (item = head.Forms.Loop.Invoke(() => home.Portfolios.Cast<PortfolioVM>().SelectMany(p => p.FacilitiesAndBuildings.SelectMany(o => o.Children.Append(o))).FirstOrDefault(o => o.Name == objectName))) != null);
            // Tapping the object, as a user does, pushes its task page.
            Run(() => item.Tapped());
            var tasks = Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
            // Waits for the tasks to load, so callers can tap one straight away.
            Until(() => tasks.Tasks.Count > 0);
            return tasks;
        }

        TModel Open<TPage, TModel>(CodedObjectTasksPageModel tasks, long id) where TPage : Page
        {
            // First throws if no listed task has this id, which fails the test at once.
            Run(() => tasks.Tasks.First(t => t.Id == id).Tapped());
            return Top<TPage, TModel>();
        }

        ServiceRequestPageModel OpenRequest(CodedObjectTasksPageModel tasks, long id)
        {
            var page = Open<ServiceRequestPage, ServiceRequestPageModel>(tasks, id);
            // Waits for a loaded request with no refresh running before tests read it.
            Until(() => page.ServiceRequest != null && !page.IsRefreshing);
            return page;
        }

        [Fact]
        public void EditingAServiceRequestsClassificationSavesItOnTheServer()
        {
            var page = OpenRequest(Tasks(), 501);
            // The classification names before any edit.
            Assert.Equal(("Plumbing", "Urgent", "Fault"), (page.ServiceRequest.ServiceArea, page.ServiceRequest.Urgency, page.ServiceRequest.AdviceTypeName));

            // Urgencies[0] and ServiceAreas[1] are expected to be Normal and Electrical, as the
            // read-back below shows.
            Run(() => { page.SelectedUrgency = page.Urgencies[0]; page.SelectedServiceArea = page.ServiceAreas[1]; page.Save.Execute(null); });
            Until(() => !page.IsBusy);

            // Read from the server, not from the page, to show that the save reached it.
            var saved = Api.GetServiceRequest(501, Harbour).Result;
            Assert.Equal(("Electrical", "Normal", "Fault"), (saved.ServiceArea.Name, saved.Urgency.Name, saved.AdviceType.Name));
        }

        [Fact]
        public void ServiceRequestStateChangesThroughThePopupStayAfterAReload()
        {
            var tasks = Tasks();
            var page = OpenRequest(tasks, 511);
            // From the request's current state, ids 0 and 2 are offered; picking 0 leads to New,
            // as the wait after it shows.
            ChangeState(page, 0, new[] { 0L, 2L }, "Reopened");
            Until(() => page.Task.Status == TaskStatus.New && !page.IsBusy);
            // Once the request is New, ids 1 and 2 are offered, and 1 leads to InProgress.
            ChangeState(page, 1, new[] { 1L, 2L }, "Started again");
            Until(() => page.Task.Status == TaskStatus.InProgress && !page.IsBusy);
            // Each change carries a comment, counted on the task.
            Assert.Equal(2, page.Task.Comments);
            // Finishing leaves the page; the reloaded list shows it finished.
            ChangeState(page, 2, new[] { 0L, 2L }, "Bulb changed");
            // Id 2 finishes the request, and the app goes back to the task list.
            Shows<CodedObjectTasksPage>();
            // The list is refreshed, so the new status is read from the server.
            Run(() => tasks.Refresh.Execute(null));
            Until(() => tasks.Tasks.Any(t => t.Id == 511 && t.Status == TaskStatus.Finished));
            // Comments come newest first, so the three changes are read in reverse order.
            Assert.Equal(new[] { "Bulb changed", "Started again", "Reopened" }, OpenRequest(tasks, 511).ServiceRequest.Comments.Take(3).Select(c => c.CommentText));
        }

        [Fact]
        public void ACommentAddedThroughItsPopupShowsFirst()
        {
            var page = OpenRequest(Tasks(), 501);
            Run(() => page.StartAddingNewComment.Execute(null));
            Shows<AddCommentPage>();
            // With no comment text yet, the add command is disabled.
            Assert.False(page.AddNewComment.CanExecute(null));
            Run(() => { page.NewComment = "Plumber booked for Monday"; page.CommentVisibleToAuthor = true; page.AddNewComment.Execute(null); });

            // The page's list puts the new comment first.
            Until(() => page.ServiceRequest.Comments.First().CommentText == "Plumber booked for Monday");
            // On the server, the newest comment by WrittenAt must be the one just added, with the
            // signed-in user as author.
            var held = Api.GetServiceRequest(501, Harbour).Result.Comments.OrderByDescending(c => c.WrittenAt).First();
            Assert.Equal(("Plumber booked for Monday", "Anna Virtanen"), (held.Text, held.Author));
        }

        [Fact]
        public void AServiceRequestCreatedWithAPhotoShowsInTheObjectsTasks()
        {
            // A unique file name, so runs never share the file.
            var png = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // Writes the bytes of the embedded base64 text into the file.
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            // AddDocumentFileCommand below is expected to take its file from this variable; the
            // finally block clears it so later tests don't pick it up.
            Environment.SetEnvironmentVariable("CALTEVIA_MEDIA_FILE", png);
            try
            {
                var tasks = Tasks();
                // No answer is queued here, unlike the note tests, and the service-request create
                // page opens.
                Run(() => tasks.ShowCreateActions.Execute(tasks.CodedObject));
                var create = Top<CreatePage, CreatePageModel>();
                // Waits for the settings and the customer name to load before filling in the form.
                Until(() => create.SettingsAvailable && create.CustomerName != null);
                Run(() => create.Images.AddDocumentFileCommand.Execute(null));
                // DocumentData set means the file has been read in.
                Until(() => create.Images.DocumentFiles.Any(f => f.DocumentData != null));
                // ServiceAreas[2] is expected to be Cleaning, as the listed task shows.
                Run(() => { create.ServiceRequestText = "Door handle is loose"; create.SelectedServiceArea = create.ServiceAreas[2]; create.Save.Execute(null); });

                Shows<CodedObjectTasksPage>();
                var made = Listed(tasks, "Door handle is loose");
                Assert.Equal((TaskType.ServiceRequest, TaskStatus.New, "Cleaning"), (made.Type, made.Status, made.ServiceArea));
                var page = OpenRequest(tasks, made.Id);
                // The request carries exactly the one attached file.
                Assert.Single(page.ServiceRequest.Images.DocumentFiles);
            }
            finally
            {
                // Runs even if an assertion failed, so neither the variable nor the file outlives
                // the test.
                Environment.SetEnvironmentVariable("CALTEVIA_MEDIA_FILE", null);
                File.Delete(png);
            }
        }

        [Fact]
        public void MaintenanceNotesCreatedWithAClassificationShowInTheObjectsTasks()
        {
            var tasks = Tasks();
            // The second note's settings come from the cache.
            foreach (var description in new[] { "Broken window in the stairwell", "Door closer leaks oil" })
            {
                // The menu's answer is the translated label, so it is looked up through the app's
                // translations.
                head.Forms.Answers.Enqueue(head.App.Translations.GetText("CreateNewMenu_MaintenanceNote"));
                Run(() => tasks.ShowCreateActions.Execute(tasks.CodedObject));
                var create = Top<Note.CreatePage, Note.CreatePageModel>();
                // Two service areas, ServiceAreas[0] being Plumbing, as the listed note shows.
                Until(() => create.SettingsAvailable && create.ServiceAreas.Count == 2);
                // The Cause field the page shows, picked as its picker does.
                SingleSelection field = null;
                // Searches the top page's element tree on the main loop until the page has built
                // the SingleSelection control.
                Until(() => (field = head.Forms.Loop.Invoke(() => Within(head.Forms.TopPage).OfType<SingleSelection>().FirstOrDefault())) != null);
                // The control's binding context is the picker's page model, so setting it picks a
                // value as the picker would.
                var cause = (SingleSelectionPageModel)field.BindingContext;
                Run(() =>
                {
                    cause.SelectedClassification = cause.AvailableClassifications.Single(c => c.Name == "Damage");
                    create.Description = description;
                    create.SelectedServiceArea = create.ServiceAreas[0];
                    create.Save.Execute(null);
                });

                Shows<CodedObjectTasksPage>();
                var made = Listed(tasks, description);
                Assert.Equal((TaskType.MaintenanceNote, "Plumbing"), (made.Type, made.ServiceArea));
                var held = Api.GetMaintenanceNote(made.Id, Harbour).Result;
                // The note holds exactly one classification, the cause picked above.
                Assert.Equal(("Cause", "Damage"), (held.Classifications.Single().DisplayName, held.Classifications.Single().DisplayValue));
            }
        }

        /// <summary>
        /// Yields the element first, then every descendant depth-first over the logical children.
        /// </summary>
        static IEnumerable<Element> Within(Element element) => ((IElementController)element).LogicalChildren.SelectMany(Within).Prepend(element);

        [Fact]
        public void FinishingAMaintenanceNoteWithACommentClosesIt()
        {
            var tasks = Tasks();
            var page = Open<Note.MaintenanceNotePage, Note.MaintenanceNotePageModel>(tasks, 531);
            // Waits for the note to load and for no refresh to be running.
            Until(() => page.Note != null && !page.IsRefreshing);
            Assert.Equal(("Ventilation", "Bearing probably worn out"), (page.Note.ServiceArea.Name, page.Note.LastComment));
            Assert.True(page.StateChangeAllowed);

            Run(() => page.StartChangeStateAction.Execute(null));
            Shows<Note.ChangeStatePopup>();
            // Accepting needs a comment first.
            Assert.False(page.AcceptStateChange.CanExecute(null));
            Run(() => { page.StateChangeComment = "New bearing fitted"; page.AcceptStateChange.Execute(null); });

            // Finishing the note closes its page.
            Shows<CodedObjectTasksPage>();
            Run(() => tasks.Refresh.Execute(null));
            Until(() => tasks.Tasks.Any(t => t.Id == 531 && t.Status == TaskStatus.Finished));
            // The note's last comment on the server is the one given with the state change.
            Assert.Equal("New bearing fitted", Api.GetMaintenanceNote(531, Harbour).Result.LastComment);
        }

        [Fact]
        public void WorkingAMaintenanceTaskStartsItMarksItsJobAndFinishesIt()
        {
            // Listed under Warehouse B, the task of two buildings works Warehouse B's job.
            var page = Open<MaintenanceTaskPage, MaintenanceTaskPageModel>(Tasks("Warehouse B"), 553);
            // Waits for the job list to load.
            Until(() => page.HasTaskItems);
            // Only Warehouse B's job is listed, though the task covers two buildings.
            Assert.Equal(new[] { "Warehouse B" }, page.TaskItems.Select(i => i.Name));

            // Marking jobs leaves the task New: it starts afterwards, and with every job done it still finishes.
            Run(() => page.TaskItems[0].SetDone.Execute(null));
            // The first tap marks the job done.
            Until(() => page.AllFinished && !page.IsBusy);
            // A second tap on the same job unmarks it.
            Run(() => page.TaskItems[0].SetDone.Execute(null));
            Until(() => !page.TaskItems[0].Finished && !page.IsBusy);
            Run(() => page.TaskItems[0].SetDone.Execute(null));
            Until(() => page.AllFinished && !page.IsBusy);
            Run(() => page.OpenCheckJobsMenu.Execute(null)); // the sheet's first choice: start
            Until(() => page.Task.Status == TaskStatus.InProgress && !page.IsBusy);
            // The next sheet's answer is the translated mark-as-ready label.
            head.Forms.Answers.Enqueue(head.App.Translations.GetText("MaintenanceTaskPage_ChangeStatus_MarkAsReady"));
            Run(() => page.OpenCheckJobsMenu.Execute(null));
            // Polls the server, not the page, until the task's single object reports its job
            // finished.
            Until(() => Api.GetMaintenanceTask(553, Harbour, 103).Result.Objects.Single().Finished && !page.IsBusy);

            // Office A's job is still open, so the task stays in progress and is finished from Office A.
            Run(() => head.Forms.TopPage.Navigation.PopAsync());
            Shows<CodedObjectTasksPage>();
            Run(() => head.Forms.TopPage.Navigation.PopAsync());
            var home = Top<FavoritePortfoliosPage, FavoritePortfoliosPageModel>();
            page = Open<MaintenanceTaskPage, MaintenanceTaskPageModel>(Tasks(home, "Office A"), 553);
            Until(() => page.HasTaskItems && !page.IsBusy);
            // The task is still in progress, and Office A's job is listed unfinished.
            Assert.Equal((TaskStatus.InProgress, "Office A", false), (page.Task.Status, page.TaskItems.Single().Name, page.TaskItems[0].Finished));
            Run(() => page.TaskItems[0].SetDone.Execute(null));
            Until(() => page.AllFinished && !page.IsBusy);
            head.Forms.Answers.Enqueue(head.App.Translations.GetText("MaintenanceTaskPage_ChangeStatus_MarkAsReady"));
            Run(() => page.OpenCheckJobsMenu.Execute(null));
            // With both buildings' jobs done, marking ready finishes the task.
            Until(() => page.Task.Status == TaskStatus.Finished && page.AllFinished);
        }

        [Fact]
        public void AServiceRequestsAttachedImageOpensFullScreen()
        {
            var page = OpenRequest(Tasks(), 501);
            // Request 501 is expected to have exactly one attached file.
            var image = page.ServiceRequest.Images.DocumentFiles.Single();
            Run(() => image.ThumbnailTappedCommand.Execute(null));

            var viewer = Top<ImageViewerPage, ImageViewerPageModel>();
            Assert.Equal("tap.png", viewer.Description);
            // The viewer's source equals what the API returns for the same file.
            Assert.Equal(Api.GetServiceRequestDocumentFile(501, 504, 505, Harbour).Result, viewer.ImageSource);
            // The title changes once the viewer page itself is on top.
            Until(() => head.Forms.TopPage.Title == "tap.png");
            Assert.IsType<Image>(((ContentPage)head.Forms.TopPage).Content);
        }

        [Fact]
        public void ServiceRequestCreateSendsNothingWithoutTheTextAndTheRequiredServiceArea()
        {
            var tasks = Tasks();
            Run(() => tasks.ShowCreateActions.Execute(tasks.CodedObject));
            var create = Top<CreatePage, CreatePageModel>();
            Until(() => create.SettingsAvailable && create.CustomerName != null);
            // The create page requires a service area.
            Assert.True(create.ServiceAreaRequired);
            // Three saves, each missing something: first everything, then a service area, then a
            // usable email, which is given as a blank.
            Run(() => create.Save.Execute(null));
            Run(() => { create.ServiceRequestText = "No area given"; create.Save.Execute(null); });
            Run(() => { create.SelectedServiceArea = create.ServiceAreas[0]; create.CustomerEmail = " "; create.Save.Execute(null); });

            // Gives any save time to run before the checks.
            head.Forms.WaitUntilIdle(TimeSpan.FromMilliseconds(300));
            // The create page is still on top, so none of the saves left it.
            Assert.Same(create, head.Forms.TopPage.BindingContext);
            // The server lists no task with the text that was typed in.
            Assert.DoesNotContain(Api.GetObjectTasks(default, new[] { 101L }, Harbour).Result.Tasks, t => t.Description == "No area given");
        }

        [Fact]
        public void ANoteOnAFacilityWhereNotesAreForBuildingsGoesOnTheChosenBuilding()
        {
            var tasks = Tasks("Valley School");
            head.Forms.Answers.Enqueue(head.App.Translations.GetText("CreateNewMenu_MaintenanceNote"));
            Run(() => tasks.ShowCreateActions.Execute(tasks.CodedObject));
            var create = Top<Note.CreatePage, Note.CreatePageModel>();
            // Valley School has one building to choose from.
            Until(() => create.SettingsAvailable && create.Buildings.Count == 1);
            // A note here has to go on a building.
            Assert.True(create.MustSelectBuilding);

            Run(() => { create.SelectedBuilding = create.Buildings[0]; create.BuildingSelectionComplete.Execute(null); });
            // The service areas come only once the building has been chosen.
            Until(() => create.ServiceAreas.Count == 1 && !create.IsBusy);
            Run(() => { create.Description = "Fence gate hinge broken"; create.Save.Execute(null); });

            Shows<CodedObjectTasksPage>();
            Run(() => tasks.Refresh.Execute(null));
            // The note's CodedObjectId is the building's, 302, not the facility's.
            Assert.Equal(302, Listed(tasks, "Fence gate hinge broken").CodedObjectId);
        }

        CodedObjectTaskVM Listed(CodedObjectTasksPageModel tasks, string description)
        {
            // Waits for a task with this description, then returns the first match.
            Until(() => tasks.Tasks.Any(t => t.Description == description));
            return tasks.Tasks.First(t => t.Description == description);
        }

        /// <summary>Through the state popup: the states offered, then the one picked, with a comment.</summary>
        void ChangeState(ServiceRequestPageModel page, long state, long[] offered, string comment)
        {
            Run(() => page.OpenStatusChangeMenu.Execute(null));
            Shows<ChangeStatePopup>();
            // The offered state ids must match exactly and in order.
            Assert.Equal(offered, page.AvailableStatus.Select(s => s.Id));
            // The state, the comment and the accept all go in one main-loop call, so the accept
            // sees both values.
            Run(() => { page.SelectedStatus = page.AvailableStatus.First(s => s.Id == state); page.StateChangeComment = comment; page.AcceptStateChange.Execute(null); });
        }
    }
}
