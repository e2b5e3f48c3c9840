/*
 * An HTTP response with status, body as text and as bytes, content type and long timing metrics.
 * The generic form adds covariant typed Data.
 */
using System.Net;


namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public interface IGMApiResponse
    {
        HttpStatusCode StatusCode { get; }
		string RawContent { get; }
		byte[] RawBytes { get; }
		string ContentType { get; }

		long TransferRate { get; }
		long RoundTripTime { get; }
		long RoundTripSize { get; }
		long ServerProcessingTime { get; }
    }

	public interface IGMApiResponse<out TResult> : IGMApiResponse
	{
		TResult Data { get; }
	}
}
