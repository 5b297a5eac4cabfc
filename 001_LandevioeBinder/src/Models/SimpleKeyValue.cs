using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Model to contain attribute json
    /// </summary>
    public class SimpleKeyValue
    {
        /// <summary>
        /// Key name
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Key Value
        /// </summary>  
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
