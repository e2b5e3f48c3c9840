using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The answer icon of a yes/no audit point option: grade 1 is yes, any other grade no; a
    /// selected option shows the filled variant, e.g. audit_yes_selected.png.
    /// </summary>
    public class AuditPointYesNoImage : Image
    {
        public static readonly BindableProperty GradeProperty = BindableProperty.Create(nameof(Grade), typeof(int), typeof(AuditPointYesNoImage),
            0, propertyChanged: (b, o, n) => ((AuditPointYesNoImage)b).Update());

        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(AuditPointYesNoImage),
            false, propertyChanged: (b, o, n) => ((AuditPointYesNoImage)b).Update());

        public AuditPointYesNoImage()
        {
            Update();
        }

        public int Grade
        {
            get { return (int)GetValue(GradeProperty); }
            set { SetValue(GradeProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        void Update()
        {
            Source = ImageSource.FromFile("audit_" + (Grade == 1 ? "yes" : "no") + (IsSelected ? "_selected" : "") + ".png");
        }
    }
}
