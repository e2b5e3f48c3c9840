/*
 * Models a named, numbered node in a chain of parents, where enumerating from a node walks its
 * ancestry.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class AssetTrail : Cacheable
    {
        public string Name { get; set; }
        public long Id { get; set; }
        public AssetTrail Parent { get; set; }

        /// <summary>
        /// Lazily yields this node first, then follows Parent until it is null, so the root comes
        /// last.
        /// </summary>
        public IEnumerable<AssetTrail> GetEnumerable()
        {
            AssetTrail current = this;
            while (current != null)
            {
                yield return current;
                current = current.Parent;
            }
        }
    }
}
