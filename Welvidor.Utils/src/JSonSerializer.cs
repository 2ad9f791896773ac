/*
 * Converts objects to and from JSON text with DataContractJsonSerializer. In both directions a
 * MemoryStream carries the UTF-8 bytes between the text and the serializer.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Welvidor.Utils
{
    public class JSonSerializer
    {
        public static string Serialize<T>(T t)
        {
            // The runtime type of t is used, so members of a derived type are written. A null t
            // throws here.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(t.GetType());

            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, t);

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T> (string jsonString)
        {
            // Reads by the declared T, so the JSON must fit that type's data contract.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
