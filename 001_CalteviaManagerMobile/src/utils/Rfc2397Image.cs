/*
 * Holds the parts of a data URI: the media type, the decoded bytes and a base64 flag. Parse splits
 * "data:<type>[;params],<payload>" into these parts, and ToString joins them back. Data is always
 * written out as base64.
 */
using System;
using System.Linq;

namespace Caltevia.Manager.Mobile.utils
{
	/// <summary>
	/// See https://en.wikipedia.org/wiki/Data_URI_scheme#RFC_2397
	/// </summary>
	public class Rfc2397Image
	{
		readonly bool isBase64Encoded;

        public string MediaType { get; set; }
        public bool IsBase64Encoded { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// This is always base64 of Data, whatever IsBase64Encoded says, and null when Data is
        /// null.
        /// </summary>
        public string DataString
		{
			get
			{
				if (this.Data != null)
				{
					return Convert.ToBase64String(this.Data);
				}

				return null;
			}
		}

		public Rfc2397Image() { }

		public Rfc2397Image(string mediaType, byte[] data, bool isBase64Encoded = true)
		{
			this.isBase64Encoded = isBase64Encoded;
			MediaType = mediaType;
			Data = data;
			IsBase64Encoded = isBase64Encoded;
			
		}

		public override string ToString()
		{
			var base64 = this.IsBase64Encoded ? ";base64" : "";

			// Example: media type image/png with the flag set gives "data:image/png;base64,"
			// followed by the base64 of Data.
			return @"data:" + this.MediaType + base64 + @"," + this.DataString;
		}

		public static Rfc2397Image Parse(string dataUri)
		{
			if (dataUri == null)
			{
				return null;
			}

			Rfc2397Image image = new Rfc2397Image();

			if (!dataUri.StartsWith(@"data:"))
			{
				throw new ArgumentException(@"dataUri needs to start with ""data:""");
			}

			dataUri = dataUri.Replace(@"data:", "");

			string[] parts = dataUri.Split(',');
			// Text after a second comma is ignored; only the part between the first and second
			// comma is decoded.
			if (parts.Length < 2)
			{
				throw new ArgumentException(@"dataUri needs to have two parts separated with a comma.");
			}

			// The payload is base64-decoded even when ";base64" is absent, so a payload that is
			// not base64 throws FormatException.
			image.Data = Convert.FromBase64String(parts[1]);

            var mediaWithEncodingInformation = parts[0].Split(';');

			if (mediaWithEncodingInformation.Length == 0)
			{
				image.MediaType = "text/plain;charset=US-ASCII";
			}
			else
			{
				// Example: "image/png;base64" gives MediaType image/png and IsBase64Encoded true.
				// Any other parameters after the first ';' are dropped.
				image.MediaType = mediaWithEncodingInformation[0];

				if (mediaWithEncodingInformation.Contains("base64"))
				{
					image.IsBase64Encoded = true;
				}
			}

			return image;
		}
	}
}
