/*
 * End-to-end tests that drive the app through its Android head the way a user would: they sign in,
 * tap objects on the favourites page and switch the object's tabs. They then compare what the page
 * models hold with what the API client fetches from the server. Most tests use the shared server
 * fixture. Tests that must watch or disturb traffic sign in against OwnServer, an in-process
 * ASP.NET Core app whose middleware records usage-log bodies and can fail or hold meter-reading
 * posts. Going offline is done by switching the Essentials network access through reflection, then
 * waiting for the app's connection status to follow. Each user action goes through Run, and each
 * expected state is polled with Until or Top.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Forms.Features.EditFavorites;
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Forms.Features.Notifications;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.OwnTasks;
using Caltevia.Manager.Mobile.Forms.Features.Portfolio;
using Caltevia.Manager.Mobile.Forms.Features.Settings;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Host;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Services.Login;
using FreshMvvm;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace Caltevia.Manager.Mobile.Tests
{
    /// <summary>Jobs 5-10, 12, 13, 21, 31-35, 37, 38, driven from the favourites page as a user would.</summary>
    public class ObjectAndSettingsJobsTests : AppTestBase, IClassFixture<ObjectAndSettingsJobsTests.OwnServer>
    {
        /// <summary>
        /// The stand-in server on the seed data; it records the usage logs posted, and a meter
        /// reading posted fails while ReadingsFail is set and waits for ReadingsHeld while it is.
        /// </summary>
        public sealed class OwnServer : IAsyncLifetime
        {
            /// <summary>
            /// Null until InitializeAsync has run; tests take its first URL to point a fresh head
            /// at this server.
            /// </summary>
            public WebApplication App;
            /// <summary>
            /// One entry per usage-log request, holding its raw body in arrival order. The
            /// middleware adds to it under a lock on the list itself.
            /// </summary>
            public readonly List<string> UsageLogs = new List<string>();
            /// <summary>
            /// Volatile because tests set it from the test thread while request threads read it.
            /// Tests reset it in finally blocks because the class fixture, and so this flag,
            /// outlives each test.
            /// </summary>
            public volatile bool ReadingsFail;
            /// <summary>
            /// While non-null, each reading post waits on its Task before going on to the endpoint.
            /// Tests complete it to release a held request.
            /// </summary>
            public volatile TaskCompletionSource<bool> ReadingsHeld;
            /// <summary>
            /// Raised with Interlocked on every reading post, whether it then fails, waits or
            /// passes. Tests take a snapshot and wait for it to rise, which shows that a replay has
            /// started posting.
            /// </summary>
            public int ReadingPosts;

            /// <summary>
            /// Builds the seed server, puts one middleware ahead of the rest of the pipeline and
            /// starts it. The middleware only observes or blocks requests and otherwise passes them
            /// on through next.
            /// </summary>
            public async Task InitializeAsync()
            {
                // Port 0 lets the OS pick a free port, so the real address is only known from
                // App.Urls after StartAsync.
                App = StubServer.ServerHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
                App.Use(async (ctx, next) =>
                {
                    // Matched by path suffix alone, so a request of any method ending in
                    // /usage-logs is recorded.
                    if (ctx.Request.Path.Value.EndsWith("/usage-logs"))
                    {
                        // Buffering lets the body be read here and again by the endpoint.
                        // leaveOpen stops the reader from closing the stream, and rewinding to 0
                        // hands the endpoint the whole body.
                        ctx.Request.EnableBuffering();
                        var body = await new StreamReader(ctx.Request.Body, leaveOpen: true).ReadToEndAsync();
                        ctx.Request.Body.Position = 0;
                        lock (UsageLogs) UsageLogs.Add(body);
                    }
                    // The count comes before the fail and hold checks, so refused and held
                    // attempts are counted too.
                    if (ctx.Request.Method == "POST" && ctx.Request.Path.Value.EndsWith("/readings"))
                    {
                        Interlocked.Increment(ref ReadingPosts);
                        if (ReadingsFail)
                        {
                            // Returning without calling next short-circuits the request. The
                            // reading is never stored and the app sees a 503.
                            ctx.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                            return;
                        }
                        // The pattern reads the volatile field once. A held post stalls here until
                        // the test completes the source, then carries on to the endpoint and is
                        // stored.
                        if (ReadingsHeld is { } held)
                            await held.Task;
                    }
                    await next();
                });
                await App.StartAsync();
            }

            /// <summary>
            /// Stops the server and releases its port after every test in the class has run.
            /// </summary>
            public Task DisposeAsync() => App.DisposeAsync().AsTask();
        }

        /// <summary>
        /// Collects the head's output when SignedInAt creates the head. Tests search it for "toast:
        /// " and "alert: " lines.
        /// </summary>
        readonly StringWriter log = new StringWriter();
        readonly OwnServer own;

        public ObjectAndSettingsJobsTests(ServerFixture server, OwnServer own) : base(server) => this.own = own;

        /// <summary>
        /// Reads the writer under a lock on it, returning everything written so far.
        /// </summary>
        string Log { get { lock (log) return log.ToString(); } }

        /// <summary>
        /// Resolved from the container the app fills, so the tests' checks reach the server through
        /// the client the app itself uses.
        /// </summary>
        static GMApiClient Api => FreshIOC.Container.Resolve<GMApiClient>();

        /// <summary>
        /// Looks through every portfolio's facilities and buildings, each listed after its own
        /// children, and returns the first with exactly this name. First throws when no object
        /// matches, which fails the test.
        /// </summary>
        static CodedObjectVM Object(FavoritePortfoliosPageModel home, string name) => home.Portfolios.Cast<PortfolioVM>()
            .SelectMany(p => p.FacilitiesAndBuildings.SelectMany(o => o.Children.Append(o))).First(o => o.Name == name);

        /// <summary>
        /// Signs in afresh, taps the object and waits until its tasks page has finished loading.
        /// </summary>
        CodedObjectTasksPageModel OpenObject(string name)
        {
            var home = SignedIn();
            Run(() => Object(home, name).Tapped());
            var tasks = Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
            Until(() => tasks.LoadingComplete);
            return tasks;
        }

        /// <summary>
        /// Looked up by name on whatever page is on top when called, so it must run while an object
        /// page is showing.
        /// </summary>
        TabButton Button(string name) => head.Forms.TopPage.FindByName<CodedObjectNavigationPanel>("codedObjectNavigation").FindByName<TabButton>(name);

        /// <summary>
        /// SendClicked through IButtonController raises the button's Clicked as a real tap would.
        /// </summary>
        void Tab(string name) => Run(() => ((IButtonController)Button(name)).SendClicked());

        /// <summary>
        /// Pops the top page and waits for the favourites page. It works only where the object view
        /// was pushed straight onto the favourites page, which holds because tab switches replace
        /// the view.
        /// </summary>
        void Back()
        {
            Run(() => head.Forms.TopPage.Navigation.PopAsync());
            head.Forms.WaitForPage<FavoritePortfoliosPage>(Wait);
        }

        /// <summary>
        /// Opens an object and leaves it again without waiting for its tasks to load. The tests use
        /// it to make the app record a visit and to make the favourites page appear again.
        /// </summary>
        void Visit(FavoritePortfoliosPageModel home, string name)
        {
            Run(() => Object(home, name).Tapped());
            Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
            Back();
        }

        /// <summary>
        /// Type names of the navigation stack, with the root page first.
        /// </summary>
        string[] Stack() => head.Forms.TopPage.Navigation.NavigationStack.Select(p => p.GetType().Name).ToArray();

        /// <summary>
        /// Signs in on a new head whose only and current backend is the given URL, so OwnServer or
        /// the shared server can be picked per test.
        /// </summary>
        FavoritePortfoliosPageModel SignedInAt(string url)
        {
            // The address string joins the root URL and its /api/v1 path with a comma.
            var address = new BackendAddress($"{url},{url}/api/v1", "own");
            // The addresses are stored before the head starts, so the login page finds them. Wait
            // blocks because the tests are synchronous.
            addresses.SetAddresses(new[] { address }).Wait();
            addresses.SetCurrent(address).Wait();
            // A new temp folder for each call keeps this head's stored data apart from other
            // heads'.
            head = new AndroidHead(log, Path.Combine(Path.GetTempPath(), "caltevia-jobs-" + Guid.NewGuid()));
            head.Start();
            var login = (LoginPageModel)head.Forms.WaitForPage<LoginPage>(Wait).BindingContext;
            // Waits until the login page has taken up an address before signing in.
            Until(() => login.SelectedAddress != null);
            return LogIn(login, "anna", "anna-pass");
        }

        [Fact]
        public void AnObjectOpensOnItsTasks_AndTheTabsSwitchItsViews_GraphsWithItsSummaries()
        {
            var tasks = OpenObject("Harbour Centre");
            Tab("tabEnergy");
            // Assert.Same checks reference identity: the energy view is given the very object
            // instance the tasks view had.
            Assert.Same(tasks.CodedObject, Top<CodedObjectEnergyPage, CodedObjectEnergyPageModel>().CodedObject);
            Tab("tabGraphs");
            // Each tab switch replaces the current object view instead of pushing a new one, which
            // the stack check below depends on.
            var graphs = Top<CodedObjectGraphPage, CodedObjectGraphPageModel>();
            // Harbour allows service requests, maintenance plans and long-term planning: a chart each.
            Until(() => graphs.Requests.Count == 3 && graphs.Tasks.Count == 3 && graphs.LongTermPlan.Count == 4);
            // None of the three graph sources is flagged as missing for this object.
            Assert.False(graphs.IsPPPMissing || graphs.IsPJPMissing || graphs.IsKPPMissing);
            // The object page before is dropped: back leads home.
            Until(() => Stack().Length == 3);
            Assert.Equal(new[] { "StartupPage", "FavoritePortfoliosPage", "CodedObjectGraphPage" }, Stack());
        }

        [Fact]
        public void AnObjectOpensOnTheLastViewWhereItsPortfolioAllowsIt_ElseOnItsTasks()
        {
            var home = SignedIn();
            Run(() => Object(home, "Harbour Centre").Tapped());
            Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
            Tab("tabAudit");
            Top<CodedObjectAuditPage, CodedObjectAuditPageModel>();
            // The tasks page taken off the stack records nothing.
            Until(() => Stack().Length == 3);
            // The audit view stays recorded as the last view even after the tasks page has left
            // the stack.
            Assert.Equal(CodedObjectView.Audit, head.App.LastVisitedView);
            Back();
            // Back home, the object opened heads the most recently viewed.
            Until(() => head.Forms.Loop.Invoke(() => home.Portfolios.Cast<PortfolioVM>().First() is { PortfolioType: PortfolioType.MostRecentlyUsedObjects } recent
                && recent.FacilitiesAndBuildings.First().Name == "Harbour Centre"));
            // With Audit as the last view, this object opens straight on its audit page.
            Run(() => Object(home, "North Depot").Tapped());
            Top<CodedObjectAuditPage, CodedObjectAuditPageModel>();
            Back();
            // Valley's portfolio has no audits: its tasks open, with no audit tab.
            Run(() => Object(home, "Valley School").Tapped());
            // Valley School falls back to its tasks view even though the last view recorded is
            // Audit.
            Assert.Equal("Valley School", Top<CodedObjectTasksPage, CodedObjectTasksPageModel>().CodedObject.Name);
            // Only the audit tab is hidden; the energy and graphs tabs still show.
            Assert.True(!Button("tabAudit").IsVisible && Button("tabEnergy").IsVisible && Button("tabGraphs").IsVisible);
        }

        [Fact]
        public void AnObjectsTasksAreTheServers_AndPlusOffersTheCreateActions()
        {
            var tasks = OpenObject("Harbour Centre");
            // The server's tasks for this object are fetched directly so they can be compared. A
            // page task's Id matches the ProjectId of the server's task.
            var held = Api.GetObjectTasks(CancellationToken.None, new[] { tasks.CodedObject.Id }, tasks.CodedObject.CustomerId).Result.Tasks;
            Until(() => tasks.Tasks.Count > 0);
            Assert.Equal(held.Select(t => t.ProjectId).OrderBy(i => i), tasks.Tasks.Select(t => t.Id).OrderBy(i => i));

            // A cancelled filter sheet keeps the filter and the list.
            head.Forms.Answers.Enqueue(head.App.Translations.GetText("TaskStatusMenu_Cancel"));
            Run(() => tasks.OpenFilterMenu.Execute(null));
            // Waits for the UI to go idle, so any filter change would already have landed before
            // the checks.
            head.Forms.WaitUntilIdle(TimeSpan.FromMilliseconds(300));
            // After the cancel, the filter is still New and the list still has tasks.
            Assert.True(tasks.ActiveFilter == Model.TaskStatus.New && !tasks.NoTasksFound);

            // Picking the maintenance-note entry from the create menu should push that note's
            // create page.
            head.Forms.Answers.Enqueue(head.App.Translations.GetText("CreateNewMenu_MaintenanceNote"));
            Run(() => tasks.ShowCreateActions.Execute(tasks.CodedObject));
            // The create page is named in full because the Forms feature namespaces hold other
            // pages with the same names.
            Top<Forms.Features.MaintenanceNote.CreatePage, Forms.Features.MaintenanceNote.CreatePageModel>();
        }

        [Fact]
        public void APortfolioListsTheTasksOfItsObjects()
        {
            var home = SignedIn();
            var harbour = home.Portfolios.Cast<PortfolioVM>().First();
            Run(() => harbour.Tapped());
            var tasks = Top<PortfolioTasksPage, PortfolioTasksPageModel>();
            // All objects of the portfolio are sent in one call, matching what the portfolio page
            // lists.
            var held = Api.GetObjectTasks(CancellationToken.None, harbour.FacilitiesAndBuildings.Select(o => o.Id).ToArray(), harbour.CustomerId).Result.Tasks;
            Until(() => !tasks.IsLoadingInProgress && tasks.Tasks.Count > 0);
            Assert.Equal(held.Select(t => t.ProjectId).OrderBy(i => i), tasks.Tasks.Select(t => t.Id).OrderBy(i => i));

            // "In progress" shows its group's rows at once.
            head.Forms.Answers.Enqueue(head.App.Translations.GetText("TaskStatusMenu_InProgress"));
            Run(() => tasks.OpenFilterMenu.Execute(null));
            // The page is expected to hold exactly one TaskListView; Single fails otherwise.
            var list = head.Forms.TopPage.Descendants().OfType<TaskListView>().Single();
            // A label counts as shown only if it and every visual ancestor up to the list is
            // visible. Reaching a parent that is not a VisualElement before the list gives false.
            bool Shown(Element e) => e == list || e is VisualElement { IsVisible: true } && Shown(e.Parent);
            // Polled inside Loop.Invoke, so the visual tree is read on the same loop that builds
            // it.
            Until(() => head.Forms.Loop.Invoke(() => list.Descendants().OfType<Label>().Any(l => l.Text == "Loading dock light is out" && Shown(l))));

            // Bound again to the tasks it holds, the list shows them, each counted in its own group.
            Run(() => list.ItemsSource = tasks.Tasks.ToList());
            Until(() => head.Forms.Loop.Invoke(() => list.Descendants().OfType<Label>().Any(l => l.Text == "Loading dock light is out" && Shown(l))));
            // The badge values add up to the number of tasks that are neither Finished nor
            // Approved, so each open task is counted in exactly one group.
            Assert.Equal(tasks.Tasks.Count(t => t.Status != Model.TaskStatus.Finished && t.Status != Model.TaskStatus.Approved),
                head.Forms.Loop.Invoke(() => list.Descendants().OfType<Badge>().Sum(b => (int)b.Value)));
        }

        [Fact]
        public void OwnTasksAreTheUsersOpenTasks()
        {
            var home = SignedIn();
            Run(() => home.NavigateToOwnTasks.Execute(null));
            var own = Top<OwnTasksPage, OwnTasksPageModel>();
            // Only the server's New tasks are expected, matched on project id.
            var held = Api.GetOwnTasks().Result.Tasks.Where(t => t.Status == Model.TaskStatus.New).Select(t => t.ProjectId).ToList();
            // The list opens on the new ones.
            Until(() => head.Forms.Loop.Invoke(() => own.FilteredTasks.Select(t => t.Id).OrderBy(i => i).SequenceEqual(held)));
        }

        [Fact]
        public void SearchFindsAFavouriteObject_AndTheChosenOneOpensOnItsTasks()
        {
            SignedIn();
            // The search button is found by AutomationId, and Activate fires it as a tap on the
            // toolbar item would.
            Run(() => ((IMenuItemController)head.Forms.TopPage.ToolbarItems.Single(i => i.AutomationId == "SearchButton")).Activate());
            var search = Top<SearchPage, SearchPageModel>();
            // Waits for the search page to finish loading before the term is set.
            Until(() => !search.IsBusy);
            // The lower-case term still finds "Valley School", so the match ignores case.
            Run(() => search.SearchTerm = "valley");
            Assert.Equal("Valley School", search.SearchResults.Single().Name);
            Run(() => search.SelectedObject = search.SearchResults[0]);
            Assert.Equal("Valley School", Top<CodedObjectTasksPage, CodedObjectTasksPageModel>().CodedObject.Name);
            // Picking a result replaces the search page, so the tasks page sits directly on the
            // favourites page.
            Assert.Equal(new[] { "StartupPage", "FavoritePortfoliosPage", "CodedObjectTasksPage" }, Stack());
        }

        [Fact]
        public void TheMapPinsTheObjects_AndAPinsInfoWindowOpensItsTasks()
        {
            var home = SignedIn();
            // The nearby button is on the favourites page and opens the map.
            Run(() => ((IButtonController)head.Forms.TopPage.FindByName<TabButton>("btnNearby")).SendClicked());
            var mapPage = head.Forms.WaitForPage<MapPage>(Wait);
            Map map = null;
            // The map is added to its container later than the page, so it is captured inside the
            // poll once it shows three pins.
            Until(() => (map = mapPage.FindByName<StackLayout>("mapContainer").Children.OfType<Map>().FirstOrDefault())?.Pins.Count == 3);
            Assert.Equal(new[] { "Harbour Centre", "North Depot", "Valley School" }, map.Pins.Select(p => p.Label).OrderBy(n => n));

            var pin = map.Pins.First(p => p.Label == "Valley School");
            // Simulates a tap on the pin's info window.
            Run(() => map.SendInfoWindowClicked(pin));
            // The pin's Tag is the same object instance the opened tasks page shows.
            Assert.Same(pin.Tag, Top<CodedObjectTasksPage, CodedObjectTasksPageModel>().CodedObject);
        }

        /// <summary>
        /// Opens Office A on its energy tab and waits until its three meters are loaded; several
        /// tests start from here.
        /// </summary>
        CodedObjectEnergyPageModel Energy()
        {
            OpenObject("Office A");
            Tab("tabEnergy");
            var energy = Top<CodedObjectEnergyPage, CodedObjectEnergyPageModel>();
            Until(() => energy.Meters.Count == 3);
            return energy;
        }

        /// <summary>
        /// Add opens the reading popup. The text and the save command are then set in one Run, so
        /// the command sees the new text.
        /// </summary>
        void Save(EnergyMeterVM meter, string reading)
        {
            Run(() => meter.Add.Execute(null));
            head.Forms.WaitForPage<MeterReadingPopup>(Wait);
            Run(() => { meter.NewReadingBind = reading; meter.SaveMeterReading.Execute(null); });
        }

        [Fact]
        public void AMeterReadingIsSaved_AndOneOnADayWithAnotherUsersIsWarnedAndOverwritesIt()
        {
            var energy = Energy();
            // Today's reading by another user, which the page's meter list doesn't hold.
            var water = energy.Meters.Single(m => m.Name == "Water");
            // Stores today's reading for the water meter straight through the API, behind the
            // page's back.
            Api.SaveEnergyMeterReading(water.Id, energy.CodedObject.CustomerId, 1234, false, false).Wait();
            Save(water, "1240");
            // Saving over another user's reading of the same day raises a warning instead of
            // saving.
            Until(() => water.HasReadingWarning);
            head.Forms.WaitForPage<MeterReadingPopup>(Wait);
            // Running the save command again with the warning shown confirms the save, which
            // overwrites the other reading.
            Run(() => water.SaveMeterReading.Execute(null));
            Until(() => water.LastReading == 1240 && !water.IsAddingNew);
            var day = energy.Meters.Single(m => m.Name == "Electricity, day");
            // The day meter has no reading today from anyone else, so it saves without a warning.
            Save(day, "16100");
            Until(() => day.LastReading == 16100 && !day.IsAddingNew);
            // Read back: the day's reading was replaced, not added.
            Run(() => energy.Refresh.Execute(null));
            EnergyMeterVM held = null;
            Until(() => (held = energy.Meters.Single(m => m.Name == "Water")) != water);
            Assert.Equal(1240, held.LastReading);
            // The directly stored 1234 is gone from the history, so it was replaced rather than
            // kept alongside.
            Assert.DoesNotContain(held.History, h => h.Reading == 1234);

            // The history arrow of the meter's row opens its history.
            Run(() =>
            {
                // Builds a row from the list's item template, binds it to the refreshed meter and
                // runs its open/close button's tap command as a tap would.
                var row = (View)head.Forms.TopPage.Descendants().OfType<CollectionView>().Single().ItemTemplate.CreateContent();
                row.BindingContext = held;
                ((TapGestureRecognizer)row.Descendants().OfType<OpenCloseButton>().Single().GestureRecognizers.Single()).Command.Execute(null);
            });
            Assert.True(held.ShowHistory);
        }

        // The device's network comes or goes (the Essentials stand-in's call; the package has none).
        static void Network(NetworkAccess access) => typeof(Xamarin.Essentials.Connectivity).GetMethod("SetNetworkAccess").Invoke(null, new object[] { access });

        [Fact]
        public void AReadingSavedOfflineShowsAtOnce_AndReachesTheServerWhenTheNetworkIsBack()
        {
            // Loads Office A's meters once while online, so they are cached before going offline.
            Energy();
            Tab("tabTasks");
            // Back works here because Tab replaced the energy view with the tasks view.
            Back();
            var home = Top<FavoritePortfoliosPage, FavoritePortfoliosPageModel>();
            Visit(home, "Harbour Centre"); // its tasks call caches Office A's as stale
            CodedObjectEnergyPageModel energy;
            EnergyMeterVM night;
            try
            {
                // Inside try so the finally turns the network back on even if a check fails;
                // network access is static and would carry over into later tests.
                Network(NetworkAccess.None);
                Until(() => !head.App.ConnectionStatus.IsOnline);
                // Offline, the failed refresh of the stale tasks falls back to the cache once.
                Run(() => Object(home, "Office A").Tapped());
                var tasks = Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
                // Offline, the tasks still load and are non-empty.
                Until(() => tasks.LoadingComplete && tasks.Tasks.Count > 0);
                Tab("tabEnergy");
                energy = Top<CodedObjectEnergyPage, CodedObjectEnergyPageModel>();
                Until(() => energy.Meters.Count == 3);
                night = energy.Meters.Single(m => m.Name == "Electricity, night");
                Save(night, "7100");
                // The offline reading shows on the meter at once, before any server round trip.
                Until(() => night.LastReading == 7100 && !night.IsAddingNew);
            }
            finally
            {
                Network(NetworkAccess.Internet);
            }
            Until(() => head.App.ConnectionStatus.IsOnline);
            // Polls the server through the API until the night meter's last reading is the one
            // saved offline, which proves the queued save was replayed.
            Until(() => Api.GetEnergyMeters(102, energy.CodedObject.CustomerId).Result.FindMeterById(night.Id).LastReading.Value == 7100);
        }

        [Fact]
        public void AReplayThatTheServerKeepsFailingEnds_AndAReadingSavedOfflineDuringAReplayIsKept()
        {
            var home = SignedInAt(own.App.Urls.First());
            Run(() => Object(home, "Office A").Tapped());
            Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
            Tab("tabEnergy");
            var energy = Top<CodedObjectEnergyPage, CodedObjectEnergyPageModel>();
            Until(() => energy.Meters.Count == 3);
            var night = energy.Meters.Single(m => m.Name == "Electricity, night");
            var water = energy.Meters.Single(m => m.Name == "Water");
            // Builds the text the head writes to the log for a toast with this translation key.
            string Toast(string key) => "toast: " + head.App.Translations.GetText(key);
            // Takes the network away and waits until the app reports itself offline.
            void Offline()
            {
                Network(NetworkAccess.None);
                Until(() => !head.App.ConnectionStatus.IsOnline);
            }
            try
            {
                Offline();
                Save(night, "7100");
                Until(() => night.LastReading == 7100 && !night.IsAddingNew);
                // Set before the network returns, so the replay's first post gets a 503.
                own.ReadingsFail = true;
                Network(NetworkAccess.Internet);
                // The server keeps failing: the replay ends, and the reading waits for the next.
                Until(() => Log.Contains(Toast("Syncing_Pending_Operations_Failed")));
                // After the failed replay the reading is still in the local queue of delayed
                // online actions.
                Assert.True(FreshIOC.Container.Resolve<LocalRepository>().HasDelayedOnlineActionsQueued().Result);

                own.ReadingsFail = false;
                // From now on reading posts reach the server but wait until the test releases
                // them.
                own.ReadingsHeld = new TaskCompletionSource<bool>();
                // A snapshot of the count, so the wait below sees a post from the new replay and
                // not an older one.
                var posts = own.ReadingPosts;
                Offline();
                // Going offline and back online starts another replay of the queued reading.
                Network(NetworkAccess.Internet);
                Until(() => own.ReadingPosts > posts);
                // While the replay waits for the server, the network goes and a reading is saved.
                Offline();
                Save(water, "850");
                Until(() => water.LastReading == 850 && !water.IsAddingNew);
                // Releasing the held post lets the replay finish. It reports a partial sync
                // because the water reading was queued while it ran.
                own.ReadingsHeld.SetResult(true);
                Until(() => Log.Contains(Toast("OfflineOperationsSyncedToServerPartially")));
            }
            finally
            {
                // Resets the shared fixture and releases any held request, so later tests and the
                // server's disposal are not left waiting.
                own.ReadingsFail = false;
                own.ReadingsHeld?.TrySetResult(true);
                Network(NetworkAccess.Internet);
            }
            Until(() => head.App.ConnectionStatus.IsOnline);
            // The reading saved during the replay reaches the server once a later replay runs.
            Until(() => Api.GetEnergyMeters(102, energy.CodedObject.CustomerId).Result.FindMeterById(water.Id).LastReading.Value == 850);
            // The night reading from the earlier replay is stored as well.
            Assert.Equal(7100, Api.GetEnergyMeters(102, energy.CodedObject.CustomerId).Result.FindMeterById(night.Id).LastReading.Value);
        }

        // The notification arrives, shows on the page, and is opened from it.
        void ReceiveAndOpen(NotificationsPageModel page, GMNotification n)
        {
            // Delivers the notification through the app's local service, as an incoming one would
            // arrive.
            Run(() => FreshIOC.Container.Resolve<LocalNotificationService>().ReceiveNotification(n));
            GMNotificationVM vm = null;
            // Waits until the page lists the notification and is no longer busy, capturing its
            // view model for opening.
            Until(() => head.Forms.Loop.Invoke(() => (vm = page.Notifications.FirstOrDefault(x => x.Id == n.Id)) != null && !page.IsBusy));
            // Opening goes through the page's command, as a tap on the list entry would.
            Run(() => page.OpenNotification.Execute(vm));
        }

        [Fact]
        public void AuditAndAuditPointNotificationsOpenTheirSourcesAfterAFreshSignIn()
        {
            var home = SignedIn();
            Run(() => home.NavigateToNotifications.Execute(null));
            var page = Top<NotificationsPage, NotificationsPageModel>();
            // Builds an audit-type notification for Office A under the first portfolio's customer.
            // The source type is turned into its string form with MakeString.
            void Open(SourceObjectType type, long id, long? owner = null) => ReceiveAndOpen(page, new GMNotification { Id = Guid.NewGuid(), Message = "Audit",
                CustomerId = home.Portfolios.Cast<PortfolioVM>().First().CustomerId, CodedObjectId = 102, CodedObjectName = "Office A",
                SourceObjectType = SourceObjectTypeHelper.MakeString(type), SourceObjectId = id, SourceObjectOwnerId = owner, ReceivedAt = DateTime.UtcNow });

            // An audit point notification carries the point's id and the id of its owning audit,
            // which is the id the audit notification below uses.
            Open(SourceObjectType.AuditPoint, 583, 581);
            var point = Top<Forms.Features.Audit.AuditPointPage, Forms.Features.Audit.AuditPointPageModel>();
            Assert.Equal("1.1 Emergency exits are clear", point.AuditPoint.Name);
            // Pops back to the notifications page, so the next notification is opened from the
            // list.
            Run(() => point.CoreMethods.PopPageModel());
            Open(SourceObjectType.Audit, 581);
            var audit = Top<Forms.Features.Audit.AuditPage, Forms.Features.Audit.AuditPageModel>();
            // The audit page loads its name and groups later, so they are polled.
            Until(() => audit.AuditName == "Fire safety audit" && audit.Groups.Count == 2);
        }

        [Fact]
        public void AReceivedNotificationShows_AndMarkAllReadReadsIt_AndOneOfAnObjectWithNoCustomerIsNotFound()
        {
            var home = SignedInAt(own.App.Urls.First());
            Run(() => home.NavigateToNotifications.Execute(null));
            var page = Top<NotificationsPage, NotificationsPageModel>();
            // This notification has no customer and no object id.
            var notification = new GMNotification { Id = Guid.NewGuid(), Message = "Leak in Office A", CodedObjectName = "Office A", ReceivedAt = DateTime.UtcNow };
            Run(() => FreshIOC.Container.Resolve<LocalNotificationService>().ReceiveNotification(notification));
            Until(() => page.Notifications.Any(n => n.Id == notification.Id));
            // The head's data folder is new, so this is the only notification on the page.
            Assert.False(page.Notifications.Single().IsRead);

            Run(() => page.MarkAllAsRead.Execute(null));
            Until(() => page.Notifications.Single().IsRead);
            // Read state is stored locally as well: the stored notification has ReadAt set.
            Assert.NotNull(FreshIOC.Container.Resolve<LocalRepository>().GetNotifications().Result.Single().ReadAt);

            // A meter notification with an object id but no customer id.
            ReceiveAndOpen(page, new GMNotification { Id = Guid.NewGuid(), Message = "Meter", CodedObjectName = "Office A", CodedObjectId = 102,
                SourceObjectType = SourceObjectTypeHelper.MakeString(SourceObjectType.Meter), ReceivedAt = DateTime.UtcNow });
            // Opening it shows the not-found alert, which the head writes to the log with an
            // "alert: " prefix.
            Until(() => Log.Contains("alert: " + head.App.Translations.GetText("NotificationsView_NotFoundDialog_Title")));
        }

        [Fact]
        public void AFavouriteSetInTheEditorShowsOnTheHomePage()
        {
            // This user starts with a single item in the favourites editor.
            var home = SignedIn("ben", "ben-pass");
            Run(() => home.NavigateToEditFavorites.Execute(null));
            var edit = Top<EditFavoritesPage, EditFavoritesPageModel>();
            Until(() => edit.Items.Count == 1 && !edit.IsBusy);
            // Toggling the first item makes more items appear in the list.
            Run(() => edit.ItemToggledCommand.Execute(edit.Items[0]));
            Until(() => edit.Items.Count > 1);
            var centre = edit.Items.Single(i => i.Title.Contains("Harbour Centre"));
            // Harbour Centre is not yet among this user's favourites.
            Assert.False(centre.IsIncluded);
            Run(() => edit.FavoriteToggledCommand.Execute(centre));
            Until(() => centre.IsIncluded);

            // Leaving the editor brings the favourites page back, and its portfolios now include
            // the new favourite.
            Run(() => edit.CoreMethods.PopPageModel());
            Until(() => head.Forms.Loop.Invoke(() => home.Portfolios.Cast<PortfolioVM>().SelectMany(p => p.FacilitiesAndBuildings).Any(o => o.Name == "Harbour Centre")));
        }

        [Fact]
        public void ChangingTheLanguageInTheSettings()
        {
            var home = SignedIn();
            Run(() => home.NavigateToSettings.Execute(null));
            var settings = Top<SettingsPage, SettingsPageModel>();
            // The culture is chosen and accepted in one Run, as the settings page would do on
            // confirming.
            Run(() => { settings.SelectedObject = settings.SelectableCultures.Single(c => c.Id == (int)Localization.SupportedLanguages.English); settings.AcceptCultureChange.Execute(null); });
            Until(() => head.App.SelectedCulture.Name == "en-GB");
            // The app starts over on the favourites, in the new language (it was fi).
            var again = Top<FavoritePortfoliosPage, FavoritePortfoliosPageModel>();
            // The favourites page is a new page model instance that must finish loading before the
            // stack is checked.
            Until(() => again != home && again.Portfolios.Count > 0 && !again.IsBusy && !again.IsRefreshing);
            Assert.Equal(new[] { "StartupPage", "FavoritePortfoliosPage" }, Stack());
            // The process-wide UI culture follows the choice.
            Assert.Equal("en-GB", System.Globalization.CultureInfo.CurrentUICulture.Name);

            // The next start stays signed in, in the chosen language.
            head = new AndroidHead(TextWriter.Null, head.Forms.DataFolder);
            head.Start();
            // It comes up on the favourites page with no login step, so the session was kept.
            Top<FavoritePortfoliosPage, FavoritePortfoliosPageModel>();
            Assert.Equal("en-GB", head.App.SelectedCulture.Name);
        }

        [Fact]
        public void FiveTapsOnTheUserNameOpenTheDeveloperTools_WhichClearTheCaches()
        {
            // Uses the shared server but signs in through SignedInAt so this head's output goes to
            // Log.
            var home = SignedInAt(server.Address);
            Run(() => home.NavigateToSettings.Execute(null));
            var settings = Top<SettingsPage, SettingsPageModel>();
            // UserInput sends named gestures to the head's pages.
            var input = new UserInput(head.Forms);
            // Four taps on the user name are not enough.
            for (var i = 0; i < 4; i++)
                input.Handle("tap UserNameTitleActivateDevTools");
            Assert.False(settings.DeveloperMode);
            input.Handle("tap UserNameTitleActivateDevTools");
            Assert.True(settings.DeveloperMode);

            // Answers the confirmation dialog that clearing the caches asks.
            head.Forms.Answers.Enqueue("Clear");
            Run(() => settings.DeveloperClearCache.Execute(null));
            Until(() => Log.Contains("toast: Caches cleared!"));
            // Clearing the caches also removes the stored auth token from secure storage.
            Assert.Null(FreshIOC.Container.Resolve<ISecureCache>().GetObjectFromSecureStorage<object>(SecureCacheKeys.CreateKeyForAuthToken()).Result);
            // The command returns the settings page to normal mode.
            Run(() => settings.NormalModeCommand.Execute(null));
            Assert.False(settings.DeveloperMode);
        }

        [Fact]
        public void LoggingOutLeadsBackToTheLoginPage()
        {
            var home = SignedIn();
            Run(() => home.NavigateToSettings.Execute(null));
            var settings = Top<SettingsPage, SettingsPageModel>();
            Run(() => settings.Logout.Execute(null));
            Top<LoginPage, LoginPageModel>();
            // The login page comes first and the settings model finishes afterwards, so the
            // logged-in check waits for it.
            Until(() => !settings.IsBusy);
            Assert.False(FreshIOC.Container.Resolve<ILoginService>().IsLoggedIn());
        }

        [Fact]
        public void ANewerReleaseOnTheServerIsOfferedOnce()
        {
            var home = SignedInAt(own.App.Urls.First());
            var prompt = head.App.Translations.GetText("Update_App_Message");
            // The update prompt's text shows in the log once the first refresh of the home page is
            // done.
            Until(() => Log.Contains(prompt) && !home.IsRefreshing);
            // The app records in its properties that the version was checked.
            Assert.Equal("checked", head.App.Properties["VersionIsChecked"]);

            // Skipped once, it is not offered again when the page shows next.
            var checks = 0;
            home.PropertyChanged += (o, e) => { if (e.PropertyName == nameof(home.IsRefreshing) && !home.IsRefreshing) checks++; };
            Visit(home, "Harbour Centre");
            Until(() => checks > 0);
            // The prompt appears on exactly one line of the whole log.
            Assert.Single(Log.Split('\n'), l => l.Contains(prompt));
        }

        [Fact]
        public void UsageLogsReachTheServer()
        {
            var home = SignedInAt(own.App.Urls.First());
            // Waits until the app knows the signed-in user's id before anything is logged.
            Until(() => FreshIOC.Container.Resolve<ICurrentUserProvider>().UserId != null);
            Run(() => Object(home, "Harbour Centre").Tapped());
            // With Graphs now the last view, the objects opened below open on their graphs too.
            Tab("tabGraphs");
            Top<CodedObjectGraphPage, CodedObjectGraphPageModel>();
            Back();
            // A snapshot of the usage-log posts so far, so only later ones are checked.
            var sent = own.UsageLogs.Count;
            // Offline, opening an object on its graphs queues its selection and its page visit at one moment.
            var names = new[] { "North Depot", "Office A" };
            try
            {
                Network(NetworkAccess.None);
                Until(() => !head.App.ConnectionStatus.IsOnline);
                foreach (var name in names)
                {
                    Run(() => Object(home, name).Tapped());
                    // Waits until the graph page on top is bound to this object.
                    Until(() => head.Forms.TopPage is CodedObjectGraphPage page && ((CodedObjectGraphPageModel)page.BindingContext).CodedObject.Name == name);
                    // Only North Depot is left at once; Office A stays open so its tabs can be
                    // switched.
                    if (name == "North Depot")
                        Back();
                }
                Tab("tabTasks");
                Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
                Back();
            }
            finally
            {
                Network(NetworkAccess.Internet);
            }
            // Waits until the queued offline actions have all been sent.
            Until(() => !FreshIOC.Container.Resolve<LocalRepository>().HasDelayedOnlineActionsQueued().Result);
            // Sent in batches of ten, with the user and the page that was opened; the queued ones
            // may fill the first batch.
            for (var i = 0; i < 24 && own.UsageLogs.Count < sent + 2; i++)
                Visit(home, "Harbour Centre");
            Until(() => own.UsageLogs.Count >= sent + 2);
            // Each post body is parsed as a JSON array of log entries.
            var batches = own.UsageLogs.Skip(sent).Take(2).Select(JArray.Parse).ToList();
            Assert.Equal(10, batches[0].Count);
            var batch = batches.SelectMany(b => b).ToList();
            // The entry must hold this user GUID and, in its Data string, both the object's name
            // and the tasks page.
            Assert.Contains(batch, e => (string)e["UserGUID"] == "a0000000-0000-4000-8000-00000000000a"
                && ((string)e["Data"]).Contains("\"Name\":\"Harbour Centre\"") && ((string)e["Data"]).Contains("CodedObjectTasksPage"));
            foreach (var name in names)
            {
                // The offline entries for each object are picked out by its name in Data.
                var offline = batch.Select(e => (string)e["Data"]).Where(d => d.Contains($"\"Name\":\"{name}\"")).ToList();
                Assert.Contains(offline, d => d.Contains("Filter") && d.Contains("CodedObjectGraphPage")); // the page visit
                Assert.Contains(offline, d => !d.Contains("Filter") && !d.Contains("CustomerName")); // the selection
            }
        }
    }
}
