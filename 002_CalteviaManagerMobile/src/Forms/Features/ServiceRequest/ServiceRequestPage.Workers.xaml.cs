/*
 * Builds the Xamarin.Forms item template that renders one comment on the service request page. The
 * template is a styled material frame wrapping a two-row grid, with author and time on the first
 * row and the comment text on the second. The worker and order arrival methods take a name or a
 * time from their callers.
 */
#pragma warning disable RCS1036 // Remove unnecessary blank line.

using System;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    /// <summary>
    /// Service request page.
    /// </summary>
    public partial class ServiceRequestPage : CalteviaContentPage
    {
#pragma warning restore RCS1036 // Remove unnecessary blank line.

        #region Attributes.

        #endregion.

        // -------------------------------------------------------------------

        #region Methods
        /// <summary>
        /// Workers the arrived.
        /// </summary>
        /// <param name="worker">Worker.</param>
        /// <param name="date">Date.</param>
        public void WorkerArrived (string worker, DateTime date)
        {
        }

        /// <summary>
        /// Commences the worker.
        /// </summary>
        /// <param name="worker">Worker.</param>
        /// <param name="date">Date.</param>
        public void WorkCommenced(string worker, DateTime date)
        {
        }

        /// <summary>
        /// Orders the has arrived.
        /// </summary>
        /// <param name="arrivedAt">Arrived at.</param>
        public void OrderHasArrived(DateTime arrivedAt)
        {
        }

        /// <summary>
        /// Creates the template for a single comment.
        /// </summary>
        /// <returns>The comment template.</returns>
        private DataTemplate CreateCommentTemplate()
        {
            // The factory lambda runs once for each item the template is applied to, so every
            // comment gets its own frame, grid and labels, with styles fetched by key through
            // FindStyle each time.
            return new DataTemplate(() =>
            {
                var frame = new MaterialFrame
                {
                    Style = FindStyle("CommentStyleMaterial")
                };

                // Column 0 is Star and takes all width left over, while column 1 is Auto and takes
                // only what the time needs. A long author name therefore shrinks before the time
                // does. Both rows size to their content.
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var commentedBy = new Label
                {
                    Style = FindStyle("CommentTitle"),
                    AutomationId = "CommentTitle_1"
                };
                Grid.SetColumn(commentedBy, 0);
                Grid.SetRow(commentedBy, 0);
                // Binding paths resolve against each item's BindingContext, so items need
                // CommentedBy, CommentedAt and CommentText properties. A missing property leaves
                // its label blank instead of throwing.
                commentedBy.SetBinding(Label.TextProperty, "CommentedBy");
                grid.Children.Add(commentedBy);

                var commentedAt = new Label
                {
                    Style = FindStyle("CommentTitle"),
                    AutomationId = "CommentTitle_2",
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(commentedAt, 1);
                Grid.SetRow(commentedAt, 0);
                commentedAt.SetBinding(Label.TextProperty, "CommentedAt");
                grid.Children.Add(commentedAt);

                var commentText = new Label
                {
                    Style = FindStyle("CommentText"),
                    AutomationId = "CommentText"
                };
                Grid.SetColumn(commentText, 0);
                // Spanning both columns lets the body text use the full width under the two header
                // labels.
                Grid.SetColumnSpan(commentText, 2);
                Grid.SetRow(commentText, 1);
                commentText.SetBinding(Label.TextProperty, "CommentText");
                grid.Children.Add(commentText);

                // The frame is returned as the template's root view.
                frame.Content = grid;
                return frame;
            });
        }
        #endregion

        // UI EVENTS
        #region Event handlers

        #endregion
    }
}
