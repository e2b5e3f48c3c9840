/*
 * Wraps one HttpRequestMessage and offers chained setters for the query string and the body, each
 * returning the same instance. GMRestClient builds these, headers are added through IGMApiRequest,
 * and the wrapped message is what gets sent.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    class GMApiRequest : IGMApiRequest
    {
        public HttpRequestMessage HttpRequest { get; }
        public HttpMethod Method => this.HttpRequest.Method;

        public GMApiRequest(string resource, string method)
        {
            this.HttpRequest = new HttpRequestMessage(new HttpMethod(method), resource);
            // Every request asks for gzip or deflate encoded responses.
            this.HttpRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
        }

        /// <summary>
        /// Appends the object's properties as query pairs and replaces RequestUri. new Uri(string)
        /// needs an absolute address, so the request must have been created with a full base URL.
        /// </summary>
        public GMApiRequest AddQueryParameters(object paramsObject)
        {
            if (paramsObject == null)
            {
                return this;
            }

            var paramters = new Parameters(paramsObject);

            var currentUri = this.HttpRequest.RequestUri.ToString();
            var newUri = paramters.AppendToUrl(currentUri);
            this.HttpRequest.RequestUri = new Uri(newUri);

            return this;
        }

        /// <summary>
        /// A null body removes any content set earlier and returns true so the calling setter
        /// stops, which leaves the request without a body.
        /// </summary>
        private bool ClearContentIfNull(object data)
        {
            if (data == null)
            {
                this.HttpRequest.Content = null;
                return true;
            }

            return false;
        }

        public GMApiRequest SetJsonContent(object data)
        {
            if (ClearContentIfNull(data))
            {
                return this;
            }

            // Uses the shared settings, so null properties are left out of the JSON.
            var content = JsonConvert.SerializeObject(data, GMJsonSerializer.DefaultSettings);
            this.HttpRequest.Content = new StringContent(content, Encoding.UTF8, "application/json");
            return this;
        }

        public GMApiRequest SetTextContent(string data)
        {
            if (ClearContentIfNull(data))
            {
                return this;
            }

            this.HttpRequest.Content = new StringContent(data, Encoding.UTF8, "application/txt");
            return this;
        }

        public GMApiRequest SetByteContent(byte[] data)
        {
            if (ClearContentIfNull(data))
            {
                return this;
            }

            this.HttpRequest.Content = new ByteArrayContent(data);
            // ByteArrayContent carries no media type of its own, so it is set here.
            this.HttpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return this;
        }

        /// <summary>
        /// Adds to the request headers, so HttpRequestHeaders rejects content headers such as
        /// Content-Type. Adding the same name twice adds a second value.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            this.HttpRequest.Headers.Add(name, value);
        }
    }
}
