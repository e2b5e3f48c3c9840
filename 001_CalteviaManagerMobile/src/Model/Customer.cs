/*
 * Customer id and name, settable only from within the assembly.
 */
using System;

namespace Caltevia.Manager.Mobile.Model
{
    public class Customer
    {
        public Guid CustomerGuid { get; internal set; }
        public string CustomerName { get; internal set; }
    }
}
