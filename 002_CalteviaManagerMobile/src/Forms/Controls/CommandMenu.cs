/*
 * Shows an action sheet listing only the menu items whose CanExecute accepts the parameter, runs
 * the chosen item's async function and returns its result. Items are keyed by their button text.
 * CommandMenuCommandItem wraps an ICommand as an item whose result is null.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    //A command menu with custom commands.
    public class CommandMenu<T>
    {
        protected CommandMenuItem<T>[] options;

        private readonly string title;
        private readonly string cancel;

        public CommandMenu(string title, string cancel, params CommandMenuItem<T>[] options)
        {
            this.title = title;
            this.cancel = cancel;
            this.options = options;
        }

        public async Task<T> ExecuteAsync(object parameter)
        {
            var matches = options.Where(c => c.CanExecute(parameter));
            // ToDictionary throws if two executable items share the same button text.
            var commandOptions = matches.ToDictionary(key => key.SelectButtonText);
            string selected = await App.CurrentApp.CoreMethods.DisplayActionSheet(title, cancel, null, commandOptions.Keys.ToArray());

            // A null result or any text that is not an item key, such as the cancel button, falls
            // through to default(T).
            if (selected != null && commandOptions.ContainsKey(selected))
            {
                return await commandOptions[selected].ExecuteAsync(parameter);
            }

            return default(T);
        }
    }

    public class CommandMenuItem<T>
    {
        internal Func<object, Task<T>> ExecuteAsync;
        internal Func<object, bool> CanExecute;
        internal string SelectButtonText { get; set; }

        public CommandMenuItem(string resourceKey, Func<object, Task<T>> execute, Func<object, bool> canExecute)
        {
            this.ExecuteAsync = execute;
            this.CanExecute = canExecute;
            this.SelectButtonText = resourceKey;
        }
    }

    public class CommandMenuCommandItem : CommandMenuItem<object>
    {
        /// <summary>
        /// The command runs synchronously, and the completed task always yields null.
        /// </summary>
        public CommandMenuCommandItem(string resourceKey, ICommand command) : base(resourceKey, o => { command.Execute(o); return Task.FromResult<object>(null); },
            o => command.CanExecute(o))
        {
        }
    }
}
