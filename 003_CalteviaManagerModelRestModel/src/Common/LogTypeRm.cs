/*
 * Kinds of usage log entry, such as page views, popups, reports, errors and user emails sent,
 * coded 0 to 11.
 */
namespace Caltevia.Manager.Model.RestModel.Common
{
    public enum LogTypeRm
    {
        PageProcess = 0,
        ObjectID = 1,
        DatabaseID = 2,
        UserUpdateEmailSend = 3,
        UserCreateEmailSend = 4,
        UserForgotPasswordEmailSend = 5,
        Browser = 6,
        PageReport = 7,
        PagePopup = 8,
        PageNotKnown = 9,
        PageError = 10,
        MobilePage = 11
    }
}
