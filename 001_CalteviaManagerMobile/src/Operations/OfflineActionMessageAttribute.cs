/*
 * Class attributes that carry a message resource key and a flag for suppressing that message; the
 * offline variant defaults the key to "OfflineOperationAddedToQueue" and passes both values to its
 * base.
 */
using System;

namespace Caltevia.Manager.Mobile.Operations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class OfflineActionMessageAttribute : ActionMessageAttribute
    {
        public OfflineActionMessageAttribute(string MessageResourceKey = "OfflineOperationAddedToQueue", bool IgnoreMessage = false) : base(MessageResourceKey, IgnoreMessage)
        {
            // These assignments repeat what the base constructor already stored, so the property
            // values are the same either way.
            this.MessageResourceKey = MessageResourceKey;
            this.IgnoreMessage = IgnoreMessage;
        }
    }

    public class ActionMessageAttribute : Attribute
    {
        public ActionMessageAttribute(string MessageResourceKey, bool IgnoreMessage)
        {
            this.MessageResourceKey = MessageResourceKey;
            this.IgnoreMessage = IgnoreMessage;
        }

        public string MessageResourceKey { get; set; }

        public bool IgnoreMessage { get; set; }
    }
}
