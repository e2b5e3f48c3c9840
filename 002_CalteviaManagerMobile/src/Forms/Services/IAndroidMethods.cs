/*
 * Platform contract with a single call that closes the app.
 */
namespace Caltevia.Manager.Mobile.Forms.Services
{
    public interface IAndroidMethods
    {
        void CloseApp();
    }
}
