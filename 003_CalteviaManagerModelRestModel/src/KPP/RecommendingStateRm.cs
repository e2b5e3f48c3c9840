/*
 * Recommendation outcome, with Undefined as the zero default value.
 */
namespace Caltevia.Manager.Model.RestModel.KPP
{
    public enum RecommendingStateRm
    {
        Undefined = 0,
        Recommended = 1,
        NotRecommended = 2
    }
}
