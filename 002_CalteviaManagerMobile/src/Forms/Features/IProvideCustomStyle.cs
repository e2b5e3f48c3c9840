/*
 * Contract for pages supplying style overrides: a navigation icon, a background colour and an
 * optional overflow menu colour.
 */
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features
{
    internal interface IProvideCustomStyle
    {
        bool ShowNavigationIcon { get; }

        bool HasOverridenBackground { get; }

        Color OverridenBackground { get; }

        Color? ToolBarOverflowMenuColor { get; }
    }
}
