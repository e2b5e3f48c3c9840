/*
 * Base for named choices with an optional default flag; ToString returns Name, which may be null.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class NameBaseObject
    {
        public string Name { get; set; }
        public bool? IsDefault { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
