/*
 * Lays tab buttons in a row and highlights one at a time. The selected index is kept in a field
 * and pushed to every tab whenever it changes, and also when a child is added. A click on a tab
 * selects that tab's position.
 */
using System;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A row of tab buttons; a clicked tab becomes the selected one.
    /// </summary>
    public class TabButtonSet : StackLayout
    {
        /// <summary>
        /// -1 means no tab is selected.
        /// </summary>
        int selectedIndex = -1;

        public TabButtonSet()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 0;
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                // An index outside the children's range leaves every tab unselected; children that
                // are not tab buttons are skipped but still take up a position.
                for (int i = 0; i < Children.Count; i++)
                    (Children[i] as TabButton)?.SetSelected(i == selectedIndex);
            }
        }

        protected override void OnAdded(View view)
        {
            base.OnAdded(view);
            if (view is TabButton button)
                button.Clicked += OnTabClicked;
            // Applies the stored index again, so a tab added after SelectedIndex was set still
            // shows its state, for example index 1 set before the second tab exists.
            SelectedIndex = selectedIndex;
        }

        protected override void OnRemoved(View view)
        {
            base.OnRemoved(view);
            // Removed tabs no longer change the selection.
            if (view is TabButton button)
                button.Clicked -= OnTabClicked;
        }

        void OnTabClicked(object sender, EventArgs e)
        {
            // The index counts all children, not only the tab buttons.
            SelectedIndex = Children.IndexOf((View)sender);
        }
    }
}
