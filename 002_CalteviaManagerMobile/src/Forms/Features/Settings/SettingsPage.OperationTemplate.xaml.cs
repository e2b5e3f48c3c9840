/*
 * Builds in code the card view for one operation record: a two-column grid of title and value
 * labels, wrapped in a styled frame inside a styled content view. Value labels bind to property
 * paths on the binding context the card inherits. Styles come from application resources by key.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Settings
{
	public partial class SettingsPage : Caltevia.Manager.Mobile.Forms.Pages.Shared.CalteviaContentPage
	{
		private sealed partial class OperationTemplate
		{
			internal object LoadDataTemplate ()
			{
				var grid = new Grid { RowSpacing = 0d };
				// The fixed 80-unit title column matches each title label's WidthRequest, and the
				// star column takes the remaining width.
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (80) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

				// No RowDefinitions are declared, so the grid adds rows 0 to 5 on demand as
				// children are placed.
				AddField (grid, 0, "Operation type:", "OperationType");
				AddField (grid, 1, "Overall status:", "OperationStatus");
				AddField (grid, 2, "Local status:", "OperationLocalStatus");
				AddField (grid, 3, "Remote status:", "OperationRemoteStatus");
				AddField (grid, 4, "Customer Id:", "Customer");
				AddField (grid, 5, "Data Ids:", "DataIds");

				var frame = new MaterialFrame {
					Style = FindStyle ("CardStyle"),
					Content = grid
				};

				var card = new ContentView {
					Style = FindStyle ("ContentViewCardStyle"),
					Content = frame
				};

				return card;
			}

			static void AddField (Grid grid, int row, string title, string path)
			{
				var titleLabel = new Label {
					Text = title,
					Margin = new Thickness (0d, 0d, 0d, 0d),
					Style = FindStyle ("FieldTitle"),
					BackgroundColor = Color.AliceBlue,
					WidthRequest = 80d
				};
				Grid.SetRow (titleLabel, row);
				Grid.SetColumn (titleLabel, 0);
				grid.Children.Add (titleLabel);

				var valueLabel = new Label {
					Margin = new Thickness (0d, 0d, 0d, 0d),
					Style = FindStyle ("FieldValue")
				};
				// The path resolves against the binding context, so a missing property leaves the
				// label empty.
				valueLabel.SetBinding (Label.TextProperty, new Binding (path));
				Grid.SetRow (valueLabel, row);
				Grid.SetColumn (valueLabel, 1);
				grid.Children.Add (valueLabel);
			}

			static Style FindStyle (string key)
			{
				object value = null;
				// Yields null when no application exists, the key is absent, or the resource is
				// not a Style.
				if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out value))
					return value as Style;
				return null;
			}
		}
	}
}
