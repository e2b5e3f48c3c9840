/*
 * Service request phases, with Undefined as the zero default value.
 */
namespace Caltevia.Manager.Model.RestModel.PPP
{
    public enum ServiceRequestPhaseRm
    {
        Undefined = 0,
        New = 1,
        UnderProgress = 2,
        Defined = 3
    }
}
