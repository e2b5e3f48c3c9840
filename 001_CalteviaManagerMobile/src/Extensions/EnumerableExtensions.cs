using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item at once and hands back the items it ran on.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            var done = new List<T>();
            foreach (var item in items)
            {
                action(item);
                done.Add(item);
            }
            return done;
        }
    }
}
