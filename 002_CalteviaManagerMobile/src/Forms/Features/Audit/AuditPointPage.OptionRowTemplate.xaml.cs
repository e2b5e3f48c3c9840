/*
 * Builds, in code, the visual tree for one option row of an audit point and returns it as the
 * row's template content. The row's bindings have no explicit source, so they read from the row's
 * own item: Name, MaxLines, MinimumHeight, Grade, IsSelected, IsSavingThisAnswer and the nested
 * Point flags. Tapping the answer badge or the yes/no image invokes the page's ChooseAnswerCommand
 * with that item as parameter. FindResource looks up the styles and converters, trying page
 * resources before application resources.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit {
    public partial class AuditPointPage : CalteviaContentPage {
        /// <summary>
        /// Each call creates a new, unshared set of elements: an outer vertical stack holding the
        /// option row and then a separator.
        /// </summary>
        private object LoadDataTemplate() {
            var root = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            var row = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness (16, 0, 0, 0)
            };
            // The row's height tracks the item's MinimumHeight rather than being fixed here.
            row.SetBinding (VisualElement.HeightRequestProperty, new Binding ("MinimumHeight"));

            var nameLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // If FindResource finds no key it returns null, and the cast then yields a null style
            // instead of throwing; a resource of the wrong type would throw InvalidCastException.
            var nameLabel = new Label {
                InputTransparent = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)FindResource ("FieldValue"),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameLabel.SetBinding (Label.TextProperty, new Binding ("Name"));
            nameLabel.SetBinding (Label.MaxLinesProperty, new Binding ("MaxLines"));

            var nameTap = new TapGestureRecognizer ();
            // Tapping the name runs the item's own ToggleOptionNameExpansion command, not a page
            // command.
            nameTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("ToggleOptionNameExpansion"));
            nameLabel.GestureRecognizers.Add (nameTap);

            // Negate turns "answers enabled" into "disabled", so the row dims to half opacity only
            // when answers are disabled. The comparison value is the string "True", which the
            // trigger matches against the bound bool.
            var labelTrigger = new DataTrigger (typeof (Label)) {
                Binding = new Binding ("Point.IsAnswersEnabled", converter: (IValueConverter)FindResource ("Negate")),
                Value = "True"
            };
            labelTrigger.Setters.Add (new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
            nameLabel.Triggers.Add (labelTrigger);

            nameLayout.Children.Add (nameLabel);
            row.Children.Add (nameLayout);

            var answerGrid = new Grid ();
            // One 72-unit column, with no rows or cell positions set, so the badge, the yes/no
            // image and the spinner all sit in the same cell, layered in the order they are added.
            answerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (72) });

            // This applies the label's dimming rule to the whole answer area.
            var gridTrigger = new DataTrigger (typeof (Grid)) {
                Binding = new Binding ("Point.IsAnswersEnabled", converter: (IValueConverter)FindResource ("Negate")),
                Value = "True"
            };
            gridTrigger.Setters.Add (new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
            answerGrid.Triggers.Add (gridTrigger);

            // The page is the source of the tap bindings below, since the template runs outside
            // the page's own binding scope.
            var pageRoot = AuditPointPageRoot;

            // The badge binds its visibility to the negated Point.IsYesNo and the image binds to
            // Point.IsYesNo directly, so for a given point only one of the two is shown.
            var badge = new Badge ();
            badge.SetValue (Badge.BadgeSizeProperty, BadgeSizes.Large);
            badge.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("IsSelected", converter: (IValueConverter)FindResource ("AuditPointBackgroundColor")));
            badge.SetBinding (Badge.TextColorProperty, new Binding ("IsSelected", converter: (IValueConverter)FindResource ("AuditPointTextColor")));
            badge.Margin = new Thickness (8, 10, 16, 10);
            badge.HorizontalOptions = LayoutOptions.Center;
            badge.VerticalOptions = LayoutOptions.Start;
            badge.SetBinding (Badge.ValueProperty, new Binding ("Grade"));
            badge.SetBinding (VisualElement.IsVisibleProperty, new Binding ("Point.IsYesNo", converter: (IValueConverter)FindResource ("Negate")));

            var badgeTap = new TapGestureRecognizer ();
            badgeTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.ChooseAnswerCommand", source: pageRoot));
            // The "." path passes the row's item itself, so the page command receives the chosen
            // option.
            badgeTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
            badge.GestureRecognizers.Add (badgeTap);
            answerGrid.Children.Add (badge);

            var yesNoImage = new AuditPointYesNoImage {
                HeightRequest = 40,
                Margin = new Thickness (8, 10, 16, 10)
            };
            yesNoImage.SetBinding (VisualElement.IsVisibleProperty, new Binding ("Point.IsYesNo"));
            yesNoImage.SetBinding (AuditPointYesNoImage.IsSelectedProperty, new Binding ("IsSelected"));
            yesNoImage.SetBinding (AuditPointYesNoImage.GradeProperty, new Binding ("Grade"));

            var yesNoTap = new TapGestureRecognizer ();
            yesNoTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.ChooseAnswerCommand", source: pageRoot));
            yesNoTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
            yesNoImage.GestureRecognizers.Add (yesNoTap);
            answerGrid.Children.Add (yesNoImage);

            var savingIndicator = new ActivityIndicator {
                Margin = new Thickness (0, 0, 8, 0),
                HeightRequest = 42,
                WidthRequest = 42,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Color = Color.White
            };
            savingIndicator.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsSavingThisAnswer"));
            // The spinner is always running, so only its IsSavingThisAnswer visibility binding
            // decides whether it appears over the answer control.
            savingIndicator.IsRunning = true;
            answerGrid.Children.Add (savingIndicator);

            row.Children.Add (answerGrid);
            root.Children.Add (row);

            // A separator is added below each row, inset 16 units on both sides.
            var separator = new SeparatorView {
                Margin = new Thickness (16, 8, 16, 0)
            };
            root.Children.Add (separator);

            return root;
        }

        /// <summary>
        /// Page resources are checked first, so a page-level key hides an application-level key of
        /// the same name. Null is returned when neither has the key or when Application.Current is
        /// null.
        /// </summary>
        private object FindResource (string key) {
            if (Resources != null && Resources.TryGetValue (key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
                return value;
            return null;
        }
    }
}
