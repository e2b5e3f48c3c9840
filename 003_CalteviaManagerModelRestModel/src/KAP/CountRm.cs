namespace Caltevia.Manager.Model.RestModel.KAP
{
    /// <summary>
    /// Information about a certain count of specific thing (i.e. count of objects)
    /// </summary>
    public class CountRm<T>
    {
        /// <summary>
        /// Thing being counted; Count is how many of it exist.
        /// </summary>
        public T Item { get; set; }

        /// <summary>
        /// Number of generic type of object
        /// </summary>
        public int Count { get; set; }
    }
}
