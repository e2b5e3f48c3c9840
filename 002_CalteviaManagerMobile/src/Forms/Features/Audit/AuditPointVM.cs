/*
 * View model for one audit point, created from an AuditPoint model through From. It copies the
 * model's fields, wraps each answer option in an AuditPointOptionVM that points back to this
 * instance, and works out a status and several display flags. Setters raise PropertyChanged for
 * themselves and for the computed properties that depend on them. For example, IsNotInUse and
 * IsSavingAnswer both notify IsAnswersEnabled. Answer changes go through ToggleAnswer or
 * SetAnswer, which also make every option refresh its selection flags. OpenPoint navigates to the
 * point page, passing the point and its parent group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public class AuditPointVM : INotifyPropertyChanged
    {
        public long Id { get; set; }
        /// <summary>
        /// Backing store for Name; the constructor writes it directly, so no change event fires
        /// during construction.
        /// </summary>
        private string name { get; set; }
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        private bool hasPicture;
        public bool HasPicture
        {
            get { return hasPicture; }
            set
            {
                if (hasPicture == value)
                    return;
                hasPicture = value;
                OnPropertyChanged(nameof(HasPicture));
            }
        }

        private string note;
        public string Note
        {
            get => note;
            set
            {
                if (note == value) return;
                note = value;
                OnPropertyChanged(nameof(Note));
                // HasNote is worked out from Note, so it needs its own notification.
                OnPropertyChanged(nameof(HasNote));
            }
        }

        private bool hasSeriousDeficiency;
        public bool HasSeriousDeficiency
        {
            get => hasSeriousDeficiency;
            set
            {
                if (hasSeriousDeficiency == value) return;
                hasSeriousDeficiency = value;
                OnPropertyChanged(nameof(HasSeriousDeficiency));
            }
        }

        private bool isNotInUse;
        public bool IsNotInUse
        {
            get => isNotInUse;
            set
            {
                if (isNotInUse == value) return;
                isNotInUse = value;
                OnPropertyChanged(nameof(IsNotInUse));
                OnPropertyChanged(nameof(IsAnswersEnabled));
            }
        }

        public bool IsAnswersEnabled
        {
            // Answers can be changed only while the point is in use and no save is running.
            get => !IsNotInUse && !IsSavingAnswer;
        }

        private AuditPointOptionVM answer;
        public AuditPointOptionVM Answer
        {
            get { return answer; }
            set
            {
                // There is no equality check, so assigning even the same option stamps UpdatedAt
                // with the current app time and raises every dependent notification again.
                answer = value;
                UpdatedAt = App.Time.GetTime();
                OnPropertyChanged(nameof(Answer));
                OnPropertyChanged(nameof(ShouldShowAuditImage));
                OnPropertyChanged(nameof(ShouldShowNoResult));
                OnPropertyChanged(nameof(ShouldShowYesResult));
                OnPropertyChanged(nameof(ShouldShowResultBadge));
                OnPropertyChanged(nameof(Options));
            }
        }

        public void ToggleAnswer(AuditPointOptionVM answer)
        {
            // Selection is decided by Id, so passing the option that is already selected clears
            // the answer.
            Answer = answer.IsSelected ? null : answer;
            // Each option works out its flags from Answer, so every option must raise its own
            // notifications after the change.
            Options?.ForEach(option =>
            {
                option.OnPropertyChanged(nameof(option.IsSelected));
                option.OnPropertyChanged(nameof(option.IsYesSelected));
                option.OnPropertyChanged(nameof(option.IsNoSelected));
            });
        }

        public void SetAnswer(AuditPointOptionVM answer)
        {
            // Unlike ToggleAnswer, this assigns without checking, so passing the selected option
            // keeps it and passing null clears it.
            Answer = answer;
            Options?.ForEach(option =>
            {
                option.OnPropertyChanged(nameof(option.IsSelected));
                option.OnPropertyChanged(nameof(option.IsYesSelected));
                option.OnPropertyChanged(nameof(option.IsNoSelected));
            });
        }

        private AuditPointStatus status;
        public AuditPointStatus Status
        {
            get => status;
            set
            {
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        private long serviceRequestCount;

        public long ServiceRequestCount
        {
            get => serviceRequestCount;
            set
            {
                if (value != serviceRequestCount)
                {
                    serviceRequestCount = value;
                    OnPropertyChanged(nameof(ServiceRequestCount));
                }
            }
        }

        private long procedureCount;

        public long ProcedureCount
        {
            get => procedureCount;
            set
            {
                if (value != procedureCount)
                {
                    procedureCount = value;
                    OnPropertyChanged(nameof(ProcedureCount));
                }
            }
        }

        public ObservableCollection<AuditPointOptionVM> Options { get; set; } = new ObservableCollection<AuditPointOptionVM>();

        public bool HasAnswer
        {
            // A point marked not in use reports no answer even when Answer is set.
            get => !IsNotInUse && Answer != null;
        }
        public bool HasNote => !string.IsNullOrWhiteSpace(Note);

        public bool HasServiceRequests
        {
            get => ServiceRequestCount > 0 ? true : false;
        }

        public bool HasProcedures
        {
            get => ProcedureCount > 0 ? true : false;
        }

        /// <summary>
        /// Not set by the constructor; NavigateToAuditPoint reads the audit from it.
        /// </summary>
        public AuditGroupVM ParentGroup { get; set; }

        private AuditPointVM(AuditPoint p)
        {
            Id = p.Id;
            // The display name puts the code first, e.g. code "A1" and name "Lights" give "A1
            // Lights".
            name = $"{p.Code} {p.Name}";
            UpdatedAt = p.UpdatedAt;
            HasPicture = p.PictureCount > 0;
            // The selected option is looked up among the model's answers by SelectedOptionId; if
            // that id is null or matches none, answer stays null.
            AuditPointOption answer = p.Answers.FirstOrDefault(a => a.Id == p.SelectedOptionId);
            if (answer != null)
            {
                // This is a separate instance from the matching entry in Options; because
                // IsSelected compares Ids, that entry still reports itself as selected.
                this.answer = new AuditPointOptionVM()
                {
                    Id = answer.Id,
                    Name = answer.Name,
                    Grade = answer.Grade,
                    Point = this
                };
            }

            Options.AddRange(p.Answers.Select(a => new AuditPointOptionVM { Id = a.Id, Name = a.Name, Grade = a.Grade, Point = this }));
            note = p.Note;
            isNotInUse = !p.IsInUse;
            hasSeriousDeficiency = p.HasSeriousDeficiency;
            status = GetStatus(p);
            serviceRequestCount = p.ServiceRequestCount;
            procedureCount = p.ProcedureCount;
        }

        public bool ShouldShowAuditImage { get => !IsNotInUse || !HasAnswer; }

        /// <summary>
        /// The badge is shown for answered points that are not yes/no, that is, points whose option
        /// count is not two.
        /// </summary>
        public bool ShouldShowResultBadge { get => HasAnswer && !IsYesNo; }

        /// <summary>
        /// False when the point is not in use or has no answer; otherwise the answer's own
        /// IsYesSelected decides.
        /// </summary>
        public bool ShouldShowYesResult { get => !IsNotInUse ? Answer?.IsYesSelected ?? false : false; }

        public bool ShouldShowNoResult { get => !IsNotInUse ? Answer?.IsNoSelected ?? false : false; }

        /// <summary>
        /// Whether a point is yes/no is judged only by having exactly two options.
        /// </summary>
        public bool IsYesNo { get => Options.Count == 2; }

        /// <summary>
        /// Not in use takes precedence, so such a point is NotApplicable even if an option is
        /// selected. Otherwise any SelectedOptionId gives Finished, even one not found among the
        /// answers.
        /// </summary>
        private AuditPointStatus GetStatus(AuditPoint auditPoint)
        {
            if (!auditPoint.IsInUse)
            {
                return AuditPointStatus.NotApplicable;
            }

            if (!auditPoint.SelectedOptionId.HasValue)
            {
                return AuditPointStatus.New;
            }
            return AuditPointStatus.Finished;
        }


        private bool isSavingAnwer;
        public bool IsSavingAnswer
        {
            get => isSavingAnwer;
            set
            {
                if (isSavingAnwer != value)
                {
                    isSavingAnwer = value;
                    OnPropertyChanged(nameof(IsSavingAnswer));
                    OnPropertyChanged(nameof(IsAnswersEnabled));
                }
            }
        }

        public DateTime UpdatedAt
        {
            get => updatedAt;
            set
            {
                updatedAt = value;
                OnPropertyChanged(nameof(UpdatedAt));
                OnPropertyChanged(nameof(UpdatedAtText));
            }
        }

        public string UpdatedAtText
        {
            get
            {
                // Gives empty text for unanswered or not-in-use points; otherwise the timestamp in
                // the default DateTime string format.
                if (HasAnswer)
                    return UpdatedAt.ToString();
                return string.Empty;
            }
        }

        private DateTime updatedAt;

        public static AuditPointVM From(AuditPoint auditPoint)
        {
            return new AuditPointVM(auditPoint);
        }

        /// <summary>
        /// Navigates to the point passed as the command parameter, not necessarily this instance.
        /// </summary>
        public ICommand OpenPoint { get => new Command<AuditPointVM>(async (point) => { await NavigateToAuditPoint(point); }); }

        private async Task NavigateToAuditPoint(AuditPointVM point)
        {
            // Audit and AuditGroup are null when no parent group has been set.
            var pm = new InitAuditPointPageModel
            {
                Audit = point.ParentGroup?.Audit,
                AuditPoint = point,
                AuditGroup =point.ParentGroup
            };
            await App.CurrentApp.CoreMethods.PushPageModel<AuditPointPageModel>(pm, false,true);
        }
        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
