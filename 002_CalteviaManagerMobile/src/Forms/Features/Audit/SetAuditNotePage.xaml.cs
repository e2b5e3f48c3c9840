using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    /// <summary>
    /// Popup that edits the note of an audit or an audit point; the opening page model is its
    /// binding context (NewNote, SetNote, CancelSettingNote).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetAuditNotePage
    {
        public SetAuditNotePage()
        {
            InitializeComponent();
        }
    }
}
