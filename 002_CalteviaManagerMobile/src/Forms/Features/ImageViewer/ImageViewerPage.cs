using System.IO;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Features.ImageViewer
{
    /// <summary>
    /// The page of ImageViewerPageModel: its description as the title and the image fitted to the
    /// screen. Built when it appears, since the model gets its data after the binding.
    /// </summary>
    public class ImageViewerPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var model = (ImageViewerPageModel)BindingContext;
            Title = model.Description;
            Content = new Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromStream(() => new MemoryStream(model.ImageSource)) };
        }
    }
}
