/*
 * Implements IMessageCenter on top of Xamarin.Forms MessagingCenter. Sends are queued onto the
 * main thread, so subscriber callbacks run there and Send returns before delivery. Subscribe and
 * Unsubscribe call straight through on the calling thread.
 */
using System;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    public class FormsMessageCenter : IMessageCenter
    {
        public void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(sender, message, args));
        }

        /// <summary>
        /// A non-null source makes MessagingCenter invoke the callback only for messages sent by
        /// that object.
        /// </summary>
        public void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            MessagingCenter.Subscribe(subscriber, message, callback, source);
        }

        public void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            MessagingCenter.Subscribe(subscriber, message, callback, source);
        }
        

        /// <summary>
        /// Removal is keyed by subscriber, message and both type arguments, which must match those
        /// used when subscribing.
        /// </summary>
        public void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            MessagingCenter.Unsubscribe<TSender, TArgs>(subscriber, message);
        }
    }

}
