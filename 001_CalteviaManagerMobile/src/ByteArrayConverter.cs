/*
 * Turns any object into UTF-8 JSON bytes that carry .NET type names, and turns those bytes back,
 * so a byte store can return each value as its own runtime type.
 */
using System.Text;
using Newtonsoft.Json;


namespace Caltevia.Manager.Mobile
{
    public class ByteArrayConverter
    {
        // JSON with the type names, since the runtime no longer has a BinaryFormatter.
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public byte[] ObjectToByteArray(object obj)
        {
            // A null object gives a null array, not the bytes of the JSON literal null.
            if (obj == null)
                return null;
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, settings));
        }

        public object ByteArrayToObject(byte[] arrBytes)
        {
            // The embedded type names decide which type is built here; a null array throws when
            // its Length is read.
            var obj = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(arrBytes, 0, arrBytes.Length), settings);
            return obj;
        }
    }
}
