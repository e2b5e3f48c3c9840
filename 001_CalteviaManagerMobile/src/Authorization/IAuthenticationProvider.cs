/*
 * Exposes the current authentication and two asynchronous refreshes, one conditional and one
 * unconditional.
 */
using System.Threading.Tasks;


namespace Caltevia.Manager.Mobile.Authorization
{
    public interface IAuthenticationProvider
    {
        Authentication GetCurrentAuthentication();

        Task<AuthenticationResult> RefreshAuthenticationIfRequired();

        Task<AuthenticationResult> RefreshAuthenticationAsync();
    }
}
