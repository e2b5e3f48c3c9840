/*
 * Procedure kinds. Undefined is zero, so unset values read as undefined.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum KPPProcedureType
    {
        Undefined,
        Procedure,
		StandardAction
    }
}
