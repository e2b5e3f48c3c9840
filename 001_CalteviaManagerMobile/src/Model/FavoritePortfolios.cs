/*
 * Cached set of favorite portfolios that answers lookups for coded objects by customer and id.
 * Each query filters portfolios by customer and searches their trees through
 * Portfolio.FindCodedObject, which also sets the found node's ParentPortfolio. GetObjectHierarchy
 * turns one object and its neighbours into a flat list of ids and types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Model
{
    public class FavoritePortfolios : Cacheable
    {
        public IList<Portfolio> Portfolios { get; set; }

        /// <summary>
        /// Lazily yields each portfolio of the customer whose tree holds the object; the searches
        /// run when the result is enumerated, not at the call.
        /// </summary>
        public IEnumerable<Portfolio> FindPortfoliosContainingObject(long codedObjectId, Guid customerId)
        {
            return Portfolios
                .Where(p => p.CustomerId == customerId)
                .Where(p => p.FindCodedObject(codedObjectId) != null);
        }

        /// <summary>
        /// The list starts with the object itself; a facility adds its direct children, a site adds
        /// its parent when one exists, and other types add nothing. An unknown id gives an empty
        /// sequence; a facility with two children gives three items.
        /// </summary>
        public IEnumerable<ObjectHierarchyItem> GetObjectHierarchy(long codedObjectId, Guid customerId)
        {
            CodedObject obj = null;
            CodedObject parent = null;

            // Stops at the first portfolio holding the object, and looks for the parent only in
            // that portfolio.
            foreach (var p in this.Portfolios.Where(pf => pf.CustomerId == customerId))
            {
                obj = p.FindCodedObject(codedObjectId);
                if (obj != null)
                {
                    parent = p.FindParentFor(obj);
                    break;
                }
            }

            if (obj == null)
            {
                return Enumerable.Empty<ObjectHierarchyItem>();
            }

            var hierarchy = new List<ObjectHierarchyItem>
            {
                new ObjectHierarchyItem
                {
                    ObjectId = codedObjectId,
                    ObjectType = obj.Type
                }
            };

            if (obj.Type == CodedObjectTypes.Facility)
            {
                // Adds direct children only, not deeper descendants; ChildObjects must be non-null
                // here.
                hierarchy.AddRange(obj.ChildObjects.Select(co => 
                    new ObjectHierarchyItem
                    {
                        ObjectId = co.ObjectId,
                        ObjectType = co.Type
                    }));
            } 
            else if (obj.Type == CodedObjectTypes.Site && parent != null)
            {
                hierarchy.Add(new ObjectHierarchyItem
                {
                    ObjectId = parent.ObjectId,
                    ObjectType = parent.Type
                });
            }

            return hierarchy;
        }

        /// <summary>
        /// First match across the customer's portfolios in list order, or null.
        /// </summary>
        public CodedObject FindCodedObject(Guid customerId, long codedObjectId)
        {
            return this.Portfolios
                .Where(p => p.CustomerId == customerId)
                .Select(p => p.FindCodedObject(codedObjectId))
                .Where(p => p != null)
                .FirstOrDefault();
        }

        public class ObjectHierarchyItem
        {
            public long ObjectId { get; set; }
            public CodedObjectTypes ObjectType { get; set; }
        }
    }
}
