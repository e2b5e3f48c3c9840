/*
 * Class-only attribute that passes a message resource key and an ignore flag straight to
 * ActionMessageAttribute.
 */
namespace Caltevia.Manager.Mobile.Operations
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public class OnlineActionMessageAttribute : ActionMessageAttribute
    {
        /// <summary>
        /// Omitted arguments become an empty key and false.
        /// </summary>
        public OnlineActionMessageAttribute(string MessageResourceKey = "", bool IgnoreMessage = default) : base(MessageResourceKey, IgnoreMessage)
        {
        }
    }
}
