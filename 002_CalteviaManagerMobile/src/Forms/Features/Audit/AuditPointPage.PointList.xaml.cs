/*
 * Builds the audit page's point list in code and pages it in as the user scrolls. Each row shows a
 * task image bound to the item's type and status, a description of up to two lines, and a
 * service-area line below it. A tap gesture on the row is bound to the item's tap command. Scroll
 * events pass the vertical offset to the page's view model, and the release handler detaches that
 * scroll handler and cancels pending service calls.
 */
using System;
using System.ComponentModel;
using Caltevia.Manager.Mobile.Core.Services.Interfaces;
using Caltevia.Manager.Mobile.Core.ViewModels;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
#pragma warning disable 612
    public partial class AuditPointPage : CalteviaContentPage
    {
        public AuditPointPage()
        {

            // InitializeComponent must run first, because lstPoints and scroll are created from
            // the XAML and are used just below.
            InitializeComponent();

            RefreshAppThemeResources();

            // The factory runs for each row the list creates, so every row gets its own controls.
            // Its bindings resolve against that row's item, whose members are named from
            // AuditPointViewModel.
            lstPoints.ItemTemplate = new DataTemplate(() =>
            {
                var container = new StackLayout();
                container.Orientation = StackOrientation.Vertical;
                container.Spacing = 0;

                var innerContainer = new StackLayout();
                innerContainer.Orientation = StackOrientation.Horizontal;
                innerContainer.Spacing = 0;
                innerContainer.HeightRequest = 60;
                innerContainer.Margin = new Thickness(16, 0, 16, 0);

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AuditPointViewModel.TaskTappedCommand));
                innerContainer.GestureRecognizers.Add(tap);

                var imageCheckContainer = new Grid();
                // This fixed 64-unit column holds the 40-high image plus its 16-unit right margin,
                // so the text starts at the same place in every row.
                imageCheckContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });

                var image = new TaskImage();
                image.HeightRequest = 40;
                image.Margin = new Thickness(0, 0, 16, 0);
                image.VerticalOptions = LayoutOptions.Start;
                // The style keys are looked up when a row is built, so they must already be in the
                // application resources by then.
                image.Style = (Style)Application.Current.Resources["TaskListImage"];
                image.SetBinding(TaskImage.TypeProperty, nameof(AuditPointViewModel.Type));
                image.SetBinding(TaskImage.StatusProperty, nameof(AuditPointViewModel.Status));
                image.AutomationId = "TaskImage";
                imageCheckContainer.Children.Add(image);
                innerContainer.Children.Add(imageCheckContainer);

                var infoContainer = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };
                // MaxLines and tail truncation cap long descriptions at two lines, which keeps
                // them inside the row's 60-unit height request.
                var description = new Label { Margin = new Thickness(0), MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation };
                description.SetBinding(Label.TextProperty, nameof(AuditPointViewModel.Description));
                description.Style = (Style)Application.Current.Resources["MainText"];
                description.HorizontalOptions = LayoutOptions.FillAndExpand;
                description.AutomationId = "MainText";
                infoContainer.Children.Add(description);


                var instructions = new Label { Margin = new Thickness(0) };
                instructions.SetBinding(Label.TextProperty, nameof(AuditPointViewModel.ServiceArea));
                instructions.Style = (Style)Application.Current.Resources["SubText"];
                infoContainer.Children.Add(instructions);
                innerContainer.Children.Add(infoContainer);

                container.Children.Add(innerContainer);
                var separator = new Controls.SeparatorView { Margin = new Thickness(72, 0, 0, 0) };
                container.Children.Add(separator);

                return new ViewCell { View = container };
            });

            scroll.Scrolled += Scroll_Scrolled;
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // The pattern check makes scrolling do nothing unless the page's binding context is an
            // AuditPointsViewModel.
            if (BindingContext is AuditPointsViewModel viewModel)
            {
                // The absolute ScrollY is passed on, and the view model decides whether more items
                // are needed.
                viewModel.LoadMore(e.ScrollY);
            }
        }

        private void CustomContentView_Released(object sender, EventArgs e)
        {
            // Detaching first stops further LoadMore calls once the view is released. The
            // null-conditional call skips cancelling when no cancel service is set.
            scroll.Scrolled -= Scroll_Scrolled;
            BasePageViewModel.CancelService?.CancelAll();
        }
    }
}
