/*
 * Lets callers run the post-login member refresh without depending on AppStartupService.
 */
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    public interface IAppStartupService
    {
        Task RefreshMemberData();
    }
}
