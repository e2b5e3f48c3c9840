namespace Caltevia.Manager.Model.RestModel.KMP
{
    /// <summary>
    /// A note category; IsDeleted categories may still show on older notes.
    /// </summary>
    public class MaintenanceNoteCategoryRm
    {
        /// <summary>
        /// Id of the Category
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        ///  Name of the category
        /// </summary>
        public string Name { get; set; }

        public bool IsDeleted { get; set; }

        public long CategoryType { get; set; }
    }
}
