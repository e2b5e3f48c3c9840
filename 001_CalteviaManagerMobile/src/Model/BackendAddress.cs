/*
 * Resolves the identity-provider and API base addresses the app talks to. DefaultBackendAddress
 * returns two constant values. BackendAddress derives both from one stored AddressString, which is
 * either a comma-separated pair of full addresses or a bare domain that gets expanded. Both types
 * compare by their two derived addresses, so instances built differently count as equal when they
 * resolve to the same pair.
 */
using System;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Model
{
    public class NetworkAddressUtils
    {
        public static string EnsureStartsWithProtocol(string address)
        {
            if (!address.StartsWith("http")) return "https://" + address;

            return address;
        }
    }

    /// <summary>
    /// Returns two constant addresses, with equality based on those resolved values.
    /// </summary>
    public sealed class DefaultBackendAddress : IBackendAddress
    {
        public string IdpAddress => "https://idp.facility-service.example";
        public string ApiAddress => "https://api.facility-service.example/api/v1";

        public bool Equals(IBackendAddress other) =>
            this.IdpAddress == other.IdpAddress && this.ApiAddress == other.ApiAddress;
    }

    public sealed class BackendAddress : IBackendAddress
    {
        /// <summary>
        /// The only stored address form; IdpAddress and ApiAddress are recomputed from it on every
        /// read and are JsonIgnore, so this string, Guid and PresetUsername are what gets
        /// serialized.
        /// </summary>
        public string AddressString { get; set; }
        public string Guid { get; set; }

        public string PresetUsername { get; set; }

        public BackendAddress()
        {
        }

        /// <summary>
        /// Keeps the domain exactly as given; the getters expand it later.
        /// </summary>
        public BackendAddress(string domain, string guid)
        {
            AddressString = domain;
            this.Guid = guid;
        }

        /// <summary>
        /// Gives both addresses a protocol and joins them with a comma, so AddressString starts
        /// with http and the getters parse it back as a pair.
        /// </summary>
        public BackendAddress(string idpAddress, string apiAddress, System.Guid guid)
        {
            idpAddress = NetworkAddressUtils.EnsureStartsWithProtocol(idpAddress);
            apiAddress = NetworkAddressUtils.EnsureStartsWithProtocol(apiAddress);
            AddressString = idpAddress + "," + apiAddress;
            this.Guid = guid.ToString();
        }

        private string EnsureStartsWithHttp(string address)
        {
            if (!address.StartsWith("http")) return "https://" + address;

            return address;
        }

        /// <summary>
        /// Splits on commas, dropping empty pieces, and trims spaces; for example "x, y" yields x
        /// and y, and a single entry leaves ApiAddress null.
        /// </summary>
        private AddressParseResult ParseAddresses(string addressString)
        {
            var addresses = addressString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                
            var res = new AddressParseResult();
            res.IdpAddress = addresses.Length > 0 ? addresses[0].Trim(' ') : null;
            res.ApiAddress = addresses.Length > 1 ? addresses[1].Trim(' ') : null;
            return res;
        }

        [JsonIgnore]
        public string IdpAddress
        {
            get
            {
                if (this.AddressString?.StartsWith("http") ?? false)
                {
                    return this.ParseAddresses(this.AddressString).IdpAddress;
                }
                else if (this.AddressString?.Contains("#") ?? false)
                {
                    var replaced = this.AddressString.Replace("#", "idp");
                    return "https://" + replaced;
                }

                return "https://idp." + this.AddressString;
            }
        }

        [JsonIgnore]
        public string ApiAddress
        {
            get
            {
                // Same three forms as IdpAddress, but # becomes "api" and "/api/v1" is appended in
                // the domain forms; in the pair form the second entry is returned as is and may be
                // null.
                if (this.AddressString?.StartsWith("http") ?? false)
                {
                    return this.ParseAddresses(this.AddressString).ApiAddress;
                }
                else if (this.AddressString?.Contains("#") ?? false)
                {
                    var replaced = this.AddressString.Replace("#", "api");
                    return "https://" + replaced + "/api/v1";
                }

                return "https://api." + this.AddressString + "/api/v1";
            }
        }

        /// <summary>
        /// Compares the derived addresses, not AddressString or Guid; other must not be null.
        /// </summary>
        public bool Equals(IBackendAddress other) =>
            this.IdpAddress == other.IdpAddress && this.ApiAddress == other.ApiAddress;

        private class AddressParseResult
        {
            public string ApiAddress { get; set; }
            public string IdpAddress { get; set; }
        }
    }
}
