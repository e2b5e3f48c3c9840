using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using Akavache;
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Host;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;

namespace Caltevia.Manager.Mobile.Tests
{
    /// <summary>
    /// The app started as the host starts it, signed out, against the stand-in server on a free
    /// loopback port; the jobs' tests drive it through the page models' own commands.
    /// </summary>
    public abstract class AppTestBase : IClassFixture<ServerFixture>, IDisposable
    {
        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        protected readonly ServerFixture server;
        protected readonly BackendAddressManager addresses = new BackendAddressManager(new XamarinEssentialsSecureStorage());
        protected AndroidHead head;

        protected AppTestBase(ServerFixture server)
        {
            this.server = server;
            // Signed out, with no stored addresses: Forms, the caches and the device store are
            // process-wide.
            BlobCache.Secure.InvalidateAll().Wait();
            BlobCache.LocalMachine.InvalidateAll().Wait();
            addresses.SetAddresses(new BackendAddress[0]).Wait();
            addresses.SetCurrent(null).Wait();
            // The program makes one App a process; each test's App builds its own usage log on its
            // own services, not the one an earlier App registered.
            FreshIOC.Container.Register<UsageLogMessages, UsageLogMessages>();
        }

        // The app's last work (background reloads of what a page showed) settles, and the process
        // is left signed out, as the next test's app expects.
        public void Dispose()
        {
            head?.Forms.WaitUntilIdle(TimeSpan.FromSeconds(1));
            BlobCache.Secure.InvalidateAll().Wait();
        }

        protected string Address => $"{server.Address},{server.Address}/api/v1";

        protected T Start<T>() where T : Page
        {
            head = new AndroidHead(TextWriter.Null, Path.Combine(Path.GetTempPath(), "caltevia-jobs-" + Guid.NewGuid()));
            head.Start();
            return head.Forms.WaitForPage<T>(Wait);
        }

        protected LoginPageModel StartAtLogin(bool withServer = true)
        {
            if (withServer)
            {
                var address = new BackendAddress(Address, Guid.NewGuid().ToString());
                addresses.SetAddresses(new[] { address }).Wait();
                addresses.SetCurrent(address).Wait();
            }
            var model = (LoginPageModel)Start<LoginPage>().BindingContext;
            Until(() => model.SelectedAddress != null);
            return model;
        }

        protected void Run(Action action) => head.Forms.Loop.Invoke(action);

        protected static void Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Wait;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(50);
            }
        }

        protected FavoritePortfoliosPageModel LogIn(LoginPageModel login, string user, string password)
        {
            Run(() => { login.Username = user; login.Password = password; login.Login.Execute(null); });
            var model = (FavoritePortfoliosPageModel)head.Forms.WaitForPage<FavoritePortfoliosPage>(Wait).BindingContext;
            Until(() => model.Portfolios.Count > 0 && !model.IsBusy && !model.IsRefreshing);
            return model;
        }

        /// <summary>Signed in as the user, on their favourite portfolios.</summary>
        protected FavoritePortfoliosPageModel SignedIn(string user = "anna", string password = "anna-pass") =>
            LogIn(StartAtLogin(), user, password);

        /// <summary>The page model of the page on top, once a page of the given type is there.</summary>
        protected TModel Top<TPage, TModel>() where TPage : Page =>
            (TModel)head.Forms.WaitForPage<TPage>(Wait).BindingContext;
    }
}
