/*
 * Contract for showing a short text message to the user as a toast.
 */
namespace Caltevia.Manager.Mobile.Forms.Services
{
    public interface IToast
    {
        void ShowToast(string message);
    }
}
