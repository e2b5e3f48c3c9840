namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A section of a HierarchicalListView; its Items are shown under it while it is open.
    /// </summary>
    public class HierarchicalSectionVM : HierarchicalNodeVM
    {
        public virtual BindableCollection<HierarchicalItemVM> Items { get; } = new BindableCollection<HierarchicalItemVM>();
    }
}
