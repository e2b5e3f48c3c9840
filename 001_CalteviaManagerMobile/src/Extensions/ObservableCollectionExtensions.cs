/*
 * Appends items to an ObservableCollection one at a time.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var t in items) 
                collection.Add(t);
        }
    }
}
