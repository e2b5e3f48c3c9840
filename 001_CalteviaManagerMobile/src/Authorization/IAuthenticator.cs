/*
 * Adds setup, credential login against a given address, an authenticated check and invalidation to
 * the provider.
 */
using System.Threading.Tasks;


namespace Caltevia.Manager.Mobile.Authorization
{
    public interface IAuthenticator : IAuthenticationProvider
    {
        Task Initialize();

        Task<AuthenticationResult> AuthenticateAsync(string address, string username, string password);

        bool IsAuthenticated();

        Task InvalidateAuthentication();
    }
}
