namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Non-portfolio data wrapper.
    /// </summary>
    /// <typeparam name="T">Depending on the API</typeparam>
    public class CustomerDataRm<T> : CustomerRm
    {
        /// <summary>
        /// Data
        /// </summary>
        public T Data { get; set; }
    }
}
