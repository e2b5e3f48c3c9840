/*
 * Shows the task and graph tabs of a portfolio. Each tab pushes its page model with Portfolio as
 * the init data, and the inner tab set highlights the clicked tab.
 */
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.Portfolio;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The tabs of a portfolio (tasks, graphs), like CodedObjectNavigationPanel for an object: a
    /// tab opens its page for Portfolio.
    /// </summary>
    public class PortfolioNavigationPanel : StackLayout
    {
        /// <summary>
        /// The inner set does the selection highlighting; this panel only adds the tabs and their
        /// click handlers.
        /// </summary>
        readonly TabButtonSet buttons = new TabButtonSet();

        public PortfolioNavigationPanel()
        {
            // Portfolio is read when the tab is clicked, not when the tab is built, so it may be
            // set after construction.
            buttons.Children.Add(CreateTab("PageNames_Tasks", (s, e) => App.CurrentApp.CoreMethods.PushPageModel<PortfolioTasksPageModel>(Portfolio, false, false)));
            buttons.Children.Add(CreateTab("PageNames_Graphs", (s, e) => App.CurrentApp.CoreMethods.PushPageModel<PortfolioGraphPageModel>(Portfolio, false, false)));
            Children.Add(buttons);
        }

        public PortfolioVM Portfolio { get; set; }

        /// <summary>
        /// Passes straight through to the inner tab set, so a page can mark its own tab as
        /// selected.
        /// </summary>
        public int SelectedIndex
        {
            get { return buttons.SelectedIndex; }
            set { buttons.SelectedIndex = value; }
        }

        static TabButton CreateTab(string key, System.EventHandler clicked)
        {
            // The key serves both as the translation key and as the AutomationId.
            var tab = new TabButton { Text = (string)new TranslateExtension { Text = key }.ProvideValue(null), AutomationId = key };
            tab.Clicked += clicked;
            return tab;
        }
    }
}
