using FreshMvvm;

namespace Caltevia.Manager.Mobile.Features.ImageViewer
{
    /// <summary>
    /// One image shown full screen. Callers push it with another instance that carries the image
    /// bytes and the description, or push a filled instance directly.
    /// </summary>
    public class ImageViewerPageModel : FreshBasePageModel
    {
        public string Description { get; set; }

        public byte[] ImageSource { get; set; }

        public override void Init(object initData)
        {
            if (initData is ImageViewerPageModel data)
            {
                Description = data.Description;
                ImageSource = data.ImageSource;
            }
        }
    }
}
