/*
 * Turns objects into JSON text and back with JsonConvert's default settings, so a DataGram written
 * by one process reads back in another using this serializer.
 */
using Newtonsoft.Json;

namespace Ixviro.Messaging.Utils.Serialization
{
    /// <summary>
    /// <see cref="ISerializer"/> writing JSON with Newtonsoft.Json.
    /// </summary>
    public class JsonSerializer : ISerializer
    {
        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public T Deserialize<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }
    }
}
