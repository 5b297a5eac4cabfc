using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{

    /// <summary>
    /// Response received when using RenameBinder API call
    /// </summary>
    public class ResponseRenameBinder : ResponseBase
    {
        /// <summary>
        /// Information about the Binder that was renamed
        /// </summary>
        [JsonProperty("binder")]
        public ContainerModel Binder { get; set; }
    }
}
