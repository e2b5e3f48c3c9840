/*
 * A named choice with a numeric id, and a separate selectable variant that carries its own name,
 * default flag and IsLast flag instead of inheriting NameBaseObject.
 */
using System.Diagnostics;

namespace Caltevia.Manager.Mobile.Model
{
    [DebuggerDisplay("{Id}: {Name}")]
    public class NameIdObject : NameBaseObject
    {
        public long Id { get; set; }
    }

    [DebuggerDisplay("{Id}: {Name}")]
    public class NameIdObjectSelectable
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool? IsDefault { get; set; }
        public bool IsLast { get; set; }

        /// <summary>
        /// Returns Name, matching NameBaseObject's display behaviour.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
