/*
 * Serializes and deserializes reference types as JSON through JavaScriptSerializer;
 * SerializerFactory returns this implementation for ISerializer.
 */
using System.Web.Script.Serialization;
namespace AlsaNex.Shared.Utilities
{
    public class JsonSerializer : ISerializer
    {
        public T Deserialize<T>(string jsonstring) where T : class
        {
            // A new serializer per call means no state is shared between calls.
            var ser = new JavaScriptSerializer();
            return ser.Deserialize<T>(jsonstring);
        }

        public string Serialize<T>(T input) where T : class
        {
            var ser = new JavaScriptSerializer();
            return ser.Serialize(input);

        }
    }
    public class SerializerFactory
    {
        public static ISerializer Create()
        {
            return new JsonSerializer();
        }      

    }
}
