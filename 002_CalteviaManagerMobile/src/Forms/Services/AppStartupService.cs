using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    /// <summary>
    /// Runs after a successful login.
    /// </summary>
    public class AppStartupService : IAppStartupService
    {
        private readonly LocalRepository repo;

        public AppStartupService(LocalRepository repo)
        {
            this.repo = repo;
        }

        public async Task RefreshMemberData()
        {
            try
            {
                // The member's favourites are fetched anew, so the home page starts from this
                // member's current data rather than a cached copy.
                await repo.GetFavoritePortfolios(true);
            }
            finally
            {
                // Back on the start page, StartupPageModel finds the member logged in and goes on
                // to the favourites.
                await Device.InvokeOnMainThreadAsync(() => App.CurrentApp.CoreMethods.PopToRoot(false));
            }
        }
    }
}
