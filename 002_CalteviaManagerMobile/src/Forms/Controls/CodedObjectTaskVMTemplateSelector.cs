/*
 * Chooses the data template for a task row from the task's type, using two templates that are
 * assigned from outside through the public properties.
 */
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public class CodedObjectTaskVMTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ServiceRequestTemplate { get; set; }
        public DataTemplate LongTermPlanningTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var CodedObjectTask = item as CodedObjectTaskVM;
            if (CodedObjectTask != null)
            {
                if (CodedObjectTask.Type == TaskType.ServiceRequest)
                    return ServiceRequestTemplate;
                if (CodedObjectTask.Type == TaskType.LongTermPlanning)
                    return LongTermPlanningTemplate;
            }

            // Reached for items that are not CodedObjectTaskVM and for task types other than the
            // two above.
            return null;
        }
    }
}
