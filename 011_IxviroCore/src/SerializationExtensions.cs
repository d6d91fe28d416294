using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixviro.Core.Serializers;
using Newtonsoft.Json;

namespace Ixviro.Core
{
    /// <summary>
    /// JSON text of objects (messages between processes, secured entries, traces) and the saving
    /// of XML documents in a given encoding.
    /// </summary>
    public static class SerializationExtensions
    {
        public static string JSonSerialize(this object value)
        {
            return value.JSonSerialize(JSonSerializeOptions.Default);
        }

        public static string JSonSerialize(this object value, JSonSerializeOptions options)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = options == JSonSerializeOptions.NoMeta ? TypeNameHandling.None : TypeNameHandling.Objects,
            };
            return JsonConvert.SerializeObject(value, settings);
        }

        /// <summary>
        /// Reads the JSON text back as a T. Type names in the text are not followed: the text
        /// may come from another process or the network.
        /// </summary>
        public static T JSonDeserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
        }

        public static void Save(this XDocument document, string path, Encoding encoding)
        {
            var settings = new XmlWriterSettings { Encoding = encoding, Indent = true };
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (var writer = XmlWriter.Create(stream, settings))
            {
                document.Save(writer);
            }
        }
    }
}
