using System.IO;
using System.Runtime.Serialization.Formatters.Binary;


namespace Caltevia.Manager.Mobile
{
    public class ByteArrayConverter
    {
        /// <summary>
        /// A null object yields null instead of an empty array, so callers must null-check the
        /// result.
        /// </summary>
        public byte[] ObjectToByteArray(object obj)
        {
            if (obj == null)
                return null;
            var bf = new BinaryFormatter();
            using (var ms = new MemoryStream()) 
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Throws if arrBytes is null, because its Length is read before anything else.
        /// </summary>
        public object ByteArrayToObject(byte[] arrBytes)
        {

            var memStream = new MemoryStream();
            var binForm = new BinaryFormatter();
            memStream.Write(arrBytes, 0, arrBytes.Length);
            memStream.Seek(0, SeekOrigin.Begin);
            // Returns whatever object graph the bytes describe; callers have to cast the result
            // themselves.
            var obj = binForm.Deserialize(memStream);
            return obj;
        }
    }
}
