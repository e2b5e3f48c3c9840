/*
 * Turns a tree of IHierarchy items into a flat, depth-first sequence tagged with levels 1 to 3,
 * sorting each sibling group by the given key.
 */
using System.Collections.Generic;
using System.Linq;
using Caltevia.Manager.Model.RestModel.KPP;

namespace Caltevia.Manager.Mobile.ServerIntegration;

public static class FlattenedHierarchyHelper
{
    /// <summary>
    /// Output is lazy and pre-order, so a parent is yielded before its sorted children. Items below
    /// the third level are left out, and a null Children list counts as having no children.
    /// </summary>
    public static IEnumerable<FlattenedHierarchy<T>> Flatten<T, TKey>(this IEnumerable<T> items,
        System.Func<T, TKey> orderBy) where T : IHierarchy<T>
    {
        foreach (var item in items.OrderBy(orderBy))
        {
            yield return new FlattenedHierarchy<T> { HierarchyLevel = 1, Item = item };

            if (item.Children != null)
            {
                foreach (var child in item.Children.OrderBy(orderBy))
                {
                    yield return new FlattenedHierarchy<T> { HierarchyLevel = 2, Item = child };

                    if (child.Children != null)
                    {
                        foreach (var grandChild in child.Children.OrderBy(orderBy))
                        {
                            yield return new FlattenedHierarchy<T> { HierarchyLevel = 3, Item = grandChild };
                        }
                    }
                }
            }
        }
    }
}
