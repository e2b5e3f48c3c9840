/*
 * Builds the task list row cells of the audit point page in code. The long-term planning and
 * service request loaders each build a new ViewCell per call, and the option loader hands the work
 * to the page. Row bindings such as Description and TaskTappedCommand resolve against each row's
 * binding context. The long-term planning row finds its styles by searching parentValues and then
 * the application resources, while the service request row asks the page through
 * root.FindResource.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public partial class AuditPointPage
    {
        private sealed partial class LongTermPlanningRowTemplateLoader
        {
            /// <summary>
            /// Searched in order by FindStyle, so an earlier element's style overrides a later one
            /// with the same key; it must be set before LoadDataTemplate runs, because iterating a
            /// null array throws.
            /// </summary>
            internal object[] parentValues;
            internal AuditPointPage root;

            internal object LoadDataTemplate()
            {
                // Every call builds a new tree, so no control is shared between rows.
                var cell = new ViewCell();

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0D
                };

                // Vertical with a fixed 60-unit height, so the image grid sits above the text line
                // rather than beside it.
                var content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0D,
                    HeightRequest = 60D,
                    Margin = new Thickness(16D, 0D, 16D, 0D)
                };
                var tap = new TapGestureRecognizer();
                // The path is relative to the row's binding context, so each item must expose
                // TaskTappedCommand; only the content area is tappable, not the separator.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "TaskTappedCommand");
                content.GestureRecognizers.Add(tap);

                var imageGrid = new Grid();
                // One 64-unit column holds the 40-unit image plus its 16-unit right margin: 40 +
                // 16 = 56 fits.
                imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64D) });
                var image = new LTPImage
                {
                    HeightRequest = 40D,
                    WidthRequest = 40D,
                    Margin = new Thickness(0D, 0D, 16D, 0D),
                    VerticalOptions = LayoutOptions.Start
                };
                // Styles come from FindStyle, so a page-level key can override the application
                // one.
                image.Style = FindStyle("TaskListImage");
                image.AutomationId = "TaskListImage";
                imageGrid.Children.Add(image);
                content.Children.Add(imageGrid);

                var texts = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0D
                };

                var description = new Label
                {
                    Margin = new Thickness(0D),
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                description.SetBinding(Label.TextProperty, "Description");
                // FillAndExpand lets the description take the spare width, which pushes the time
                // range and additional description to the right end of the horizontal text line.
                description.HorizontalOptions = LayoutOptions.FillAndExpand;
                description.Style = FindStyle("MainText");
                texts.Children.Add(description);

                var timeRange = new Label { Margin = new Thickness(0D) };
                timeRange.SetBinding(Label.TextProperty, "Timerange");
                timeRange.Style = FindStyle("SubText");
                timeRange.AutomationId = "TimeRange";
                texts.Children.Add(timeRange);

                var additionalDescription = new Label { Margin = new Thickness(0D) };
                additionalDescription.SetBinding(Label.TextProperty, "AdditionalDescription");
                additionalDescription.Style = FindStyle("SubText");
                additionalDescription.AutomationId = "AdditionalDescription";
                texts.Children.Add(additionalDescription);

                content.Children.Add(texts);
                row.Children.Add(content);

                // The 72-unit left inset is 16 (content margin) + 40 (image) + 16 (image margin),
                // so the separator starts where the text starts.
                var separator = new SeparatorView { Margin = new Thickness(72D, 10D, 0D, 0D) };
                row.Children.Add(separator);

                cell.View = row;
                return cell;
            }

            /// <summary>
            /// Returns the first style found under key in the Resources of a VisualElement from
            /// parentValues. If none has it, it reads Application.Current.Resources, whose indexer
            /// throws when the key is absent. A value that is not a Style makes the cast throw.
            /// </summary>
            private Style FindStyle(string key)
            {
                foreach (var parent in parentValues)
                {
                    // Entries that are not VisualElements, or that have no Resources, are skipped.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return (Style)value;
                }
                return (Style)Application.Current.Resources[key];
            }
        }

        private sealed partial class OptionRowTemplateLoader
        {
            internal object[] parentValues;
            internal AuditPointPage root;

            /// <summary>
            /// The option row is built by the page itself.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }

        /// <summary>
        /// The service request row of the task list: like the long-term planning row, with a task image that shows
        /// the request's type and status.
        /// </summary>
        private sealed class ServiceRequestRowTemplateLoader
        {
            internal object[] parentValues;
            internal AuditPointPage root;

            internal object LoadDataTemplate()
            {
                // The outer stack is vertical, so here the separator goes below the content,
                // unlike the horizontal outer row of the long-term planning row.
                var row = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0D };
                var content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0D,
                    HeightRequest = 60D,
                    Margin = new Thickness(16D, 0D, 16D, 0D)
                };
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "TaskTappedCommand");
                content.GestureRecognizers.Add(tap);

                // Only the height is set; the width comes from the style or the control itself.
                var image = new TaskImage
                {
                    HeightRequest = 40D,
                    Margin = new Thickness(0D, 0D, 16D, 0D),
                    VerticalOptions = LayoutOptions.Start,
                    Style = (Style)root.FindResource("TaskListImage"),
                    AutomationId = "TaskImage"
                };
                // Binding both Type and Status lets the image change with either value of the
                // request.
                image.SetBinding(TaskImage.TypeProperty, "Type");
                image.SetBinding(TaskImage.StatusProperty, "Status");
                content.Children.Add(image);

                var texts = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0D };
                var description = new Label
                {
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)root.FindResource("MainText"),
                    AutomationId = "MainText"
                };
                description.SetBinding(Label.TextProperty, "Description");
                texts.Children.Add(description);
                var serviceArea = new Label { Style = (Style)root.FindResource("SubText"), AutomationId = "IdAndServiceArea" };
                serviceArea.SetBinding(Label.TextProperty, "IdAndServiceArea");
                texts.Children.Add(serviceArea);
                content.Children.Add(texts);

                row.Children.Add(content);
                // Same 72-unit inset as the long-term planning separator, lining it up with the
                // text, but with no top margin.
                row.Children.Add(new SeparatorView { Margin = new Thickness(72D, 0D, 0D, 0D) });
                return new ViewCell { View = row };
            }
        }
    }
}
