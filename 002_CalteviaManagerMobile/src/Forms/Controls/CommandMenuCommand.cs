/*
 * Exposes a command menu as an ICommand for binding: it is executable when at least one option
 * accepts the parameter, and executing awaits the inherited ExecuteAsync.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public class CommandMenuCommand : CommandMenu<object>, ICommand
    {
        public CommandMenuCommand(string title, string cancel, params CommandMenuItem<object>[] options)
            : base(title, cancel, options)
        {
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A null options array and an empty one both give false.
            return options != null && options.Any(c => c.CanExecute(parameter));
        }

        /// <summary>
        /// Uses async void because ICommand.Execute must return void.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }
    }
}
