/*
 * View model for one task shown in lists. It is built from a CodedObjectTask and exposes display
 * strings that combine the id with the service area or the coded object name. A tap routes to the
 * page model that matches its task type and passes the view model itself as init data. Navigation
 * goes through App.CurrentApp.CoreMethods.
 */
using System;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning;
using Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote;
using Caltevia.Manager.Mobile.Forms.Features.MaintenanceTask;
using Caltevia.Manager.Mobile.Forms.Features.ServiceRequest;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
	public class CodedObjectTaskVM : ITappableVM, INotificationTarget
	{
		public long Id { get; set; }
		public Guid CustomerId { get; set; }
		public long CodedObjectId { get; set; }
		public string CodedObjectName { get; set; }
		public string Description { get; set; }
		public string ServiceArea { get; set; }
		public TaskType Type { get; set; }
		public TaskStatus Status { get; set; }
		public DateTime Deadline { get; set; }
		public int Comments { get; set; }

		// KPP action fields
		public DateTime? EstimatedStartsAt { get; set; }
		public DateTime? FinishedAt { get; set; }
		public string AdditionalDescription { get; set; }
		/// <summary>
		/// Month and year of both dates with no zero padding, so month 3 prints as "3"; it reads
		/// .Value on both, so both must be set.
		/// </summary>
		public string Timerange
		{
			get
			{
				return $"{EstimatedStartsAt.Value.Month}/{EstimatedStartsAt.Value.Year} - {FinishedAt.Value.Month}/{FinishedAt.Value.Year}";
			}
		}

		public bool CanTap => true;
		bool INotificationTarget.FromNotification { get; set; }

        /// <summary>
        /// Id 42 with service area "North" gives "42 | North"; a null or empty area gives "42".
        /// </summary>
        public string IdAndServiceArea
        {
			get
            {
				if(!string.IsNullOrEmpty(ServiceArea))
                {
					return $"{Id.ToString()} | {ServiceArea}";
                }
				else
                {
					return $"{Id.ToString()}";
				}
			}
        }

		public string IdAndCodedObjectName
		{
			get
			{
				if (!string.IsNullOrEmpty(CodedObjectName))
				{
					return $"{Id.ToString()} | {CodedObjectName}";
				}
				else
				{
					return $"{Id.ToString()}";
				}
			}
		}

		/// <summary>
		/// Id comes from ProjectId and Type from Process; Comments and FromNotification are not set
		/// here.
		/// </summary>
		public static CodedObjectTaskVM CreateFromTaskItem(CodedObjectTask task)
		{
			return new CodedObjectTaskVM()
			{
				Id = task.ProjectId,
                CustomerId = task.CustomerId,
                CodedObjectId = task.ObjectId,
				CodedObjectName = task.CodedObject,
				Description = task.Description,
				Type = task.Process,
				ServiceArea = task.ServiceArea,
				Status = task.Status,
				Deadline = task.Deadline,
				AdditionalDescription = task.AdditionalDescription,
				EstimatedStartsAt = task.EstimatedStartsAt,
				FinishedAt = task.FinishedAt,
			};
		}

		/// <summary>
		/// A new command is built on every read, and the Task returned by Tapped is not awaited.
		/// </summary>
		public ICommand TaskTappedCommand => new Command(() =>
		{ 
			Tapped();
		}, () => CanTap);

		public System.Threading.Tasks.Task Tapped()
		{
			switch (Type)
			{
				case TaskType.ServiceRequest:
					return App.CurrentApp.CoreMethods.PushPageModel<ServiceRequestPageModel>(this);
				case TaskType.MaintenanceTask:
					return App.CurrentApp.CoreMethods.PushPageModel<MaintenanceTaskPageModel>(this);
				case TaskType.MaintenanceNote:
					return App.CurrentApp.CoreMethods.PushPageModel<MaintenanceNotePageModel>(this);
				case TaskType.LongTermPlanning:
					return App.CurrentApp.CoreMethods.PushPageModel<LongTermPlanningActionPageModel>(this);
				// Other task types do not navigate; a completed task is returned.
				default:
					return System.Threading.Tasks.Task.FromResult(true);
			}
		}
	}
}
