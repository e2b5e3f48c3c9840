using System;
using System.Linq;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// Tasks in three status groups (open, in progress, done), of which ActiveFilter shows one.
    /// Open and in-progress tasks are split into service requests and deadline groups (this week,
    /// next week, this month, next month, later this year or beyond).
    /// </summary>
    public class TaskListView : GroupView<CodedObjectTaskVM>
    {
        public static readonly BindableProperty ActiveFilterProperty = BindableProperty.Create(nameof(ActiveFilter), typeof(TaskStatus), typeof(TaskListView),
            TaskStatus.Unknown, propertyChanged: (b, o, n) => ((TaskListView)b).ShowFilter());

        static readonly string[] minorLabels = { "TaskListView_ServiceRequests", "TaskListView_ThisWeek", "TaskListView_NextWeek", "TaskListView_ThisMonth", "TaskListView_NextMonth", "TaskListView_ThisYear" };
        static readonly string[] missingLabels = { "TaskListView_NoOpenTasks", "TaskListView_NoInProgressTasks", "TaskListView_NoDoneTasks" };

        public TaskStatus ActiveFilter
        {
            get { return (TaskStatus)GetValue(ActiveFilterProperty); }
            set { SetValue(ActiveFilterProperty, value); }
        }

        protected override int MajorGroups => 3;

        protected override int[] MinorGroups => new[] { minorLabels.Length, minorLabels.Length, 1 };

        protected override string GetMinorLabel(int majorGroup, int minorGroup) => Translate(minorLabels[minorGroup]);

        protected override string GetMajorItemsMissingLabel(int majorGroup) => Translate(missingLabels[majorGroup]);

        protected override int SortMajor(CodedObjectTaskVM item) => MajorOf(item.Status);

        /// <summary>
        /// Weeks start on Monday; an overdue deadline counts as this week.
        /// </summary>
        protected override int SortMinor(CodedObjectTaskVM item, int major)
        {
            if (item.Type == TaskType.ServiceRequest)
                return 0;

            DateTime today = DateTime.Today;
            DateTime nextWeek = today.AddDays(7 - ((int)today.DayOfWeek + 6) % 7);
            DateTime nextMonth = new DateTime(today.Year, today.Month, 1).AddMonths(1);
            DateTime deadline = item.Deadline.Date;
            if (deadline < nextWeek)
                return 1;
            if (deadline < nextWeek.AddDays(7))
                return 2;
            if (deadline < nextMonth)
                return 3;
            if (deadline < nextMonth.AddMonths(1))
                return 4;
            return 5;
        }

        protected override void OnControlsCreated()
        {
            ShowFilter();
        }

        static int MajorOf(TaskStatus status)
        {
            switch (status)
            {
                case TaskStatus.InProgress:
                    return 1;
                case TaskStatus.Finished:
                case TaskStatus.Approved:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unknown (a cancelled filter menu) keeps the group shown. The shown group's open
        /// subgroups open again, as a tap on their headers would, so that the rows queued while
        /// the group was hidden are built.
        /// </summary>
        void ShowFilter()
        {
            if (majorGroupVMs == null || ActiveFilter == TaskStatus.Unknown)
                return;
            ShowMajorView(MajorOf(ActiveFilter));
            foreach (var group in MajorViews[MajorOf(ActiveFilter)].Children.OfType<CollapsibleItemContainer>().Where(g => g.IsOpen))
            {
                group.IsOpen = false;
                group.IsOpen = true;
            }
        }

        static string Translate(string key) => (string)new TranslateExtension { Text = key }.ProvideValue(null);
    }
}
