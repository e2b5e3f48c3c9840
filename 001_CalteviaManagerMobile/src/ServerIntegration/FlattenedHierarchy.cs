/*
 * Pairs an item with its depth in a flattened tree, starting at one.
 */
namespace Caltevia.Manager.Mobile.ServerIntegration;

public class FlattenedHierarchy<T>
{
    public T Item { get; set; }

    public int HierarchyLevel { get; set; } = 1;
}
