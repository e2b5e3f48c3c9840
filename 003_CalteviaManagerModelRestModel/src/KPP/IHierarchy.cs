/*
 * Tree node contract: Id plus optional ParentId, with settable children of type T.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    public interface IHierarchy<T>
    {
        long Id { get; }
        long? ParentId { get; }
        ICollection<T> Children { get; set; }
    }
}
