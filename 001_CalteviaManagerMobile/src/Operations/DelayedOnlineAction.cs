/*
 * Describes work queued while offline: each action can be replayed when the connection resumes or
 * rolled back, and it reports a result that is a success, a retryable failure or a fatal failure.
 * A failed result can build a UserNotification from a message formatter, from a callback that sets
 * notification fields, or from neither. A queue type adds lookup and removal by predicate, and a
 * list type lets the actions be cached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Operations
{
    public abstract class DelayedOnlineAction
    {
        public abstract Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api);
        public abstract Task RollbackOfflineAction(ObjectCache cache);
        /// <summary>
        /// By default an action reports no update info.
        /// </summary>
        public virtual IEnumerable<UpdateInfo> GetUpdateInfo() => new List<UpdateInfo>();

        protected DelayedOnlineActionResult Success()
        {
            return new DelayedOnlineActionResult(true);
        }

        /// <summary>
        /// The fatal overloads differ only in how the notification is filled: a message formatter,
        /// or a callback that sets any notification fields.
        /// </summary>
        protected DelayedOnlineActionResult FatalError(Func<Resources, string> formatMessage = null, Exception error = null)
        {
            return new DelayedOnlineActionResult(false, formatMessage) { IsRetryable = false, Error = error };
        }

        protected DelayedOnlineActionResult FatalError(Action<UserNotification, Resources> addNotificationParameters = null, Exception error = null)
        {
            return new DelayedOnlineActionResult(false, null, addNotificationParameters) { IsRetryable = false, Error = error };
        }

        protected DelayedOnlineActionResult RetryableError(Exception error = null)
        {
            // With no formatter the notification message stays null.
            return new DelayedOnlineActionResult(false) { IsRetryable = true, Error = error };
        }

        protected DelayedOnlineActionResult RetryableError(Func<Resources, string> formatMessage = null, Exception error = null)
        {
            return new DelayedOnlineActionResult(false, formatMessage) { IsRetryable = true, Error = error };
        }
        protected DelayedOnlineActionResult RetryableError(Action<UserNotification, Resources> addNotificationParameters = null, Exception error = null)
        {
            return new DelayedOnlineActionResult(false, null, addNotificationParameters) { IsRetryable = true, Error = error };
        }
    }
    
    public class DelayedRepositoryActionQueue : Queue<DelayedOnlineAction>
    {
        public DelayedRepositoryActionQueue(IEnumerable<DelayedOnlineAction> actions) : base(actions) { }

        /// <summary>
        /// Scans in queue order and returns the first action of type T that matches the predicate,
        /// or null.
        /// </summary>
        public T FirstOrDefaultAction<T>(Func<T, bool> predicate) where T : DelayedOnlineAction
        {
            foreach (var action in this)
            {
                if (action is T request && predicate(request))
                {
                    return request;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares by reference, removes every occurrence, and rebuilds the queue in its original
        /// order.
        /// </summary>
        public void Remove(DelayedOnlineAction action)
        {
            if (action == null)
            {
                return;
            }
            var list = new List<DelayedOnlineAction>();
            foreach (var action2 in this)
            {
                if (action2 != action)
                {
                    list.Add(action2);
                }
            }
            this.Clear();
            list.ForEach(x => Enqueue(x));
        }
    }

    public class DelayedRepositoryActionList : List<DelayedOnlineAction>, ICacheable
    {
        public DateTimeOffset? CacheTime { get; set; }
        public bool IsStale { get; set; }
        /// <summary>
        /// Update does nothing for this list.
        /// </summary>
        public void Update<T>(T target) where T : ICacheable{}
    }

    public class DelayedOnlineActionResult
    {
        private readonly Func<Resources, string> formatMessage;

        private readonly Action<UserNotification, Resources> addNotificationParameters;

        public bool IsSuccess { get; set; }
        public bool IsRetryable { get; set; }
        public Exception Error { get; set; }

        public DelayedOnlineActionResult(bool success, Func<Resources, string> formatMessage = null, Action<UserNotification, Resources> addNotificationParameters = null)
        {
            IsSuccess = success;
            this.formatMessage = formatMessage;
            this.addNotificationParameters = addNotificationParameters;
        }

        public virtual UserNotification GetResultNotification(Resources res)
        {
            // The message is null when no formatter was given.
            var message = formatMessage?.Invoke(res);
            var notification = new UserNotification
            {
                CodedObjectId = -1, SourceObjectType = SourceObjectType.Unknown, Message = message, Title = res.GetText("OfflineOperationFailed")
            };
            // The callback runs after the defaults are set, so values it assigns, such as
            // CodedObjectId or Message, replace -1, Unknown and the formatted message.
            addNotificationParameters?.Invoke(notification, res);
            return notification;

        }
    }
}
