/*
 * Login lifecycle: initialize, check status, log in with credentials and log out. It also tracks,
 * per username, migration to a single master identity provider.
 */
using System.Threading.Tasks;


namespace Caltevia.Manager.Mobile.Services.Login
{
    public interface ILoginService
    {
        Task Initialize();

        bool IsLoggedIn();

        Task<LoginResult> LoginAsync(string username, string password);

        Task LogoutAsync();

        Task<bool> IsMigratedToSingleMasterIdp(string username);

        Task MarkUserMigratedToSingleMasterIdp(string username);
    }
}
