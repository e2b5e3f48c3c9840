/*
 * A state machine for connection status. InitialState wraps a concrete state chosen from the
 * starting ConnectionState and forwards State and NextState to it. OfflineState leaves only when
 * Online is requested, and then only if the status checker confirms it. OnlineState moves to
 * polling or to offline when asked. Each transition builds a new state object that carries the
 * same scheduler, notifier and checker. BaseState.ChangeState returns the same instance when the
 * requested state equals State, and notifies only when the resulting State differs.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Services
{
    /// <summary>
    ///  Initial state
    /// </summary>
    internal class InitialState : BaseState
    {
        /// <summary>
        /// This is the concrete state picked in the constructor; every State and NextState call
        /// goes to it.
        /// </summary>
        private readonly BaseState initialState;

        public InitialState(IScheduler scheduler,
            ConnectionState initialState, INotifyConnectionStatusChange notifyConnectionStatusChange, IConnectionStatusChecker connectionStatusChecker) : base(scheduler, notifyConnectionStatusChange)
        {
            // Offline, Online and BadConnection each map to a state, and BadConnection starts in
            // PollingState. Any other value leaves the field null.
            switch (initialState)
            {
                case ConnectionState.Offline:
                    this.initialState = new OfflineState(scheduler, notifyConnectionStatusChange, connectionStatusChecker);
                    break;
                case ConnectionState.Online:
                    this.initialState = new OnlineState(scheduler, notifyConnectionStatusChange, connectionStatusChecker);
                    break;
                case ConnectionState.BadConnection:
                    this.initialState = new PollingState(scheduler, notifyConnectionStatusChange, connectionStatusChecker);
                    break;
                default:
                    break;
            }
        }

        public override ConnectionState State
        {
            get
            {
                return this.initialState.State;
            }
        }

        /// <summary>
        /// This returns the inner state's successor, or the inner state itself, never this wrapper.
        /// After the first ChangeState the caller therefore holds a concrete state.
        /// </summary>
        public override Task<BaseState> NextState(ConnectionState state)
        {
            return initialState.NextState(state);
        }
    }


    internal class OfflineState : BaseState
    {
        private readonly IConnectionStatusChecker connectionStatusChecker;

        public OfflineState(IScheduler scheduler,
            INotifyConnectionStatusChange notifyConnectionStatusChange, IConnectionStatusChecker connectionStatusChecker) : base(scheduler, notifyConnectionStatusChange)
        {
            this.connectionStatusChecker = connectionStatusChecker;
        }

        public override ConnectionState State
        {
            get
            {
                return ConnectionState.Offline;
            }
        }

        /// <summary>
        /// Only a request for Online leaves this state; requests for Offline or BadConnection
        /// return this same instance.
        /// </summary>
        public async override Task<BaseState> NextState(ConnectionState state)
        {
            if (state == ConnectionState.Online)
            {
                // The checker's answer decides, not the request alone. For example, a request for
                // Online while the checker reports BadConnection gives PollingState, and so does
                // any answer other than Online.
                var onlineState = await connectionStatusChecker.CheckOnlineStatus();
                if (onlineState == ConnectionState.Online)
                {
                    return new OnlineState(scheduler, notifyConnectionStatusChange, connectionStatusChecker);
                }
                else
                {
                    return new PollingState(scheduler, notifyConnectionStatusChange, connectionStatusChecker);
                }
            }

            return this;
        }
    }

    /// <summary>
    ///  This is state we offically conclude to be online
    /// </summary>
    internal class OnlineState : BaseState
    {
        private readonly IConnectionStatusChecker connectionStatusChecker;

        public OnlineState(IScheduler scheduler,
            INotifyConnectionStatusChange notifyConnectionStatusChange, IConnectionStatusChecker connectionStatusChecker) : base(scheduler, notifyConnectionStatusChange)
        {
            this.connectionStatusChecker = connectionStatusChecker;
        }

        public override ConnectionState State
        {
            get
            {
                return ConnectionState.Online;
            }
        }

        /// <summary>
        /// BadConnection moves to polling and Offline moves to offline, with no check. Online, or
        /// any other value, keeps this instance.
        /// </summary>
        public override Task<BaseState> NextState(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.BadConnection:
                    return Task.FromResult((BaseState)new PollingState(scheduler, notifyConnectionStatusChange, connectionStatusChecker));

                // We're not online, so go offline.
                case ConnectionState.Offline:
                    return Task.FromResult((BaseState)new OfflineState(scheduler, notifyConnectionStatusChange, connectionStatusChecker));
            }

            return Task.FromResult((BaseState)this);
        }
    }
}
