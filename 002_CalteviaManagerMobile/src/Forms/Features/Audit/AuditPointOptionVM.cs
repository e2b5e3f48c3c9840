/*
 * View model for one answer option of an audit point, built from an AuditPointOption plus its
 * owning point. Selection is not stored here. It is worked out each time by comparing this
 * option's Id with the owning point's Answer, so every option's selection flags change together
 * when that Answer changes. ChooseAnswer toggles the point's answer and then makes every sibling
 * option raise its selection notifications. A separate command switches the text between a
 * collapsed 3-line layout with height 60 and an expanded 100-line layout.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public class AuditPointOptionVM : INotifyPropertyChanged
    {
        private bool isSavingThisAnwer;

        public AuditPointVM Point { get; set; }

        public long Id { get; set; }

        public string Name { get; set; }

        public int Grade { get; set; }

        public bool IsSelected
        {
            // Compares Ids, not references, so an Answer object built apart from the Options list
            // still marks the matching option as selected.
            get => Point.Answer?.Id == Id;
        }

        public bool IsYesSelected
        {
            // Only applies to points with exactly two options; grade 1 counts as yes and grade 0
            // as no.
            get => IsSelected && Point.IsYesNo && Grade == 1;
        }

        public bool IsNoSelected
        {
            get => IsSelected && Point.IsYesNo && Grade == 0;
        }

        private int maxLines = 3;
        private int minimumHeight = 60;

        public AuditPointOptionVM()
        { }

        public AuditPointOptionVM(AuditPointVM point, AuditPointOption option)
        {
            this.Id = option.Id;
            this.Name = option.Name;
            this.Grade = option.Grade;
            this.Point = point;
        }

        public ICommand ToggleOptionNameExpansion
        {
            get => new Command((sender) =>
            {
                // Any value below 100 counts as collapsed, so the first tap from the default of 3
                // expands the text and the next tap restores 3 and 60.
                if(MaxLines < 100)
                {
                    MaxLines = 100;
                    MinimumHeight = -1;
                }
                else
                {
                    MaxLines = 3;
                    MinimumHeight = 60;
                }
            });
        }

        public int MaxLines
        {
            get => maxLines;
            set
            {
                if(maxLines == value)
                {
                    return;
                }
                maxLines = value;
                OnPropertyChanged(nameof(MaxLines));
            }
        }

        public int MinimumHeight
        {
            get => minimumHeight;
            set
            {
                if(minimumHeight == value)
                {
                    return;
                }
                minimumHeight = value;
                OnPropertyChanged(nameof(MinimumHeight));
            }
        }

        public bool IsSavingThisAnswer
        {
            get => isSavingThisAnwer;
            set
            {
                if (isSavingThisAnwer != value)
                {
                    isSavingThisAnwer = value;
                    OnPropertyChanged(nameof(IsSavingThisAnswer));
                }
            }
        }

        public ICommand ChooseAnswer { get => new Command(() =>
        {
            // Taps are ignored while the point is marked not in use.
            if (Point.IsNotInUse)
                return;
            // Tapping the option that is already selected clears the answer; tapping any other
            // option makes it the answer.
            Point.Answer = IsSelected ? null : this;
            // Every option works out its flags from Point.Answer, so all siblings, not just this
            // one, must tell their bindings to re-read them.
            foreach (var option in Point.Options)
            {
                option.OnPropertyChanged(nameof(option.IsSelected));
                option.OnPropertyChanged(nameof(option.IsYesSelected));
                option.OnPropertyChanged(nameof(option.IsNoSelected));
            }
        }); }

        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
