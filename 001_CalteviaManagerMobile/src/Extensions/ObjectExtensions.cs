/*
 * Reflection helpers on any object: one builds a snapshot of its property values, and one finds an
 * attribute on its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class ObjectExtensions
    {
        public static IDictionary<string, object> ToDictionary(this object obj)
        {
            // Keys are property names and values are read from obj when this is called, so later
            // changes to obj are not reflected.
            return obj.GetType().GetRuntimeProperties().ToDictionary(p => p.Name, p => p.GetValue(obj));
        }

        public static T GetCustomAttribute<T>(this object obj) where T : Attribute
        {
            // Inherited attributes are included. Null is returned when none is found, and only the
            // first is returned when several exist.
            return obj.GetType().GetTypeInfo().GetCustomAttributes<T>(true).FirstOrDefault();
        }
    }
}
