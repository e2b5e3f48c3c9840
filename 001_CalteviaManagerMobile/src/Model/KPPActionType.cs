/*
 * Separates an action from a project. Action is zero and the default.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum KPPActionType
    {
        Action,
        Project
    }
}
