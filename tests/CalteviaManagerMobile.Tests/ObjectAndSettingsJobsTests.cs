extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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
using FreshMvvm;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace Caltevia.Manager.Mobile.Tests
{
    /// <summary>
    /// Jobs 5, 7-10, 12, 13, 21, 31-34, 38: an object's views, task lists and meters, the map,
    /// notifications, favourites and settings, driven from the favourites page as a user would.
    /// </summary>
    public class ObjectAndSettingsJobsTests : AppTestBase
    {
        readonly StringWriter log = new StringWriter();

        public ObjectAndSettingsJobsTests(ServerFixture server) : base(server)
        {
        }

        string Log { get { lock (log) return log.ToString(); } }

        static CodedObjectVM Object(FavoritePortfoliosPageModel home, string name) =>
            home.Portfolios.Cast<PortfolioVM>().SelectMany(p => p.FacilitiesAndBuildings.SelectMany(o => new[] { o }.Concat(o.Children))).First(o => o.Name == name);

        CodedObjectTasksPageModel OpenObject(string name)
        {
            var home = SignedIn();
            Run(() => Object(home, name).Tapped());
            var tasks = Top<CodedObjectTasksPage, CodedObjectTasksPageModel>();
            Until(() => tasks.LoadingComplete);
            return tasks;
        }

        void Tab(string name) => Run(() => ((IButtonController)head.Forms.TopPage.FindByName<CodedObjectNavigationPanel>("codedObjectNavigation").FindByName<TabButton>(name)).SendClicked());

        string[] Stack() => head.Forms.TopPage.Navigation.NavigationStack.Select(p => p.GetType().Name).ToArray();

        /// <summary>A server of this test's own, from the seed data changed by the test, that records the usage logs posted to it.</summary>
        WebApplication OwnServer(Action<JObject> change, List<string> usageLogs)
        {
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            change(data);
            var file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToString());
            var app = server::StubServer.ServerHost.Build(new[] { "--urls", "http://127.0.0.1:0" }, file);
            app.Use(async (ctx, next) =>
            {
                if (ctx.Request.Path.Value.EndsWith("/usage-logs"))
                    lock (usageLogs) usageLogs.Add(new StreamReader(ctx.Request.Body).ReadToEndAsync().Result);
                await next();
            });
            app.StartAsync().Wait();
            return app;
        }

        FavoritePortfoliosPageModel SignedInAt(string url)
        {
            var address = new BackendAddress($"{url},{url}/api/v1", Guid.NewGuid().ToString());
            addresses.SetAddresses(new[] { address }).Wait();
            addresses.SetCurrent(address).Wait();
            head = new AndroidHead(log, Path.Combine(Path.GetTempPath(), "caltevia-jobs-" + Guid.NewGuid()));
            head.Start();
            var login = (LoginPageModel)head.Forms.WaitForPage<LoginPage>(Wait).BindingContext;
            Until(() => login.SelectedAddress != null);
            return LogIn(login, "anna", "anna-pass");
        }

        [Fact]
        public void AnObjectOpensOnItsTasks_AndTheTabsSwitchItsViews()
        {
            var tasks = OpenObject("Harbour Centre");
            Until(() => tasks.Tasks.Count > 0);

            Tab("tabEnergy");
            var energy = Top<CodedObjectEnergyPage, CodedObjectEnergyPageModel>();
            Assert.Same(tasks.CodedObject, energy.CodedObject);
            Tab("tabGraphs");
            Top<CodedObjectGraphPage, CodedObjectGraphPageModel>();
            // The object page before is dropped: back leads home.
            Until(() => Stack().Length == 3);
            Assert.Equal(new[] { "StartupPage", "FavoritePortfoliosPage", "CodedObjectGraphPage" }, Stack());
        }
    }
}
