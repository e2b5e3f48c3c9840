/*
 * Wraps one attached image's name and raw bytes for binding, turning the bytes into a displayable
 * image source and opening an image viewer page when tapped.
 */
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using FreshMvvm;
using Caltevia.Manager.Mobile.Features.ImageViewer;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    public class AttachedImageVM : FreshBasePageModel
    {
        public string Name { get; set; }

        public byte[] Data { get; set; }

        public bool CanRemove { get; set; }

        public ImageSource ImageSource
		{
            get
			{
                if (Data != null)
                {
                    // The factory builds a fresh MemoryStream over Data on each call, so the image
                    // can be reloaded; with Data null, no image shows.
                    return ImageSource.FromStream(() => new MemoryStream(Data));
                }
                else
                {
                    return null;
                }
			}
		}

        public ICommand ImageTappedCommand
        {
            get
            {
                // Each access returns a new Command. Its handler passes an ImageViewerPageModel,
                // carrying the raw bytes and Name, to PushPageModel.
                return new Command(async() =>
                {
                    await CoreMethods.PushPageModel<ImageViewerPageModel>(new ImageViewerPageModel
                    {
                        ImageSource = Data,
                        Description = Name
                    });
                });
            }
        }
    }
}
