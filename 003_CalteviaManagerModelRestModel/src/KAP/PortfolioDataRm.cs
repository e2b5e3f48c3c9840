using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.KAP
{
    /// <summary>
    /// Customer-owned portfolio level wrapper.
    /// </summary>
    /// <typeparam name="T">Depending on the API</typeparam>
    public class PortfolioDataRm<T>
    {
        /// <summary>
        /// Id of the portfolio.
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// Name of the portfolio.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Items of the portfolio. Usually this collection contains items of the same type.
        /// </summary>
        public IEnumerable<T> PortfolioItems { get; set; }

        /// <summary>
        /// Type of portfolio
        /// </summary>
        public PortfolioTypeRm PortfolioType { get; set; }

        /// <summary>
        /// Hierarchy order of the object in the form of 0000/0002/0001. Used in sorting the objects in hierarchical order using the normal alphabetical sorting algorithm.
        /// </summary>
        public string HierarchyOrderString { get; set; }
    }
}
