/*
 * Object types a service request may target. All is zero and the default.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum AllowedObjectTypesForServiceRequest
    {
        All = 0, Facility = 1, Building = 2
    }
}
