/*
 * Sorts long-term planning actions into three status groups and shows one of them, chosen by
 * ActiveFilter. The inherited group view asks SortMajor and SortMinor where each item belongs, and
 * the label methods for header and empty-group texts. It then calls OnControlsCreated once its
 * group views exist. A filter set before that moment is stored and applied then; a filter set
 * afterwards switches the shown group at once.
 */
using System;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// Long-term planning actions in three status groups (planned, in progress, finished), of
    /// which ActiveFilter shows one. Planned actions are split by start year: this year (or
    /// earlier), next year, later.
    /// </summary>
    public class LtpListView : GroupView<LongTermPlanningVM>
    {
        /// <summary>
        /// Each new filter value switches the visible group through ShowFilter.
        /// </summary>
        public static readonly BindableProperty ActiveFilterProperty = BindableProperty.Create(nameof(ActiveFilter), typeof(LongTermPlanningStatus), typeof(LtpListView),
            default(LongTermPlanningStatus), propertyChanged: (b, o, n) => ((LtpListView)b).ShowFilter());

        /// <summary>
        /// Indexed by the value SortMinor returns: 0 is this year or earlier, 1 is next year, 2 is
        /// later.
        /// </summary>
        static readonly string[] minorLabels = { "LtpListView_ThisYear", "LtpListView_NextYear", "LtpListView_Later" };
        /// <summary>
        /// Indexed by major group: 0 is planned, 1 is in progress, 2 is finished.
        /// </summary>
        static readonly string[] missingLabels = { "LtpListView_NoPlanningProcedures", "LtpListView_NoInProgressProcedures", "LtpListView_NoDoneProcedures" };

        public LongTermPlanningStatus ActiveFilter
        {
            get { return (LongTermPlanningStatus)GetValue(ActiveFilterProperty); }
            set { SetValue(ActiveFilterProperty, value); }
        }

        protected override int MajorGroups => 3;

        /// <summary>
        /// Only the planned group has the three year subgroups; the in-progress and finished groups
        /// each have a single one.
        /// </summary>
        protected override int[] MinorGroups => new[] { minorLabels.Length, 1, 1 };

        /// <summary>
        /// The label depends only on the subgroup index, whatever the major group.
        /// </summary>
        protected override string GetMinorLabel(int majorGroup, int minorGroup) => Translate(minorLabels[minorGroup]);

        protected override string GetMajorItemsMissingLabel(int majorGroup) => Translate(missingLabels[majorGroup]);

        protected override int SortMajor(LongTermPlanningVM item) => MajorOf(item.Status);

        protected override int SortMinor(LongTermPlanningVM item, int major)
        {
            // Only years count, not days. A start in the current or a past year gives 0, a start
            // next year gives 1, and one two or more years ahead gives 2.
            int years = item.StartDate.Year - DateTime.Today.Year;
            return years <= 0 ? 0 : years == 1 ? 1 : 2;
        }

        protected override void OnControlsCreated()
        {
            // The filter may have been set before the group views existed, so it is applied once
            // they do.
            ShowFilter();
        }

        /// <summary>
        /// Every status other than InProgress and Finished, the default one included, lands in the
        /// planned group 0.
        /// </summary>
        static int MajorOf(LongTermPlanningStatus status)
        {
            switch (status)
            {
                case LongTermPlanningStatus.InProgress:
                    return 1;
                case LongTermPlanningStatus.Finished:
                    return 2;
                default:
                    return 0;
            }
        }

        void ShowFilter()
        {
            // majorGroupVMs is still null before the controls exist; OnControlsCreated applies the
            // filter later.
            if (majorGroupVMs != null)
                ShowMajorView(MajorOf(ActiveFilter));
        }

        /// <summary>
        /// Resolves a translation key through the XAML translate extension, passing no service
        /// provider.
        /// </summary>
        static string Translate(string key) => (string)new TranslateExtension { Text = key }.ProvideValue(null);
    }
}
