/*
 * Publish-subscribe messaging keyed by a message string and a sender type, with optional typed
 * arguments. Subscribers register an identity object and may pass a source sender, which defaults
 * to null. Unsubscribe takes the sender and argument type parameters together with the subscriber
 * and message.
 */
using System;


namespace Caltevia.Manager.Mobile.Services
{
    public interface IMessageCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args)
            where TSender : class;

        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null)
            where TSender : class;

        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null)
            where TSender : class;

        void Unsubscribe<TSender, TArgs>(object subscriber, string message)
            where TSender : class;
    }
}
