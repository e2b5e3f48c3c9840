/*
 * Models an API error as a message, stack text, string data and an optional nested error.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public class GMApiErrorAM
    {
        /// <summary>
        /// These defaults keep an empty error free of nulls; InnerError stays null.
        /// </summary>
        public GMApiErrorAM()
        {
            Error = string.Empty;
            Stack = string.Empty;
            Data = new Dictionary<string, string>();
        }

        public string Error { get; set; }
        public string Stack { get; set; }
        public IDictionary<string, string> Data { get; set; }
        public GMApiErrorAM InnerError { get; set; }
    }
}
