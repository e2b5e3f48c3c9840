/*
 * A connection state that reports BadConnection while it checks the connection every 10 seconds
 * until a check returns Online. Polling starts in the constructor. When Online arrives, it passes
 * Online to ChangeConnectivityStatus and stores the follow-on state in afterPolling. From then on,
 * State and NextState delegate to that state. An Offline transition stops polling and moves to an
 * offline state.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using static Caltevia.Manager.Mobile.Model.ConnectionState;


namespace Caltevia.Manager.Mobile.Services
{
    internal class PollingState : BaseState
    {
        public const int POLLRATEINSECONDS = 10;

        private readonly IConnectionStatusChecker connectionStatusChecker;

        /// <summary>
        /// A null value means no polling is running; this guards against subscribing twice.
        /// </summary>
        private System.IDisposable unSubscribeConnectionStatusPolling;

        private ConnectionState lastPollResult;
        private BaseState afterPolling;

        public PollingState(IScheduler scheduler, INotifyConnectionStatusChange notifyConnectionStatusChange, IConnectionStatusChecker connectionStatusChecker)
          : base(scheduler, notifyConnectionStatusChange)
        {
            this.connectionStatusChecker = connectionStatusChecker;
            StartPollingConnectionStatus(scheduler);
        }

        /// <summary>
        /// Until a poll has succeeded there is no follow-on state, so this reports BadConnection.
        /// </summary>
        public override ConnectionState State => afterPolling?.State ?? BadConnection;

        public override Task<BaseState> NextState(ConnectionState state)
        {
            // After polling has resumed online, every transition is forwarded, so this object acts
            // as a proxy for the state it produced.
            if (afterPolling != null)
            {
                return afterPolling.NextState(state);
            }
            switch (state)
            {
                case Online:
                    return Task.FromResult<BaseState>(new OnlineState(scheduler, notifyConnectionStatusChange, connectionStatusChecker));
                case Offline:
                    // Only the Offline branch stops polling here. Online returns a new state
                    // without disposing the subscription, and any other value keeps this state.
                    StopPollingConnectionStatus();
                    return Task.FromResult<BaseState>(new OfflineState(scheduler, notifyConnectionStatusChange, connectionStatusChecker));
                default:
                    return Task.FromResult<BaseState>(this);
            }
        }

        private void StartPollingConnectionStatus(IScheduler scheduler)
        {
            if (unSubscribeConnectionStatusPolling == null)
            {
                // Because of the Where filter, only Online values reach the handler. The sequence
                // completes after the first Online, and completion disposes the subscription
                // through StopPollingConnectionStatus.
                unSubscribeConnectionStatusPolling = PollForGoodConnection(scheduler)
                  .Subscribe(
                    async pollStatus => { await ResumeOnline(pollStatus); },
                    () => { StopPollingConnectionStatus(); });
            }
        }

        private IObservable<ConnectionState> PollForGoodConnection(IScheduler scheduler)
        {
            // Each pass waits 10 seconds on the scheduler, runs one check, stores the result in
            // lastPollResult and completes. DoWhile repeats the pass until the stored result is
            // Online, and Where drops the other results. Example: Offline, then BadConnection,
            // then Online gives a single Online after about 30 seconds.
            return Observable.Create<ConnectionState>(obs => Observable
                .Return<Unit>(Unit.Default)
                .Delay(System.TimeSpan.FromSeconds(POLLRATEINSECONDS), scheduler)
                .Do(_ => { })
                .SelectMany(_ => connectionStatusChecker
                    .CheckOnlineStatus()
                    .ToObservable(scheduler))
                .Subscribe(state =>
                {
                    lastPollResult = state;
                    obs.OnNext(state);
                    obs.OnCompleted();
                })
              )
              .DoWhile(() => lastPollResult != Online)
              .Where(state => state == Online);
        }

        private async Task ResumeOnline(ConnectionState pollStatus)
        {
            ChangeConnectivityStatus(pollStatus);
            // NextState runs while afterPolling is still null, so it builds the follow-on state
            // from pollStatus instead of forwarding.
            afterPolling = await NextState(pollStatus);
        }

        private void StopPollingConnectionStatus()
        {
            if (unSubscribeConnectionStatusPolling != null)
            {
                unSubscribeConnectionStatusPolling.Dispose();
                // Clearing the field makes a repeated stop do nothing.
                unSubscribeConnectionStatusPolling = null;
            }
        }
    }
}
