using System.Collections.Generic;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.KAP
{
    /// <summary>
    /// Customer-owned favorite portfolio level wrapper. Includes a list of processes the favorite protfolio is allowed for.
    /// FavoritePortfolio can only contain FolderPortfolios.
    /// </summary>
    /// <typeparam name="T">Depending on the API</typeparam>
    [DataContract]
    public class FavoritePortfolioDataRm<T>
    {
        /// <summary>
        /// No parameterless constructor, so this type must be deserialized by a serializer that
        /// does not require one. AllowedProcesses is not set here and stays null until assigned.
        /// </summary>
        public FavoritePortfolioDataRm(long portfolioId, string portfolioName, T data)
        {
            Id = portfolioId;
            Name = portfolioName;
            Data = data;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public ICollection<ProcessesRm> AllowedProcesses { get; set; }

        [DataMember]
        public T Data { get; set; }
    }
}
