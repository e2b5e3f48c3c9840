/*
 * Shows the image matching the bound audit point status, rebuilding the file name from the enum
 * name whenever Status changes.
 */
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The icon of an audit point: one image per status, e.g. auditpoint_finished.png.
    /// </summary>
    public class AuditPointImage : Image
    {
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(AuditPointStatus), typeof(AuditPointImage),
            AuditPointStatus.New, propertyChanged: (b, o, n) => ((AuditPointImage)b).Update());

        public AuditPointImage()
        {
            // Sets the image once up front, since propertyChanged does not fire while Status keeps
            // its New default.
            Update();
        }

        public AuditPointStatus Status
        {
            get { return (AuditPointStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        void Update()
        {
            // Invariant lower-casing turns New into auditpoint_new.png whatever the device
            // culture.
            Source = ImageSource.FromFile($"auditpoint_{Status}.png".ToLowerInvariant());
        }
    }
}
