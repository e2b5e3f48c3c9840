using System;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.ViewModels;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The bar of the main pages. Its buttons run the Navigate* commands of the page model it is
    /// bound to; the selected item's button does nothing unless the page is below that item.
    /// </summary>
    public class MainNavigationPanel : TabButtonSet
    {
        public MainNavigationPanel()
        {
            AddButton(MainNavigationItems.ObjectSelector, "PageNames_CodedObjects", m => m.NavigateToCodedObjects);
            AddButton(MainNavigationItems.MyTasks, "PageNames_OwnTasks", m => m.NavigateToOwnTasks);
            AddButton(MainNavigationItems.Notifications, "PageNames_Notifications", m => m.NavigateToNotifications);
        }

        public MainNavigationItems SelectedNavigationItem { get; set; }

        public bool IsSubNavigation { get; set; }

        void AddButton(MainNavigationItems item, string textKey, Func<ApplicationPageModel, ICommand> command)
        {
            var button = new TabButton { Text = App.CurrentApp?.Translations.GetText(textKey), AutomationId = textKey };
            button.Clicked += (s, e) =>
            {
                if (item != SelectedNavigationItem || IsSubNavigation)
                    (BindingContext is ApplicationPageModel model ? command(model) : null)?.Execute(null);
            };
            Children.Add(button);
        }

        public void UpdateStyle(CalteviaContentPage page)
        {
            BackgroundColor = page.GetControlBackgroundColor();
            SelectedIndex = (int)SelectedNavigationItem;
        }
    }
}
