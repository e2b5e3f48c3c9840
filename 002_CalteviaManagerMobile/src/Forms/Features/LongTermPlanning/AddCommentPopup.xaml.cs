/*
 * Code-behind for a build-time-compiled XAML view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCommentPopup
    {
        public AddCommentPopup()
        {
            // Builds the XAML-declared elements; their named fields stay null until this runs.
            InitializeComponent();
        }
    }
}
