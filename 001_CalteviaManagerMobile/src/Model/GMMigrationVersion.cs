/*
 * Cached wrapper around a single migration number.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class GMMigrationVersion : Cacheable
    {
        public long MigrationNumber { get; set; }
    }
}
