/*
 * Answers on an action. NotAnswered is zero and therefore the default.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum ActionAnswerType
    {
        NotAnswered,   // 0
        Approved,      // 1
        Rejected,      // 2
        Recommended,  // 3
        NotRecommended // 4
    }
}
