/*
 * Pings the server asynchronously and accepts the connection state from outside.
 */
using System.Threading.Tasks;

using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public interface IGMPingClient
    {
        Task<PingResult> Ping();

        void SetConnectivity( ConnectionState connectionState );
    }
}
