/*
 * Wraps a connection state; only Online counts as online, and every other state is offline.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class ConnectionStatus
    {
        public ConnectionState State { get; set; }
        public bool IsOnline => this.State == ConnectionState.Online;
        public bool IsOffline => !this.IsOnline;
    }
}
