/*
 * Runs asynchronous work behind Xamarin.Forms commands so that failures are logged and shown to
 * the user as a toast instead of escaping. Every GMAsyncCommand constructor, including those in
 * the generic subclass, ends in the ones that route execution through SafeExecute and any
 * canExecute delegate through SafeCanExecute, which logs the error and answers false when the
 * delegate throws. GMAsyncCommand<T> screens the untyped command parameter before casting it for
 * typed delegates. GMObservableCommand subscribes to the observable each time it executes and
 * turns an error signal into the same log-and-toast handling, with the toast posted to the main
 * thread.
 */
using Caltevia.Manager.Mobile.Forms.Services;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Caltevia.Manager.Mobile.Services;
using System.Reactive.Linq;
using System.Reactive;
using Xamarin.Essentials;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
    public class GMAsyncCommand : Command
    {
        private const string COMMON_ErrorMsgKey = "Common_OperationFailed";
        protected readonly string errorMessage;

        public GMAsyncCommand(Func<object, Task> execute, string errorMessage = null) : base(
            execute: async o =>
            {
                // The lambda handed to Command returns no task, so the catch inside SafeExecute is
                // the only place a failure of the awaited delegate is handled.
                await SafeExecute(execute, o, errorMessage);
            })
        {
            // This check runs after the base constructor, but the captured delegate is only called
            // on execution, so a null still throws before any use.
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            this.errorMessage = errorMessage;
        }

        /// <summary>
        /// The chained constructor receives a non-null wrapper lambda even when execute is null, so
        /// this constructor's own check is what rejects the null.
        /// </summary>
        public GMAsyncCommand(Func<Task> execute, string errorMessage = null) : this(
            execute: async o =>
            {
                await execute();
            }, errorMessage: errorMessage)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        public GMAsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute, string errorMessage = null)
            : base(execute: async o =>
            {
                await SafeExecute(execute, o, errorMessage);
            },
            canExecute: o => SafeCanExecute(canExecute, o)
            )
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }

        }

        public GMAsyncCommand(Func<Task> execute, Func<bool> canExecute, string errorMessage = null) : this(
            execute: async o =>
            {
                await execute();
            },
            canExecute: o => canExecute(),
            errorMessage: errorMessage)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }
        }

        /// <summary>
        /// Awaits the delegate and, on any exception, logs it and shows a toast; the exception is
        /// not rethrown, so callers see normal completion.
        /// </summary>
        private static async Task SafeExecute(Func<object, Task> execute, object parameter, string errorMessage)
        {
            try
            {
                await execute(parameter);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IErrorLogger>()?.Log(ex);
                // errorMessage is a local copy, so the translated fallback is looked up on each
                // failure without altering the message captured by the command.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = App.CurrentApp.Translations.GetText(COMMON_ErrorMsgKey);
                }
                
                DependencyService.Get<IToast>()?.ShowToast(errorMessage);
            }

        }

        private static bool SafeCanExecute(Func<object, bool> canExecute, object parameter)
        {
            try
            {
                return canExecute(parameter);
            }
            catch (Exception ex)
            {
                var logger = DependencyService.Get<IErrorLogger>();
                // Takes the type name of the topmost page on the main page's navigation stack, or
                // null when there is no page or stack.
                var lastPageName = Xamarin.Forms.Application.Current.MainPage?.Navigation?.NavigationStack?.LastOrDefault()?.GetType().Name;
                string pageInfo = lastPageName;
                if (!string.IsNullOrEmpty(pageInfo))
                {
                    // For a top page of type OrdersPage the logged text becomes "Error in Command
                    // CanExecute method. Please, check this page's viewmodel OrdersPage to fix
                    // problem."
                    pageInfo = $"Please, check this page's viewmodel {pageInfo} to fix problem.";
                }
                logger?.Log(new Exception($"Error in Command CanExecute method. {pageInfo ?? string.Empty} ", ex));
                // Answering false leaves the command disabled rather than letting the exception
                // propagate.
                return false;
            }
        }

    }

    public class GMAsyncCommand<T> : GMAsyncCommand
    {
        public GMAsyncCommand(Func<T, Task> execute, string errorMessage = null)
            : base(execute: o => ExecuteIfValid(execute, o), errorMessage: errorMessage)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        public GMAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute, string errorMessage = null)
            : base(execute: o => ExecuteIfValid(execute, o), canExecute: o => IsValidParameter(o) && canExecute((T)o), errorMessage: errorMessage)
        {
            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }
        }

        /// <summary>
        /// An invalid parameter is skipped silently: the returned task completes and SafeExecute
        /// shows no error.
        /// </summary>
        public static async Task ExecuteIfValid(Func<T, Task> execute, object o)
        {
            if (IsValidParameter(o))
            {
                await execute((T)o);
            }
        }

        /// <summary>
        /// Examples: for T = int, null gives false; for T = int?, null gives true; for T = string,
        /// null gives true; for T = int, the string "5" fails the is check and gives false.
        /// </summary>
        private static bool IsValidParameter(object o)
        {
            if (o != null) // The parameter isn't null, so we don't have to worry whether null is a valid option
                return o is T; // The value isn't null, making sure it's (T)

            var t = typeof(T);

            if (Nullable.GetUnderlyingType(t) != null)
                return true; // Nullable<T>, so null is a valid value

            return !t.GetTypeInfo().IsValueType; // If T is a value type, null isn't valid
        }
    }

    public class GMObservableCommand : Command
    {
        const string COMMON_ErrorMsgKey = "Common_OperationFailed";

        /// <summary>
        /// This overload ignores the command parameter.
        /// </summary>
        public GMObservableCommand(Func<IObservable<Unit>> execute, string errorMessage = null) : base(() =>
        {
            ExecuteFunc(execute, errorMessage);

        })
        {
        }

        public GMObservableCommand(Func<object, IObservable<Unit>> execute, string errorMessage = null) : base(
            (object args) =>
        {
            ExecuteFunc(args, execute, errorMessage);

        })
        {
        }

        public GMObservableCommand(Func<object, IObservable<Unit>> execute, Func<object, bool> canExecute, string errorMessage = null) : base(
            (object args) =>
        {
            ExecuteFunc(args, execute, errorMessage);

        }, canExecute)
        {
        }

        private static void HandleError(Exception ex, string errorMessage)
        {
            DependencyService.Get<IErrorLogger>()?.Log(ex);

            if (string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = App.CurrentApp.Translations.GetText(COMMON_ErrorMsgKey);
            }

            // The observable may signal its error off the UI thread, so the toast is posted to the
            // main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IToast>()?.ShowToast(errorMessage);
            });
        }

        private static void ExecuteFunc(Func<IObservable<Unit>> execute, string errorMessage)
        {
            // Catch replaces an error with an empty sequence, so the handler-less Subscribe
            // completes instead of rethrowing the error from OnError.
            execute()
                    .Catch<Unit, Exception>(ex =>
                    {
                        HandleError(ex, errorMessage);
                        // The argument only fixes the element type; the sequence completes without
                        // emitting anything.
                        return Observable.Empty(Unit.Default);
                    })
                    .Subscribe();
        }

        private static void ExecuteFunc(object args, Func<object, IObservable<Unit>> execute, string errorMessage)
        {
            // Same flow as the parameterless overload, with the command parameter passed to the
            // delegate.
            execute(args)
                    .Catch<Unit, Exception>(ex =>
                    {
                        HandleError(ex, errorMessage);
                        return Observable.Empty(Unit.Default);
                    })
                    .Subscribe();
        }
    }
}
