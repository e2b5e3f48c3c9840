/*
 * Action class with an optional id, a name and an abbreviation.
 */
using System.Diagnostics;

namespace Caltevia.Manager.Mobile.Model
{
    [DebuggerDisplay("Acton class {Name}")]
    public class KPPActionClass
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
    }
}
