using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when requesting a binder create
    /// </summary>
    public class ResponseCreateBinder : ResponseBase
    {
        /// <summary>
        /// Binder that was created, read from the "binder" key.
        /// </summary>
        [JsonProperty("binder")]
        public ContainerModel Binder { get;set; }
    }

}
