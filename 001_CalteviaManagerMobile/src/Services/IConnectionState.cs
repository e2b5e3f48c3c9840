/*
 * Internal connection state whose change asynchronously returns the resulting state object.
 */
using System.Threading.Tasks;

using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.Services
{
    interface IConnectionState
    {
        ConnectionState State { get; }

        Task<IConnectionState> ChangeState( ConnectionState state );
    }
}
