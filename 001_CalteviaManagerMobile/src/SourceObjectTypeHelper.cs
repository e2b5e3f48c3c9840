/*
 * Extension method giving a SourceObjectType's enum name with a "GMO_" prefix.
 */
namespace Caltevia.Manager.Mobile
{
    public static class SourceObjectTypeHelper
    {
        public static string MakeString(this SourceObjectType type)
        {
            return "GMO_" + type.ToString();
        }
    }
}
