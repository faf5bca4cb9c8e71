// Stand-in for the maker's framework assembly (Dorrinex.ServiceFoundation.IO): file helpers. Written from the callers.
using System.IO;
using System.Runtime.Serialization;

namespace Dorrinex.ServiceFoundation.IO
{
    public static partial class FileHelper
    {
        /// <summary>Writes the object as DataContract XML to the file (replacing it).</summary>
        public static void SerializeDataContract(string path, object value)
        {
            using (var stream = new FileStream(path, FileMode.Create))
            {
                new DataContractSerializer(value.GetType()).WriteObject(stream, value);
            }
        }
    }
}
