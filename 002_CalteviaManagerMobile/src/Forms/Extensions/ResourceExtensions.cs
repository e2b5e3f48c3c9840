/*
 * Finds and reads embedded manifest resources of an assembly.
 */
using System.Linq;
using System.Reflection;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public static class ResourceExtensions
    {
        public static string GetResourceName(this Assembly resourceAssembly, string partialName) {
            if (resourceAssembly != null)
            {
                // Returns the first resource name containing partialName as a case-sensitive
                // substring, or null if none matches. A null assembly yields an empty string
                // instead.
                return resourceAssembly.GetManifestResourceNames().FirstOrDefault(name => name.Contains(partialName));
            }

            return string.Empty;
        }

        public static byte[] ReadResourceFile(this Assembly resourceAssembly, string resourceName)
        {
            byte[] result;
            using (var stream = resourceAssembly.GetManifestResourceStream(resourceName))
            {
                var lenght = stream.Length;
                // The buffer is sized from the stream length, and the whole resource is requested
                // with a single Read call.
                result = new byte[lenght];

                stream.Read(result, 0, (int)lenght);
            }

            return result;
        }
    }
}
