using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using FreshMvvm;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A row of a HierarchicalListView: tapping it calls Tapped when CanTap, else toggles IsOpen.
    /// </summary>
    public class HierarchicalNodeVM : NotifyPropertyChangedVM, ITappableVM
    {
        bool isOpen;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        public IPageModelCoreMethods CoreMethods { get; set; }

        public virtual bool CanTap => true;

        public virtual Task Tapped()
        {
            return Task.CompletedTask;
        }
    }
}
