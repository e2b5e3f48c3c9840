/*
 * Declares an empty generic class with no members or behavior.
 */
using Newtonsoft.Json;
using Nito.AsyncEx;

namespace Caltevia.Manager.Mobile.Operations
{
    public class MessageQueue<T>
    {
    }
}
