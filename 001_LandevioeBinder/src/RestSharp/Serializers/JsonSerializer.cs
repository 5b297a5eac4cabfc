/*
 * Adapts a Newtonsoft serializer to RestSharp's ISerializer so request bodies are written as JSON.
 * The default constructor ignores unknown members and writes null and default-valued properties.
 * The other constructor uses the caller's serializer as given. Serialize writes the object through
 * a JSON writer into a string and returns that text.
 */
using System.IO;
using Newtonsoft.Json;

namespace Landevio.eBinder.RestSharp.Serializers
{
    internal class JsonSerializer : global::RestSharp.Serializers.ISerializer
    {
        private readonly Newtonsoft.Json.JsonSerializer _serializer;

        public JsonSerializer()
        {
            ContentType = "application/json";

            _serializer = new Newtonsoft.Json.JsonSerializer
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                DefaultValueHandling = DefaultValueHandling.Include
            };
        }

        public JsonSerializer(Newtonsoft.Json.JsonSerializer serializer)
        {
            ContentType = "application/json";
            _serializer = serializer;
        }

        public string Serialize(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    _serializer.Serialize(jsonTextWriter, obj);
                    return stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// DateFormat, RootElement and Namespace are only stored; Serialize does not read them.
        /// </summary>
        public string DateFormat { get; set; }

        public string RootElement { get; set; }

        public string Namespace { get; set; }

        public string ContentType { get; set; }
    }
}
