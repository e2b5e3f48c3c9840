/*
 * Walks up the Parent chain starting with the element itself and returns the first element of type
 * T, or null when the chain ends.
 */
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public static class VisualTreeExtensions
    {
        public static T FindFirstParentOfType<T>(this Element view) where T : Element
        {
            if (view == null)
            {
                return null;
            }

            if (view is T t)
            {
                return t;
            }

            return view.Parent.FindFirstParentOfType<T>();
        }
    }
}
