using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    ///     Response received when sending Browse request
    /// </summary>
    public class ResponseBrowse : ResponseBase
    {
        /// <summary>
        /// Top container returned by Browse, read from the "root" key.
        /// </summary>
        [JsonProperty("root")]
        public ContainerModel Root { get; set; }
    }
}
