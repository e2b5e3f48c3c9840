/*
 * Lays out one row per file of the bound list view model, followed by an add button shown only
 * while the view model allows adding. The list and the add button bind against the view's own
 * BindingContext. Each file row binds against its own file view model for its thumbnail, loading
 * spinner and remove button. The button texts and image are plain properties, not bound.
 */
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The attachments of a DocumentFileListViewVM (its BindingContext): a row per file with its
    /// thumbnail (a tap shows the file) and a remove button, and an add button below.
    /// </summary>
    public class DocumentFileListView : StackLayout
    {
        readonly Button addButton = new Button { HorizontalOptions = LayoutOptions.Start };

        public DocumentFileListView()
        {
            var files = new RepeaterView { ItemTemplate = new DataTemplate(CreateFileView) };
            files.SetBinding(RepeaterView.ItemsSourceProperty, nameof(DocumentFileListViewVM.DocumentFiles));
            addButton.SetBinding(IsVisibleProperty, nameof(DocumentFileListViewVM.CanAddDocumentFile));
            // A click does nothing when the BindingContext is not a DocumentFileListViewVM.
            addButton.Clicked += (s, e) => (BindingContext as DocumentFileListViewVM)?.AddDocumentFileCommand.Execute(null);
            Children.Add(files);
            Children.Add(addButton);
        }

        public ImageSource AddButtonImage
        {
            get { return addButton.ImageSource; }
            set { addButton.ImageSource = value; }
        }

        public string AddButtonText
        {
            get { return addButton.Text; }
            set { addButton.Text = value; }
        }

        /// <summary>
        /// Read each time a file row is built, so setting it later leaves rows already built with
        /// the old text.
        /// </summary>
        public string RemoveButtonText { get; set; }

        View CreateFileView()
        {
            var thumbnail = new Image { WidthRequest = 64, HeightRequest = 64, Aspect = Aspect.AspectFill };
            thumbnail.SetBinding(Image.SourceProperty, nameof(DocumentFileVM.Thumbnail));
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DocumentFileVM.ThumbnailTappedCommand));
            thumbnail.GestureRecognizers.Add(tap);

            // The spinner is shown and running only while the file's IsLoading is true.
            var loading = new ActivityIndicator { VerticalOptions = LayoutOptions.Center };
            loading.SetBinding(ActivityIndicator.IsRunningProperty, nameof(DocumentFileVM.IsLoading));
            loading.SetBinding(IsVisibleProperty, nameof(DocumentFileVM.IsLoading));

            var remove = new Button { Text = RemoveButtonText, VerticalOptions = LayoutOptions.Center };
            remove.SetBinding(Button.CommandProperty, nameof(DocumentFileVM.RemoveDocumentFileCommand));
            remove.SetBinding(IsVisibleProperty, nameof(DocumentFileVM.CanRemoveDocumentFile));

            return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { thumbnail, loading, remove } };
        }
    }
}
