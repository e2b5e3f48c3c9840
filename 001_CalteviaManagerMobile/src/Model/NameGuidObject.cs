/*
 * A named choice identified by a Guid.
 */
using System;
using System.Diagnostics;

namespace Caltevia.Manager.Mobile.Model
{
    [DebuggerDisplay("{Guid}: {Name}")]
    public class NameGuidObject : NameBaseObject
    {
        public Guid Guid { get; set; }
    }
}
