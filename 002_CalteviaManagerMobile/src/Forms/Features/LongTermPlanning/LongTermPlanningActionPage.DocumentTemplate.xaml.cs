/*
 * Builds the row template for a planning action's document list. Each row shows a download icon
 * beside the file name, and a tap anywhere on the row runs the item's DownloadAndOpen command. All
 * bindings resolve against each row's item.
 */
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    public partial class LongTermPlanningActionPage
    {
        static DataTemplate CreateActionDocumentTemplate()
        {
            // The factory runs once per created row, so each row gets its own recognizer and
            // views.
            return new DataTemplate(() =>
            {
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Bound by name, so an item without DownloadAndOpen leaves taps doing nothing
                // rather than throwing.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "DownloadAndOpen");
                // Attaching the tap to the grid makes the icon and the name one touch target.
                var grid = new Grid
                {
                    Margin = new Thickness(0, 16, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(56) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    GestureRecognizers =
                    {
                        tap
                    }
                };
                // The name must match an embedded resource in this assembly, or no image is shown.
                var img = new Image
                {
                    Source = ImageSource.FromResource("Caltevia.Manager.Mobile.Forms.Images.download.png",
                                                      typeof(LongTermPlanningActionPage).Assembly),
                    Margin = new Thickness(8, 0, 8, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 32
                };
                img.SetValue(Grid.ColumnProperty, 0);
                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "FileName");
                // The star column takes whatever width remains after the fixed 56-unit icon
                // column.
                nameLabel.SetValue(Grid.ColumnProperty, 1);
                grid.Children.Add(img);
                grid.Children.Add(nameLabel);
                return grid;
            });
        }
    }
}
