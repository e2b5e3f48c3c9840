/*
 * Cached portfolio of one customer, holding a tree of coded objects and the allowed processes.
 * Both searches walk the tree depth first in list order, recursing into ChildObjects, so every
 * node needs a non-null ChildObjects list. FindCodedObject also records this portfolio on the node
 * it returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Caltevia.Manager.Mobile.Model
{
    [DebuggerDisplay("{CustomerName}({CustomerId.ToString()()}) - {PortfolioId}")]
    public class Portfolio : Cacheable
    {
        public Guid CustomerId { get; set; }
        public string CustomerName { get; set; }
        public long PortfolioId { get; set; }
        public string Name { get; set; }
        public IList<CodedObject> CodedObjects { get; set; }

        public IList<Process> AllowedProcesses { get; set; }

        /// <summary>
        /// Returns the first node with the id, or null; a match that has no ParentPortfolio gets
        /// this portfolio, so lookups fill that link as a side effect.
        /// </summary>
        public CodedObject FindCodedObject(long codedObjectId)
        {
            return FindCodedObjectCore(codedObjectId, this.CodedObjects);
        }

        private CodedObject FindCodedObjectCore(long codedObjectId, IEnumerable<CodedObject> objects)
        {
            foreach (var o in objects)
            {
                // A node is checked before its children, so it wins over a descendant with the
                // same id.
                if (o.ObjectId == codedObjectId)
                {
                    if (o.ParentPortfolio == null)
                    {
                        o.ParentPortfolio = this;
                    }
                    return o;
                }
                
                var co = FindCodedObjectCore(codedObjectId, o.ChildObjects);
                if (co != null)
                    return co;
            }

            return null;
        }

        /// <summary>
        /// Returns the node whose ChildObjects holds o, or null for a top-level or absent object.
        /// CodedObject declares no Equals, so Contains compares references, and o must be a node
        /// from this same tree.
        /// </summary>
        public CodedObject FindParentFor(CodedObject o)
        {
            return FindParentCore(o, this.CodedObjects);
        }

        private CodedObject FindParentCore(CodedObject o, IEnumerable<CodedObject> codedObjects)
        {
            foreach (var co in codedObjects)
            {
                if (co.ChildObjects.Contains(o))
                {
                    return co;
                }

                var p = FindParentCore(o, co.ChildObjects);
                if (p != null)
                {
                    return p;
                }
            }

            return null;
        }
    }
}
