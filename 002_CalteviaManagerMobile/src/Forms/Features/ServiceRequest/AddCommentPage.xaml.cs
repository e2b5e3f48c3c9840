using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    /// <summary>
    /// Popup over ServiceRequestPageModel for writing a comment. The accept button passes the
    /// comment as its parameter, so it is enabled again whenever the text changes.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCommentPage
    {
        public AddCommentPage()
        {
            InitializeComponent();
        }
    }
}
