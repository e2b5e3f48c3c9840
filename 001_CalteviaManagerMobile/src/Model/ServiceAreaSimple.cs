/*
 * A service area reduced to its id and name.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class ServiceAreaSimple
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
