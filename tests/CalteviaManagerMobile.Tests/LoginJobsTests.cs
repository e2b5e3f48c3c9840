/*
 * Drives the started app through its page models as a user would. Each test starts at the login
 * page, with or without a stored server, then waits on the Forms loop with Until and WaitForPage.
 * It then checks what the page models, the stored addresses or the app's own API client report.
 * The tests cover address setup and selection, login into the favourites list with its counts and
 * refresh, the login page's texts and error messages, and starting again with a kept token. Names
 * and Texts read the page models and the element tree on the main loop, to compare them with the
 * expected strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Services.Login;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;

namespace Caltevia.Manager.Mobile.Tests
{
    /// <summary>
    /// Jobs 1-4: the app started as the host starts it, driven through its page models' own
    /// commands, against the stand-in server.
    /// </summary>
    public class LoginJobsTests : AppTestBase
    {
        public LoginJobsTests(ServerFixture server) : base(server)
        {
        }

        // Read on the app's main loop, where the list changes.
        string[] Names(FavoritePortfoliosPageModel model) => head.Forms.Loop.Invoke(() =>
            model.Portfolios.Cast<PortfolioVM>().SelectMany(p => new[] { p.Name }.Concat(p.FacilitiesAndBuildings.Select(o => o.Name))).ToArray());

        [Fact]
        public void AdvancedSetupSavesAnAddressThatTheLoginPageShowsAndUses()
        {
            // With no stored server, the login page shows the built-in default, portal.example.
            var login = StartAtLogin(withServer: false);
            Assert.Equal("portal.example", login.SelectedAddress);

            Run(() => login.OpenAdvancedSettings.Execute(null));
            var setup = (AdvancedSetupPageModel)head.Forms.WaitForPage<AdvancedSetupPage>(Wait).BindingContext;
            // Two rows are expected; the first one is edited to hold the test server's address.
            Until(() => setup.AddressItems.Count == 2);
            Run(() =>
            {
                setup.AddressItems[0].Address = Address;
                setup.SaveCommand.Execute(null);
            });

            // Saving returns to the login page.
            head.Forms.WaitForPage<LoginPage>(Wait);
            // The login page shows the address's comma-separated parts on separate lines, so the
            // comparison turns commas into newlines.
            Until(() => login.SelectedAddress == Address.Replace(",", "\n"));
            // Once an address has been saved, the page is expected to offer a choice of server.
            Assert.True(login.ShouldShowAddressSelect);
            // The saved address is also current in the device store, read through the test's own
            // manager.
            Assert.Equal(Address, addresses.GetCurrent().Result.AddressString);
        }

        [Fact]
        public void PickingAServerOnTheLoginPageMakesItCurrent()
        {
            var other = new BackendAddress("other.example", Guid.NewGuid().ToString());
            // Two stored addresses with the other one current, so the page opens on other.example.
            addresses.SetAddresses(new[] { new BackendAddress(Address, Guid.NewGuid().ToString()), other }).Wait();
            addresses.SetCurrent(other).Wait();
            var login = (LoginPageModel)Start<LoginPage>().BindingContext;
            Until(() => login.SelectedAddress == "other.example");

            // Answers supplies what the next selection prompt returns, so the answer must be
            // queued before the command opens the prompt.
            head.Forms.Answers.Enqueue(Address);
            Run(() => login.SelectAddressCommand.Execute(null));
            Until(() => login.SelectedAddress == Address.Replace(",", "\n"));
            Assert.Equal(Address, addresses.GetCurrent().Result.AddressString);

            // The first entry is the default server: picking it clears the stored choice.
            head.Forms.Answers.Enqueue("portal.example");
            Run(() => login.SelectAddressCommand.Execute(null));
            Until(() => login.SelectedAddress == "portal.example");
            // Picking the default leaves no current address, hence null.
            Assert.Null(addresses.GetCurrent().Result);
        }

        [Fact]
        public void LoggingInEndsOnTheUsersFavouritePortfoliosInTheirLanguage_AndRefreshReadsThemAgain()
        {
            var favourites = LogIn(StartAtLogin(), "anna", "anna-pass");

            // After login, the app's culture follows anna's language.
            Assert.Equal("fi", head.App.SelectedCulture.Name);
            Assert.Equal("anna", head.App.LoggedInUsername);
            // Names lists each portfolio followed by its facilities and buildings, so the order is
            // portfolio, its objects, then the next portfolio.
            Until(() => Names(favourites).SequenceEqual(new[] { "Harbour portfolio", "Harbour Centre", "North Depot", "Valley portfolio", "Valley School" }));
            var harbour = favourites.Portfolios.Cast<PortfolioVM>().First();
            // The app's own client from its container is already signed in as anna, and it gives
            // the counts the page should show.
            var api = FreshIOC.Container.Resolve<GMApiClient>();
            var counts = api.GetOpenServiceRequestCount(harbour.Id, harbour.CustomerId).Result;
            Assert.True(counts.CountForPortfolio > 0);
            // Objects absent from CountForObjects are expected to show 0, through
            // GetValueOrDefault.
            Until(() => harbour.OpenServiceRequestCount == counts.CountForPortfolio
                && harbour.FacilitiesAndBuildings.All(o => o.OpenServiceRequestCount == counts.CountForObjects.GetValueOrDefault(o.Id)));

            // A favourite removed on the server is gone after a refresh.
            var valley = favourites.Portfolios.Cast<PortfolioVM>().Last();
            // Removed straight on the server rather than through the page, so only a refresh can
            // bring the change to the list.
            api.RemoveFavorite(valley.CustomerId, valley.Id, 301).Wait();
            Run(() => favourites.Refresh.Execute(null));
            // Also waits for the refresh to end, so the check doesn't pass on a half-loaded list.
            Until(() => !Names(favourites).Contains("Valley School") && !favourites.IsRefreshing);
        }

        [Fact]
        public void TheLoginPageComesAfterTheStartPageWithItsTexts_AndShowsItsOwnMessages()
        {
            var login = StartAtLogin();
            // Captured once, so the later reads look at the login page itself.
            var page = head.Forms.TopPage;
            // Texts walks the element tree, so it runs on the main loop; null and empty strings
            // are dropped.
            var texts = head.Forms.Loop.Invoke(() => Texts(page).Where(t => !string.IsNullOrEmpty(t)).ToList());
            // The root of the navigation stack is the startup page, so the login page was pushed
            // on top of it.
            Assert.Equal("StartupPage", head.Forms.Loop.Invoke(() => page.Navigation.NavigationStack[0].GetType().Name));
            Assert.Contains("Log in", texts);
            Assert.Contains("User name", texts);
            // No shown text may carry the missing-resource-key marker.
            Assert.DoesNotContain(texts, t => t.Contains("[Missing resourcekey"));

            // A wrong password and an empty user name.
            Run(() => { login.Username = "ben"; login.Password = "wrong"; login.Login.Execute(null); });
            // Waits both for the error flag and for the login attempt to finish.
            Until(() => login.LoginError && !login.IsLoggingIn);
            Assert.Equal("Wrong user name or password", login.ErrorMessage);

            Run(() => { login.Username = ""; login.Password = "ben-pass"; login.Login.Execute(null); });
            // Waits until the message differs from the previous one, so the old text isn't read as
            // the new result.
            Until(() => login.ErrorMessage != "Wrong user name or password" && !login.IsLoggingIn);
            Assert.Equal("Logging in failed", login.ErrorMessage);

            Assert.IsType<LoginPage>(head.Forms.TopPage);
            // After both failures no one is logged in, and the login page stays on top.
            Assert.False(FreshIOC.Container.Resolve<ILoginService>().IsLoggedIn());
        }

        [Fact]
        public void StartingAgainWithTheTokenKeptSkipsTheLoginPage()
        {
            // Logging in as ben leaves his token stored; Dispose clears the secure cache only
            // after the test ends.
            LogIn(StartAtLogin(), "ben", "ben-pass");

            // A second head in the same process finds the stored token and opens straight on the
            // favourites.
            var favourites = (FavoritePortfoliosPageModel)Start<FavoritePortfoliosPage>().BindingContext;
            // Ben's favourites differ from anna's, showing that his own session was the one
            // restored.
            Until(() => Names(favourites).SequenceEqual(new[] { "Harbour portfolio", "North Depot" }));
        }

        /// <summary>
        /// Yields the texts a user sees: a page's title, a button's text, an entry's placeholder,
        /// and a label's text followed by each span of its formatted text. Other elements give
        /// nothing themselves. Every element's logical children are walked recursively, depth
        /// first.
        /// </summary>
        static IEnumerable<string> Texts(Element element)
        {
            switch (element)
            {
                case Page p: yield return p.Title; break;
                case Button b: yield return b.Text; break;
                case Entry e: yield return e.Placeholder; break;
                case Label l:
                    yield return l.Text;
                    // A label without FormattedText simply gives no spans.
                    foreach (var span in l.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        yield return span.Text;
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var text in Texts(child))
                    yield return text;
        }
    }
}
