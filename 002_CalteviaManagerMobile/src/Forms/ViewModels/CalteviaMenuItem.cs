/*
 * Describes a menu or toolbar entry. Only Command is a bindable property, so only it takes part in
 * Xamarin.Forms binding and change notification, while Label, Icon, Order and CommandPropertyName
 * are plain properties.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
    public class CalteviaMenuItem : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CalteviaMenuItem), null);

        public String Label { get; set; }
        public String Icon { get; set; }
        public ToolbarItemOrder Order { get; set; }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); } 

        public string CommandPropertyName { get; set; }
    }
}
