/*
 * Looks up one numeric attribute of a favorite object by usage name, and returns null when the
 * object has no attribute list, no attribute with that name, or an attribute without a number
 * value.
 */
using System.Linq;
using Caltevia.Manager.Model.RestModel.BIM;
using Caltevia.Manager.Model.RestModel.KHP;
using Caltevia.Manager.Model.RestModel.KPP;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public static class FavoriteObjectHierarchyWithAttributesRmExtensions
    {
        public static decimal? GetAttributeNumberValue(this FavoriteObjectHierarchyWithAttributesRm codedObject, string attributeName)
        {
            var attributes = codedObject.Attributes;
            if (attributes == null)
            {
                return default;
            }

            return attributes
                .FirstOrDefault(a => a.AttributeUsageName == attributeName)?.AttributeNumberValue;
        }
    }
}
