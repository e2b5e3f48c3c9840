using System.Threading;
using System.Threading.Tasks;


namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public interface IRestClient
    {
        /// <summary>
        /// Resources are resolved against this base, so changing it moves all later requests.
        /// </summary>
        string BaseUrl { get; set; }

        /// <summary>
        /// Upload requests take query parameters separately from the raw body.
        /// </summary>
        IGMApiRequest CreateUploadRequest( string resource, string method, byte[] body, object queryParameters = null);

        ///<remarks>
        /// Do NOT pass query parameters in resource string as that will most definitely cause errors.
        ///</remarks>
        IGMApiRequest CreateRequest( string resource, string method, object body = null );

        Task<IGMApiResponse> ExecuteRequestAsync( IGMApiRequest request, CancellationToken token );

        Task<IGMApiResponse<TResult>> ExecuteRequestAsync<TResult>(IGMApiRequest restRequest, CancellationToken token);
    }
}
