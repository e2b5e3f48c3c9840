/*
 * Fluent extensions that attach error handlers to a GMTry. Two of them show a toast on the main
 * thread, with either a localized or a given text, and the third logs the exception through
 * IErrorLogger. Each returns the same instance so calls can be chained.
 */
using Caltevia.Manager.Mobile.utils;
using Xamarin.Forms;
using Xamarin.Essentials;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Localization;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    public static class GMTryUIExtensions
    {
        private const string COMMON_ErrorMsgKey = "Common_OperationFailed";

        /**
         * Displays message provided by Resources using COMMON_ErrorMsgKey, if anything went wrong
         */
        public static GMTry WithErrorMessage(this GMTry self, IToast toast, Localization.Resources resources)
        {
            // If the resources or the toast are missing, no handler is registered and the instance
            // comes back unchanged.
            if (resources == null || toast == null) return self;
            
            // The text is looked up once here, when the handler is attached, not when the error
            // occurs.
            var message = resources.GetText(COMMON_ErrorMsgKey);
            self.OnError(ex => {
                MainThread.BeginInvokeOnMainThread(() => toast.ShowToast(message));
            });
            return self;
        }

        /**
         * Displays given message if something went wrong
         */
        public static GMTry WithErrorMessage(this GMTry self, IToast toast, string message)
        {
            // A null or empty message, or no toast, skips registration entirely.
            if (string.IsNullOrEmpty(message) || toast == null) return self;
            
            self.OnError(ex => {
                MainThread.BeginInvokeOnMainThread(() => toast.ShowToast(message));
            });
            return self;
        }

        public static GMTry LogError(this GMTry self)
        {
            self.OnError(ex =>
            {
                // The logger is looked up at error time; if no implementation is registered, the
                // null-conditional call makes the error go unlogged.
                Xamarin.Forms.DependencyService.Get<IErrorLogger>()?.Log(ex);
            });
            return self;
        }
    }
}
