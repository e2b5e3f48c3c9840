/*
 * Distinguishes coded object view models for a facility from those for a building.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public enum CodedObjectVMType
    {
        Facility,
        Building
    }
}
