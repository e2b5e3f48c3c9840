namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// An item of a section; its own Items are shown under it with the sub-item template while it is open.
    /// </summary>
    public class HierarchicalItemVM : HierarchicalNodeVM
    {
        public virtual BindableCollection<HierarchicalNodeVM> Items { get; } = new BindableCollection<HierarchicalNodeVM>();
    }
}
