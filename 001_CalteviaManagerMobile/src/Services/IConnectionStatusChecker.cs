/*
 * Asynchronously checks and returns the current connection state.
 */
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.Services
{
	public interface IConnectionStatusChecker
	{
		Task<ConnectionState> CheckOnlineStatus();
	}
}
