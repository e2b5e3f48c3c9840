using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Services
{
    /// <summary>
    ///  Base ConnectionState class, with a little of basic functionality.
    /// </summary>
    internal abstract class BaseState : IConnectionState
    {
        protected readonly IScheduler scheduler;
        protected readonly INotifyConnectionStatusChange notifyConnectionStatusChange;

        /// <summary>
        /// The notification fires only when the given status differs from this instance's State.
        /// </summary>
        protected void ChangeConnectivityStatus(ConnectionState status)
        {
            // if the status are not the same, send it further.
            if (State != status)
            {
                notifyConnectionStatusChange?.NotifyConnectionChange(status);
            }
        }

        /// <summary>
        ///  Should return the ConnectionState state type.
        /// </summary>
        public abstract ConnectionState State { get; }

        /// <summary>
        ///  Returns the next state.
        /// </summary>
        public abstract Task<BaseState> NextState(ConnectionState state);

        public BaseState(IScheduler scheduler, INotifyConnectionStatusChange notifyConnectionStatus)
        {
            this.scheduler = scheduler;
            this.notifyConnectionStatusChange = notifyConnectionStatus;
        }

        /// <summary>
        /// A request equal to the current state returns at once, with no transition and no
        /// notification.
        /// </summary>
        public async Task<IConnectionState> ChangeState(ConnectionState state)
        {
            if (state == State)
            {
                return this;
            }

            var current = await NextState(state);
            // This is called on the old state, so listeners hear only of real changes, and a
            // transition that ends in the same state stays silent.
            ChangeConnectivityStatus(current.State);

            return current;
        }
    }
}
