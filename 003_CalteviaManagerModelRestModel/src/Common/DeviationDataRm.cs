namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Data with deviation flag
    /// </summary>
    /// <typeparam name="T">Depending on the API</typeparam>
    public class DeviationDataRm<T>
    {
        /// <summary>
        /// Data
        /// </summary>
        public T Item { get; set; }
        /// <summary>
        /// Deviation flag
        /// </summary>
        public bool HasDeviation { get; set; }
    }
}
